// Stand-in for Unity (UnityEngine.SceneManagement): scenes built by the builders registered with EngineHost. Not the engine.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal sealed class SceneData
	{
		public readonly string Name;
		public bool Loaded;

		public SceneData(string name) => Name = name;
	}

	internal static class Scenes
	{
		internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
		internal static readonly List<SceneData> Loaded = new List<SceneData>();
		internal static readonly SceneData DontDestroy = new SceneData("DontDestroyOnLoad") { Loaded = true };
		internal static SceneData Active;
		private static SceneData _Building;

		// Where a new root object goes: the scene being built, else the active one.
		internal static SceneData Current => _Building ?? Active;

		internal static void Reset()
		{
			Builders.Clear();
			Loaded.Clear();
			Active = null;
			_Building = null;
		}

		internal static void Load(string name, LoadSceneMode mode)
		{
			// The old scene's roots are destroyed and the new scene is built inside this call.
			// Unity's LoadScene does not load at once; the new scene arrives on the next frame.
			if (mode == LoadSceneMode.Single)
			{
				DestroyRoots(s => s != DontDestroy);
				Loaded.ForEach(s => s.Loaded = false);
				Loaded.Clear();
			}
			SceneData scene = new SceneData(name);
			Loaded.Add(scene);
			if (mode == LoadSceneMode.Single || Active == null)
			{
				Active = scene;
			}
			// An unregistered name is still added as an empty, loaded scene. In Single mode it
			// becomes active after the old roots are destroyed. Unity logs an error for such a
			// name and loads nothing.
			if (!Builders.TryGetValue(name, out Action build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder is registered under that name.");
			}
			SceneData outer = _Building;
			_Building = scene;
			EngineHost.BeginDefer();
			try
			{
				build?.Invoke();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				_Building = outer;
				scene.Loaded = true;
				EngineHost.EndDefer();
			}
		}

		internal static AsyncOperation LoadAsync(string name, LoadSceneMode mode)
		{
			AsyncOperation operation = new AsyncOperation();
			EngineHost.Later(() =>
			{
				Load(name, mode);
				operation.Finish();
			});
			return operation;
		}

		internal static AsyncOperation UnloadAsync(string name)
		{
			AsyncOperation operation = new AsyncOperation();
			SceneData scene = Loaded.Find(s => s.Name == name);
			if (scene == null)
			{
				Debug.LogError("Scene to unload is invalid: " + name);
				operation.Finish();
				return operation;
			}
			EngineHost.Later(() =>
			{
				Unload(scene);
				operation.Finish();
			});
			return operation;
		}

		private static void Unload(SceneData scene)
		{
			DestroyRoots(s => s == scene);
			scene.Loaded = false;
			Loaded.Remove(scene);
			if (Active == scene)
			{
				Active = Loaded.Count > 0 ? Loaded[0] : null;
			}
		}

		private static void DestroyRoots(Predicate<SceneData> match)
		{
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (go.transform.parent == null && match(go._Scene))
				{
					EngineHost.DestroyNow(go);
				}
			}
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal readonly SceneData _Data;

		internal Scene(SceneData data) => _Data = data;

		public string name => _Data?.Name;

		public bool isLoaded => _Data != null && _Data.Loaded;

		public GameObject[] GetRootGameObjects()
		{
			SceneData data = _Data;
			return EngineHost.LiveObjects().FindAll(go => data != null && go.transform.parent == null && go._Scene == data).ToArray();
		}
	}

	public static class SceneManager
	{
		public static int sceneCount => Scenes.Loaded.Count;

		public static Scene GetActiveScene() => new Scene(Scenes.Active);

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded)
			{
				return false;
			}
			Scenes.Active = scene._Data;
			return true;
		}

		public static Scene GetSceneByName(string name) => new Scene(Scenes.Loaded.Find(s => s.Name == name));

		public static Scene GetSceneAt(int index) => new Scene(Scenes.Loaded[index]);

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Scenes.Load(sceneName, mode);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Scenes.LoadAsync(sceneName, mode);

		public static AsyncOperation UnloadSceneAsync(string sceneName) => Scenes.UnloadAsync(sceneName);
	}
}
