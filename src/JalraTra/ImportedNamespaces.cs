// Namespaces of the studio's libraries that first-commit files import but whose types they don't use: declared so the using lines compile.
namespace JalraTra.Core.Util { }
namespace JalraTra.Core.Testing { }
namespace JalraTra.Core.App.Save { }
namespace JalraTra.Core.App.Events { }
namespace JalraTra.Core.App.Content { }
namespace JalraTra.App.Content { }
namespace JalraTra.Event { }
namespace JalraTra.MenuSystem { }
namespace ARPG { }
