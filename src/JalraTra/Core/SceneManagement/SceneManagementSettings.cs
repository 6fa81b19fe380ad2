/*
 * Asset that SceneLoader loads from Resources at startup. It names the first scene to load, the
 * base scene and the static scenes.
 */
using System.Collections.Generic; 

using UnityEngine;

namespace JalraTra.Core.SceneManagement
{
	public class SceneManagementSettings : ScriptableObject
	{
		[Tooltip("The first scene to load.")]
		public SceneLoader.SceneLoadDefinition FirstScene;
		
		[Tooltip("The base scene name.")]
		public string BaseSceneName = string.Empty;
		
		/// <summary>
		/// Loaded additively before each scene load when missing, and skipped when unloading.
		/// </summary>
		[Tooltip("Scenes that will be loaded at all times.")]
		public List<string> StaticScenes = new List<string>();
		
		[Tooltip("Scenes that will ignore static loading.")]
		public List<string> ScenesToIgnoreStaticLoading = new List<string>();
	}
}
