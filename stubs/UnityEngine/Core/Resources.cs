// Stand-in for Unity (UnityEngine): Resources reading JSON/text assets under EngineHost.ResourcesRoot, TextAsset, ResourceRequest. Not the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly string _Text;

		public TextAsset() : this(string.Empty)
		{
		}

		public TextAsset(string text) => _Text = text;

		public string text => _Text;
	}

	public sealed class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	// <path>.json holds a ScriptableObject ("$type" names it) or a TextAsset; <path>.txt a TextAsset; missing art is a blank placeholder.
	public static class Resources
	{
		private static readonly Dictionary<string, Object> _Cache = new Dictionary<string, Object>();

		public static Object Load(string path) => Load(path, typeof(Object));

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (_Cache.TryGetValue(path, out Object cached) && cached && systemTypeInstance.IsInstanceOfType(cached))
			{
				return cached;
			}
			Object asset = Read(path, systemTypeInstance);
			// Unity's Resources.Load returns null for a path with no asset. Here, missing art
			// comes back as a new blank object named after the path's last part, and it is cached
			// like a real load.
			if (asset == null && IsArt(systemTypeInstance))
			{
				asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
				asset.name = Path.GetFileName(path);
			}
			if (asset != null)
			{
				_Cache[path] = asset;
			}
			return asset;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			ResourceRequest request = new ResourceRequest();
			EngineHost.Later(() =>
			{
				request.asset = Load(path, typeof(T));
				request.Finish();
			});
			return request;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is unloaded, and the operation is already finished when it is returned.
			// Unity's call frees unreferenced assets and can finish on a later frame.
			AsyncOperation operation = new AsyncOperation();
			operation.Finish();
			return operation;
		}

		internal static void ClearCache() => _Cache.Clear();

		// Engine art types (Sprite, AudioClip, Material...): anything but data, text, objects and components.
		internal static bool IsArt(Type type)
		{
			return typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && !type.IsAbstract
				&& !typeof(ScriptableObject).IsAssignableFrom(type) && !typeof(TextAsset).IsAssignableFrom(type)
				&& !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type);
		}

		private static Object Read(string path, Type type)
		{
			if (string.IsNullOrEmpty(EngineHost.ResourcesRoot))
			{
				return null;
			}
			string file = Path.Combine(EngineHost.ResourcesRoot, path + ".json");
			if (!File.Exists(file))
			{
				file = Path.Combine(EngineHost.ResourcesRoot, path + ".txt");
				if (!File.Exists(file))
				{
					return null;
				}
			}
			string text = File.ReadAllText(file);
			if (file.EndsWith(".json") && (type == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(type)))
			{
				using (JsonDocument document = JsonDocument.Parse(text, Serializer.JsonOptions))
				{
					JsonElement root = document.RootElement;
					Type assetType = root.ValueKind == JsonValueKind.Object && root.TryGetProperty("$type", out JsonElement typeName)
						? Serializer.FindType(typeName.GetString())
						: typeof(ScriptableObject).IsAssignableFrom(type) ? type : null;
					if (assetType != null && !assetType.IsAbstract && typeof(ScriptableObject).IsAssignableFrom(assetType))
					{
						if (!type.IsAssignableFrom(assetType))
						{
							return null;
						}
						ScriptableObject asset = ScriptableObject.CreateInstance(assetType);
						asset.name = Path.GetFileNameWithoutExtension(file);
						_Cache[path] = asset;
						Serializer.Populate(asset, root);
						return asset;
					}
				}
			}
			return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(text) { name = Path.GetFileNameWithoutExtension(file) } : null;
		}
	}
}
