// The start: does Unity's part of running PrideRix (see shared DESIGN and README): scenes, the player loop and a command line for taps.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using JalraTra.Core.Common;
using JalraTra.Core.SceneManagement;
using JalraTra.Core.VisualScripting;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		EngineHost.ResourcesRoot = FindResources();
		if (EngineHost.ResourcesRoot == null)
		{
			Console.Error.WriteLine("src/Assets/Resources not found above the current folder or the program's.");
			return 1;
		}
		EngineHost.PersistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "save");
		Directory.CreateDirectory(EngineHost.PersistentDataPath);
		Scenes.Register();
		SceneManager.LoadScene(Resources.Load<SceneManagementSettings>("PRSceneManagementSettings").BaseSceneName);
		while (Run(Console.ReadLine() ?? "quit"))
		{
		}
		return 0;
	}

	private static string FindResources()
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string path = Path.Combine(dir.FullName, "src", "Assets", "Resources");
				if (Directory.Exists(path))
				{
					return path;
				}
			}
		}
		return null;
	}

	// One command; false once the game has quit.
	public static bool Run(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return true;
		}
		try
		{
			switch (words[0])
			{
				case "wait":
					EngineHost.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
					Say("waited " + words[1] + "s, game time " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + "s");
					break;
				case "call":
					Say("called " + words[1] + " " + words[2] + Call(Target(words[1], out Type type), type, words[2], words.Skip(3).ToArray()));
					break;
				case "tap":
					Say("tapped " + words[1] + ": " + Tap(Target(words[1], out _)) + " handlers");
					break;
				case "screen":
					ShowScreen();
					break;
				case "quit":
					EngineHost.Quit();
					Say("quit");
					return false;
				default:
					Say("unknown command: " + words[0]);
					break;
			}
		}
		catch (Exception e)
		{
			Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
			Say("error: " + line + ": " + (inner is IndexOutOfRangeException ? "missing argument" : inner.GetType().Name + ": " + inner.Message));
		}
		return true;
	}

	private static void Say(string text) => Console.WriteLine("> " + text);

	// A visual-scripting ID or a component type name (an active one first).
	private static GameObject Target(string name, out Type type)
	{
		Component found = EngineHost.AllGameObjects.OrderBy(go => go.activeInHierarchy ? 0 : 1)
			.SelectMany(go => go.GetComponents<Component>()).FirstOrDefault(c => c.GetType().Name == name);
		type = found?.GetType();
		GameObject target = found != null ? found.gameObject : VisualScriptingManager.Initialized ? VisualScriptingManager.Instance.FindRegisteredGameObject(name) : null;
		return target != null ? target : throw new ArgumentException("unknown target " + name);
	}

	// Component.Method or Method: a public method by name whose parameters take the arguments (event data and optional ones may be left out).
	private static string Call(GameObject target, Type preferred, string name, string[] args)
	{
		string[] parts = name.Split('.');
		foreach (Component c in target.GetComponents<Component>().OrderBy(c => c.GetType() == preferred ? 0 : 1))
		{
			if (parts.Length == 2 && !IsNamed(c.GetType(), parts[0]))
			{
				continue;
			}
			foreach (MethodInfo method in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == parts[parts.Length - 1]))
			{
				object[] values = Arguments(method.GetParameters(), args, target);
				if (values != null)
				{
					object result = method.Invoke(c, values);
					if (result is IEnumerator routine && c is MonoBehaviour mb)
					{
						mb.StartCoroutine(routine);
						return ": started";
					}
					return method.ReturnType == typeof(void) ? ": ok" : ": " + (result ?? "null");
				}
			}
		}
		throw new ArgumentException("no public " + name + " taking " + args.Length + " arguments on " + target.name);
	}

	private static bool IsNamed(Type type, string name) => type != null && (type.Name == name || IsNamed(type.BaseType, name));

	private static object[] Arguments(ParameterInfo[] parameters, string[] args, GameObject target)
	{
		object[] values = new object[parameters.Length];
		int next = 0;
		for (int i = 0; i < parameters.Length; i++)
		{
			Type t = parameters[i].ParameterType;
			if (t != typeof(object) && t.IsAssignableFrom(typeof(PointerEventData)) && (next >= args.Length || parameters.Length - i > args.Length - next))
			{
				values[i] = Pointer(target);
			}
			else if (next < args.Length)
			{
				values[i] = ToType(args[next++], t);
			}
			else if (parameters[i].IsOptional)
			{
				values[i] = parameters[i].DefaultValue;
			}
			else
			{
				return null;
			}
		}
		return next == args.Length ? values : null;
	}

	private static object ToType(string text, Type t)
	{
		MethodInfo fromDouble = t.GetMethod("op_Implicit", new[] { typeof(double) });
		return t == typeof(string) || t == typeof(object) ? text
			: t.IsEnum ? Enum.Parse(t, text, true)
			: fromDouble != null && fromDouble.ReturnType == t ? fromDouble.Invoke(null, new object[] { double.Parse(text, CultureInfo.InvariantCulture) })
			: System.Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
	}

	private static PointerEventData Pointer(GameObject target)
	{
		return new PointerEventData(EventSystem.current) { position = target.transform.position, pressPosition = target.transform.position, pointerPress = target, pointerEnter = target, clickCount = 1 };
	}

	// A finger tap on the object, or on its children when the object itself takes no pointer events.
	private static int Tap(GameObject target)
	{
		Component[] handlers = target.GetComponents<Component>().Where(c => c is IEventSystemHandler).ToArray();
		if (handlers.Length == 0)
		{
			handlers = target.GetComponentsInChildren<Component>().Where(c => c is IEventSystemHandler).ToArray();
		}
		PointerEventData data = Pointer(target);
		handlers.OfType<IPointerDownHandler>().ToList().ForEach(h => h.OnPointerDown(data));
		handlers.OfType<IPointerUpHandler>().ToList().ForEach(h => h.OnPointerUp(data));
		handlers.OfType<IPointerClickHandler>().ToList().ForEach(h => h.OnPointerClick(data));
		return handlers.Length;
	}

	private static void ShowScreen()
	{
		foreach (TMP_Text text in EngineHost.AllGameObjects.Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<TMP_Text>()))
		{
			if (text.enabled && !string.IsNullOrEmpty(text.text))
			{
				Say(PathOf(text.transform) + ": " + text.text.Replace("\n", " / "));
			}
		}
		string open = string.Join(", ", EngineHost.AllGameObjects.SelectMany(go => go.GetComponents<Popup>()).Where(p => p.IsOpen).Select(p => PathOf(p.transform)));
		Popup active = PopupManager.Initialized ? PopupManager.Instance.ActivePopup : null;
		Say("popups open: " + (open.Length > 0 ? open : "none") + "; active: " + (active != null ? PathOf(active.transform) : "none"));
	}

	// The object's path, with the visual-scripting ID it is registered under.
	private static string PathOf(Transform t)
	{
		RegisterForVisualScripting id = t.GetComponent<RegisterForVisualScripting>();
		return (t.parent == null ? "" : PathOf(t.parent) + "/") + t.name + (id != null ? "[" + id.ID + "]" : "");
	}
}
