// Stand-in for Unity (UnityEngine): the headless player loop and the host API that the player and the tests drive. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		private static readonly List<GameObject> _Objects = new List<GameObject>();
		private static readonly List<Behaviour> _Behaviours = new List<Behaviour>();
		private static readonly List<KeyValuePair<Object, double>> _PendingDestroys = new List<KeyValuePair<Object, double>>();
		private static readonly List<KeyValuePair<int, Action>> _Later = new List<KeyValuePair<int, Action>>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> _Messages = new Dictionary<(Type, string, int), MethodInfo>();
		private static int _DeferDepth;

		public static string ResourcesRoot { get; set; }

		public static string PersistentDataPath { get; set; }

		public static IEnumerable<GameObject> AllGameObjects => LiveObjects();

		public static void RegisterScene(string name, Action build) => Scenes.Builders[name] = build;

		public static void Reset()
		{
			// OnDestroy may bring a singleton back: destroy until nothing is left.
			for (int pass = 0; pass < 10 && LiveObjects().Count > 0; pass++)
			{
				foreach (GameObject go in LiveObjects())
				{
					DestroyNow(go);
				}
			}
			_Objects.Clear();
			_Behaviours.Clear();
			_PendingDestroys.Clear();
			_Later.Clear();
			_DeferDepth = 0;
			Coroutines.Clear();
			Scenes.Reset();
			Resources.ClearCache();
			PlayerPrefs.Clear();
			Time.Reset();
			Random.InitState(Random.DefaultSeed);
			Social.Reset();
			StandIns.NotificationsStandIn.Scheduled.Clear();
			StandIns.NotificationsStandIn.Cancelled.Clear();
			StandIns.PurchasingStandIn.Reset();
		}

		// One frame in Unity's order: due async work, Start, Update, coroutines, LateUpdate, end of frame, destroys.
		public static void Step()
		{
			Time.Advance();
			RunLater();
			Behaviour[] behaviours = _Behaviours.ToArray();
			foreach (Behaviour b in behaviours)
			{
				if (b._OnEnableSent && !b._StartSent && !b._Destroyed)
				{
					b._StartSent = true;
					if (Send(b, "Start") is IEnumerator routine && b is MonoBehaviour mb)
					{
						mb.StartCoroutine(routine);
					}
				}
			}
			// Each frame sends only Start, Update and LateUpdate. Unlike Unity's loop, no
			// FixedUpdate, OnGUI or rendering message is ever sent.
			SendToRunning(behaviours, "Update");
			Coroutines.Resume(false);
			SendToRunning(behaviours, "LateUpdate");
			Coroutines.Resume(true);
			ProcessDestroys();
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds * Time.FramesPerSecond - 1e-6);
			for (int i = 0; i < frames; i++)
			{
				Step();
			}
		}

		/// <summary>
		/// This sends only OnApplicationPause(true) and then OnApplicationQuit, and only to awake
		/// behaviours on active objects. Unity follows OnApplicationQuit with OnDisable and
		/// OnDestroy, but neither is sent here, so every object is left in place.
		/// </summary>
		public static void Quit()
		{
			Behaviour[] awake = _Behaviours.Where(b => b._Awoken && !b._Destroyed && b.gameObject.activeInHierarchy).ToArray();
			foreach (Behaviour b in awake)
			{
				Send(b, "OnApplicationPause", true);
			}
			foreach (Behaviour b in awake)
			{
				Send(b, "OnApplicationQuit");
			}
		}

		public static void FillPlaceholders(GameObject[] roots, Func<FieldInfo, bool> isHolder, Func<Type, string, Transform, Component> make, ICollection<string> leaveEmpty)
			=> Serializer.FillPlaceholders(roots, isHolder, make, leaveEmpty);

		internal static List<GameObject> LiveObjects() => _Objects.FindAll(go => !go._Destroyed);

		internal static void Register(GameObject go) => _Objects.Add(go);

		internal static void Register(Behaviour behaviour) => _Behaviours.Add(behaviour);

		// While a scene builder runs or a clone is made, Awake/OnEnable wait; then they run in creation order.
		internal static void BeginDefer() => _DeferDepth++;

		internal static void EndDefer()
		{
			if (--_DeferDepth == 0)
			{
				foreach (Behaviour b in _Behaviours.ToArray())
				{
					if (!b._Awoken)
					{
						Refresh(b);
					}
				}
			}
		}

		// Brings a behaviour's Awake/OnEnable/OnDisable in line with its object's active state and its enabled flag.
		internal static void Refresh(Behaviour b)
		{
			if (b._Destroyed)
			{
				return;
			}
			bool active = b.gameObject.activeInHierarchy;
			if (!b._Awoken)
			{
				if (!active || _DeferDepth > 0)
				{
					return;
				}
				b._Awoken = true;
				Send(b, "Awake");
				if (b._Destroyed)
				{
					return;
				}
				active = b.gameObject.activeInHierarchy;
			}
			bool running = active && b._IsEnabled;
			if (running && !b._OnEnableSent)
			{
				b._OnEnableSent = true;
				Send(b, "OnEnable");
			}
			else if (!running && b._OnEnableSent)
			{
				b._OnEnableSent = false;
				Send(b, "OnDisable");
			}
			if (!active && b is MonoBehaviour mb)
			{
				Coroutines.StopAll(mb);
			}
		}

		internal static void RefreshTree(GameObject go)
		{
			foreach (Component c in go._Components.ToArray())
			{
				if (c is Behaviour b)
				{
					Refresh(b);
				}
			}
			foreach (Transform child in go.transform._Children.ToArray())
			{
				RefreshTree(child.gameObject);
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (obj != null)
			{
				_PendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time._Time + delay));
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (obj is GameObject go)
			{
				List<Component> components = new List<Component>();
				CollectTree(go, components);
				foreach (Component c in components)
				{
					Disable(c);
				}
				foreach (Component c in components)
				{
					if (c is Behaviour b && b._Awoken)
					{
						Send(b, "OnDestroy");
					}
				}
				go.transform._Parent?._Children.Remove(go.transform);
				foreach (Component c in components)
				{
					c._Destroyed = true;
					c.gameObject._Destroyed = true;
				}
			}
			else if (obj is Component component)
			{
				Disable(component);
				if (component is Behaviour b && b._Awoken)
				{
					Send(b, "OnDestroy");
				}
				component.gameObject._Components.Remove(component);
				component._Destroyed = true;
			}
			else
			{
				obj._Destroyed = true;
			}
		}

		private static void CollectTree(GameObject go, List<Component> components)
		{
			components.AddRange(go._Components);
			foreach (Transform child in go.transform._Children)
			{
				CollectTree(child.gameObject, components);
			}
		}

		private static void Disable(Component c)
		{
			if (c is Behaviour b && b._OnEnableSent)
			{
				b._OnEnableSent = false;
				Send(b, "OnDisable");
			}
			if (c is MonoBehaviour mb)
			{
				Coroutines.StopAll(mb);
			}
		}

		private static void ProcessDestroys()
		{
			int due;
			while ((due = _PendingDestroys.FindIndex(p => p.Value <= Time._Time + 1e-9)) >= 0)
			{
				Object obj = _PendingDestroys[due].Key;
				_PendingDestroys.RemoveAt(due);
				DestroyNow(obj);
			}
			_Objects.RemoveAll(go => go._Destroyed);
			_Behaviours.RemoveAll(b => b._Destroyed);
		}

		// Work that Unity finishes on a following frame (async loads), run at the start of the next Step.
		internal static void Later(Action action) => _Later.Add(new KeyValuePair<int, Action>(Time.frameCount + 1, action));

		private static void RunLater()
		{
			int due;
			while ((due = _Later.FindIndex(p => p.Key <= Time.frameCount)) >= 0)
			{
				Action action = _Later[due].Value;
				_Later.RemoveAt(due);
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		private static void SendToRunning(Behaviour[] behaviours, string message)
		{
			foreach (Behaviour b in behaviours)
			{
				if (b._OnEnableSent && b._StartSent && !b._Destroyed)
				{
					Send(b, message);
				}
			}
		}

		// A message method by name, private or public, incl. inherited, taking argCount arguments.
		internal static MethodInfo FindMessage(Type type, string name, int argCount)
		{
			if (!_Messages.TryGetValue((type, name, argCount), out MethodInfo found))
			{
				for (Type t = type; t != null && found == null; t = t.BaseType)
				{
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
				}
				_Messages[(type, name, argCount)] = found;
			}
			return found;
		}

		internal static object Send(Object target, string message, params object[] args)
		{
			MethodInfo method = FindMessage(target.GetType(), message, args.Length);
			return method == null ? null : Call(target, method, args);
		}

		// Like Unity, an exception in game code is logged and the loop goes on.
		internal static object Call(Object target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
	}
}
