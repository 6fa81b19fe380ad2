// The start: does Unity's part of running PrideRix (see README): scenes, the player loop, and a command line for a finger's taps and drags.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using JalraTra.Core.SceneManagement;
using JalraTra.Core.VisualScripting;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
	// What each active object is called, worked out once a command.
	private static Dictionary<Transform, string[]> _Names;
	private static Dictionary<GameObject, string> _Ids;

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
		_Names = null;
		_Ids = null;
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
				case "tap":
					Say("tapped " + words[1] + ": " + Tap(Find(words[1])));
					break;
				case "drag":
					Say("dragged " + words[1] + " to " + words[2] + ": " + Drag(Find(words[1]), Find(words[2])));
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
			Say("error: " + line + ": " + (e is IndexOutOfRangeException && words.Length < (words[0] == "drag" ? 3 : words[0] == "wait" || words[0] == "tap" ? 2 : 1) ? "missing argument" : e.GetType().Name + ": " + e.Message));
		}
		return true;
	}

	private static void Say(string text) => Console.WriteLine("> " + text);

	private static IEnumerable<GameObject> Active() => EngineHost.AllGameObjects.Where(go => go.activeInHierarchy);

	// The one active object a name picks: segments of its path in order, the last its own; a segment is an object's name, its visual-scripting ID,
	// or its name with #k where same-named siblings are active.
	private static GameObject Find(string name)
	{
		string[] pattern = name.Split('/');
		GameObject[] found = Active().Where(go => Matches(pattern, go.transform)).ToArray();
		return found.Length == 1 ? found[0] : throw new ArgumentException((found.Length == 0 ? "no active object " : found.Length + " active objects are ") + name);
	}

	private static bool Matches(string[] pattern, Transform t)
	{
		int next = pattern.Length - 2;
		for (Transform at = t.parent; at != null && next >= 0; at = at.parent)
		{
			if (Names(at).Contains(pattern[next]))
			{
				next--;
			}
		}
		return next < 0 && Names(t).Contains(pattern[pattern.Length - 1]);
	}

	// The ID the object is registered under for visual scripting, if any.
	private static string Id(Transform t)
	{
		if (_Ids == null)
		{
			_Ids = new Dictionary<GameObject, string>();
			foreach (RegisterForVisualScripting r in EngineHost.AllGameObjects.SelectMany(go => go.GetComponents<RegisterForVisualScripting>()))
			{
				_Ids[r.GameObject != null ? r.GameObject : r.gameObject] = r.ID;
			}
		}
		return _Ids.TryGetValue(t.gameObject, out string id) ? id : null;
	}

	// What a path segment may call each active object: its ID, its name with #k where same-named siblings are active, its name.
	private static string[] Names(Transform t)
	{
		if (_Names == null)
		{
			_Names = new Dictionary<Transform, string[]>();
			foreach (Transform[] same in Active().Select(go => go.transform).GroupBy(x => (x.parent, x.name)).Select(g => g.OrderBy(x => x.parent != null ? x.GetSiblingIndex() : 0).ToArray()))
			{
				for (int i = 0; i < same.Length; i++)
				{
					string id = Id(same[i]), numbered = same.Length > 1 ? same[i].name + "#" + (i + 1) : same[i].name;
					_Names[same[i]] = id != null ? new[] { id, numbered, same[i].name } : new[] { numbered, same[i].name };
				}
			}
		}
		return _Names[t];
	}

	// The name screen shows for an object: its ID, or its own segment after the nearest ancestor's ID, or alone, or after the nearest ancestor's that makes it the only one;
	// else its whole path.
	public static string Label(GameObject go)
	{
		_Names = null;
		_Ids = null;
		return LabelOf(go);
	}

	private static string LabelOf(GameObject go)
	{
		List<string> path = new List<string>();
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			path.Insert(0, Names(t)[0]);
		}
		string own = path[path.Count - 1];
		Transform owner = go.transform.parent;
		while (owner != null && Id(owner) == null)
		{
			owner = owner.parent;
		}
		IEnumerable<string> tries = (owner != null && Id(go.transform) == null ? new[] { Names(owner)[0] + "/" + own } : new string[0]).Append(own)
			.Concat(path.Take(path.Count - 1).Reverse().Select(a => a + "/" + own));
		return tries.FirstOrDefault(t => Active().Count(o => Matches(t.Split('/'), o.transform)) == 1) ?? string.Join("/", path);
	}

	private static PointerEventData Pointer(GameObject target)
	{
		return new PointerEventData(EventSystem.current) { position = target.transform.position, pressPosition = target.transform.position, pointerPress = target, pointerEnter = target, clickCount = 1 };
	}

	// The object's own handlers of a pointer event: components, and EventTriggers with an entry for it.
	private static T[] Handlers<T>(GameObject go, EventTriggerType entry)
	{
		return go.GetComponents<Component>().Where(c => c is T && (!(c is EventTrigger trigger) || trigger.triggers.Any(e => e.eventID == entry))).Cast<T>().ToArray();
	}

	// What a tap on the object presses: its pointer down, up and click handlers.
	private static IEventSystemHandler[] Pressable(GameObject go)
	{
		return Handlers<IPointerDownHandler>(go, EventTriggerType.PointerDown).Union<IEventSystemHandler>(Handlers<IPointerUpHandler>(go, EventTriggerType.PointerUp))
			.Union(Handlers<IPointerClickHandler>(go, EventTriggerType.PointerClick)).ToArray();
	}

	// A finger tap on the object: its own pointer handlers, EventTrigger entries and Button.onClick.
	private static string Tap(GameObject target)
	{
		IEventSystemHandler[] pressed = Pressable(target);
		PointerEventData data = Pointer(target);
		pressed.OfType<IPointerDownHandler>().ToList().ForEach(h => h.OnPointerDown(data));
		pressed.OfType<IPointerUpHandler>().ToList().ForEach(h => h.OnPointerUp(data));
		pressed.OfType<IPointerClickHandler>().ToList().ForEach(h => h.OnPointerClick(data));
		return pressed.Length == 0 ? "nothing to press there" : pressed.Length + " handlers";
	}

	// A finger drags FROM over TO and lets go: begin-drag on FROM, pointer-enter on TO, end-drag.
	private static string Drag(GameObject from, GameObject to)
	{
		IBeginDragHandler[] begin = Handlers<IBeginDragHandler>(from, EventTriggerType.BeginDrag);
		if (begin.Length == 0)
		{
			return "nothing to drag there";
		}
		PointerEventData data = Pointer(from);
		data.pointerDrag = from;
		Array.ForEach(begin, h => h.OnBeginDrag(data));
		data.position = to.transform.position;
		data.pointerEnter = to;
		IPointerEnterHandler[] enter = Handlers<IPointerEnterHandler>(to, EventTriggerType.PointerEnter);
		Array.ForEach(enter, h => h.OnPointerEnter(data));
		Array.ForEach(Handlers<IEndDragHandler>(from, EventTriggerType.EndDrag), h => h.OnEndDrag(data));
		return enter.Length + " handlers on the target";
	}

	// Each active text with its object's path, each active object a finger can tap or drag by the name tap and drag take, the open popups.
	private static void ShowScreen()
	{
		foreach (TMP_Text text in Active().SelectMany(go => go.GetComponents<TMP_Text>()))
		{
			if (text.enabled && !string.IsNullOrEmpty(text.text))
			{
				Say(PathOf(text.transform) + ": " + text.text.Replace("\n", " / "));
			}
		}
		foreach (GameObject go in Active().ToArray())
		{
			bool tap = Pressable(go).Length > 0;
			bool drag = Handlers<IBeginDragHandler>(go, EventTriggerType.BeginDrag).Length > 0;
			if (tap || drag)
			{
				Say("can " + (tap && drag ? "tap, drag" : tap ? "tap" : "drag") + ": " + LabelOf(go));
			}
		}
		string open = string.Join(", ", EngineHost.AllGameObjects.SelectMany(go => go.GetComponents<Popup>()).Where(p => p.IsOpen).Select(p => PathOf(p.transform)));
		Popup active = PopupManager.Initialized ? PopupManager.Instance.ActivePopup : null;
		Say("popups open: " + (open.Length > 0 ? open : "none") + "; active: " + (active != null ? PathOf(active.transform) : "none"));
	}

	// The object's path: names, with #k among same-named active siblings and the visual-scripting ID it is registered under.
	private static string PathOf(Transform t)
	{
		string id = Id(t), name = t.gameObject.activeInHierarchy && id == null ? Names(t)[0] : t.name;
		return (t.parent == null ? "" : PathOf(t.parent) + "/") + name + (id != null ? "[" + id + "]" : "");
	}
}
