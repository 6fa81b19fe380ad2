/*
 * Runs scene changes as a coroutine, one at a time, on a singleton component. Static scenes are
 * loaded additively and kept. The target scene is loaded additively and made active. Other scenes,
 * apart from the base and static ones, are unloaded. Each load steps through Loading, Activating,
 * Finishing and Complete. Other code can hold any step open by pairing AddToLoading with
 * RemoveFromLoading. The attached LoadingController receives the hooks for showing the screen and
 * progress. Definitions with StackPreviousScene push the scene being left onto a stack, which
 * LoadPreviousScene and PopScene consume.
 */
using JalraTra.Core.Common;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;


namespace JalraTra.Core.SceneManagement
{
	/// <summary>
	/// Init fetches this component with GetComponent, so the attribute ensures it is present.
	/// </summary>
	[RequireComponent(typeof(LoadingController))]
	public class SceneLoader : Singleton<SceneLoader>
	{
		/// <summary>
		/// The steps of one load, in order. Complete also means idle, and new loads are accepted
		/// only then.
		/// </summary>
		public enum State
		{
			Loading,
			Activating,
			Finishing,
			Complete
		}
		
		[System.Serializable]
		public class SceneLoadDefinition
		{
			[System.Serializable]
			public class LoadParameter
			{
				public string Key;
				public string Value;
				
				public LoadParameter(string key, string value)
				{
					Key = key;
					Value = value;
				}
			}
			
			[Tooltip("Whether or not to add the previous scene to the scene stack.")]
			public bool StackPreviousScene;
			
			[Tooltip("The name of the scene.")]
			public string SceneName = string.Empty;
			
			[Tooltip("Parameters that are set when the scene is loaded.")]
			public List<LoadParameter> LoadParameters = new List<LoadParameter>();

			[Tooltip("A list of asset bundle names from the base package to be preloaded before loading the scene.")]
			public List<string> BasePreloadedAssetBundleNames = new List<string>();
			
			[Tooltip("A list of asset bundle names from the asset package to be preloaded before loading the scene.")]
			public List<string> AssetPackagePreloadedAssetBundleNames = new List<string>();

			[Tooltip("Whether or not to show the loading screen for this scene. If the loading screen isn't being shown, the previous scene will be unloaded after.")]
			public bool ShowLoadingScreen = true;
			
			public SceneLoadDefinition()
			{
			}
			
			public SceneLoadDefinition(string sceneName)
			{
				SceneName = sceneName;
			}
		}
		
		public delegate void BasicDelegate();
		public event BasicDelegate OnSceneUnloaded;
		public event BasicDelegate OnSceneLoaded;
		
		[SerializeField]
		private bool _AutoLoad = true;
		
		private string _BaseSceneName;
		private List<string> _StaticSceneNames = new List<string>();
		
		/// <summary>
		/// Per-state hold counters. A load waits at the start of Loading, before leaving Activating
		/// and Finishing, and before reaching Complete while the matching count is above zero.
		/// </summary>
		private Dictionary<State, int> _StateHoldCounts = new Dictionary<State, int>();
		private LoadingController _LoadingController;
		
		private PointerInputModule _InputModule;
		
		/// <summary>
		/// Definitions of scenes that were left with StackPreviousScene set. The most recent one is
		/// on top.
		/// </summary>
		private Stack<SceneLoadDefinition> _SceneStack = new Stack<SceneLoadDefinition>();

		public SceneLoadDefinition CurrentScene { get; private set; }
		public State CurrentState { get; private set; }
		
		public bool IsWorking
		{
			get
			{
				// True from the start of a load until it reaches Complete. LoadScene calls made
				// meanwhile are dropped.
				return CurrentState != State.Complete;
			}
		}
		
		public bool HasStackedScenes
		{
			get
			{
				return _SceneStack.Count > 0;
			}
		}
		
		protected override void Init()
		{
			base.Init();
			
			//force portrait view
			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToPortrait = true;
			Screen.autorotateToPortraitUpsideDown = false;
			Screen.orientation = ScreenOrientation.Portrait;
			
			// 60 fps in the editor and 30 fps in player builds.
			if(Application.isEditor)
			{
				Application.targetFrameRate = 60;
			}
			else
			{
				Application.targetFrameRate = 30;
			}
			
			// Every state gets a zero counter here, because AddToLoading and RemoveFromLoading
			// index the dictionary directly and would throw on a missing key.
			CurrentState = State.Complete;
			_StateHoldCounts.Add(State.Loading, 0);
			_StateHoldCounts.Add(State.Activating, 0);
			_StateHoldCounts.Add(State.Finishing, 0);
			_StateHoldCounts.Add(State.Complete, 0);
			
			_InputModule = FindObjectOfType(typeof(PointerInputModule)) as PointerInputModule;
			
			_LoadingController = GetComponent<LoadingController>();
			
			// Without this settings asset, no base or static scenes are known, nothing auto-loads
			// and CurrentScene stays unset.
			SceneManagementSettings sceneManagementSettings = Resources.Load("PRSceneManagementSettings") as SceneManagementSettings;
			if(sceneManagementSettings)
			{
				_BaseSceneName = sceneManagementSettings.BaseSceneName;
				_StaticSceneNames.AddRange(sceneManagementSettings.StaticScenes);
				
				if(_AutoLoad == true)
				{
					LoadScene(sceneManagementSettings.FirstScene);
				}
				else
				{
					// With auto-load off, the scene already open becomes CurrentScene, so load
					// parameters and stacking work from it.
					CurrentScene = new SceneLoadDefinition(SceneManager.GetActiveScene().name);
				}
			}
		}

        #region Public Methods
        public void LoadScene(string sceneName)
		{
			StartCoroutine(LoadSceneInternal(new SceneLoadDefinition(sceneName)));
		}
		
		public void LoadScene(SceneLoadDefinition sceneLoadDefinition)
		{
			StartCoroutine(LoadSceneInternal(sceneLoadDefinition));
		}
		
		public void ClearSceneStack()
		{
			_SceneStack.Clear();
		}
		
		public void LoadPreviousScene()
		{
			if(IsWorking == false)
			{
				if(_SceneStack.Count > 0)
				{
					SceneLoadDefinition sceneLoadDefinition = _SceneStack.Pop();
					// Cleared so that returning to this scene does not push the scene being left,
					// which would let back navigation loop between two scenes.
					sceneLoadDefinition.StackPreviousScene = false;
					LoadScene(sceneLoadDefinition);
				}
			}
		}
		
		public void PopScene(int scenesToPop)
		{
			// Removes up to scenesToPop entries. Zero or a negative count removes nothing, and a
			// count larger than the stack empties it.
			while(_SceneStack.Count > 0 && scenesToPop > 0)
			{
				_SceneStack.Pop();
				scenesToPop--;
			}
		}
		
		public void AddToLoading(State state = State.Activating)
		{
			_StateHoldCounts[state] = _StateHoldCounts[state] + 1;
		}
		
		public void RemoveFromLoading(State state = State.Activating)
		{
			// Counts never go below zero. An extra removal only logs a warning.
			if(_StateHoldCounts[state] > 0)
			{
				_StateHoldCounts[state] = _StateHoldCounts[state] - 1;
			}
			else
			{
				Debug.LogWarning("SceneManager::RemoveFromLoading(void): LoadingCount being lowered below 0.");
			}
		}
		
		public string FindLoadParameter(string parameterName)
		{
			// List.Find returns the first match, so with duplicate keys the earliest parameter
			// wins. An unknown key returns null.
			SceneLoadDefinition.LoadParameter loadParameter = CurrentScene.LoadParameters.Find(x => x.Key.Equals(parameterName));
			if(loadParameter == null)
			{
				return null;
			}
			
			return loadParameter.Value;
		}
		#endregion
		
		#region Private Methods
		private IEnumerator LoadSceneInternal(SceneLoadDefinition sceneLoadDefinition)
		{
			// A load requested while another is running ends here without doing anything.
			if(IsWorking == false)
			{
				CurrentState = State.Loading;

				// The state is set to Loading before this wait, so IsWorking already rejects other
				// loads while callers hold the start.
				while (_StateHoldCounts[State.Loading] > 0)
				{
					yield return null;
				}

				// Input stays off from here until the load completes, so scene buttons cannot
				// start actions mid-transition.
				ToggleEventSystem(false);
				
				// The outgoing definition is pushed before CurrentScene is replaced.
				if(sceneLoadDefinition.StackPreviousScene == true)
				{
					_SceneStack.Push(CurrentScene);
				}
				
				CurrentScene = sceneLoadDefinition;
				
				yield return _LoadingController.CreateLoadingScreen();
				
				_LoadingController.ToggleLoadingScreen(CurrentScene.ShowLoadingScreen);
				
				// Static scenes that are missing are loaded additively, one after another. Ones
				// already loaded are skipped, so each exists only once.
				for(int i = 0; i < _StaticSceneNames.Count; i++)
				{
					string staticSceneName = _StaticSceneNames[i];
					if(SceneManager.GetSceneByName(staticSceneName).isLoaded == false)
					{
						AsyncOperation staticLoadOperation = SceneManager.LoadSceneAsync(staticSceneName, LoadSceneMode.Additive);
						while(staticLoadOperation.isDone == false)
						{
							yield return null;
						}
					}
				}
				
				// With the loading screen shown, the old scenes are unloaded before the new one
				// loads. The new scene is not loaded yet, so unloadCurrentScene=true only removes
				// what is being left.
				if(CurrentScene.ShowLoadingScreen == true)
				{
					yield return StartCoroutine(UnloadSceneInternal(true));
				}
				
				_LoadingController.HandleLoadingStarted();
				
				AsyncOperation mainLoadOperation = SceneManager.LoadSceneAsync(CurrentScene.SceneName, LoadSceneMode.Additive);
				while(mainLoadOperation.isDone == false)
				{
					if(CurrentScene.ShowLoadingScreen == true)
					{
						// This maps load progress onto the first half of the bar. For example,
						// progress 0.9 is reported as 0.45.
						_LoadingController.SetLoadingProgress(mainLoadOperation.progress / 1.0f * 0.5f);
					}
					yield return null;
				}
				
				CurrentState = State.Activating;
				// Waiting one frame after loading finishes lets the new scene settle before assets
				// are freed and it is made active.
				yield return null;
				
				Resources.UnloadUnusedAssets();
				
				// Made active by name, so SceneName must match the name of the scene that was just
				// loaded.
				SceneManager.SetActiveScene(SceneManager.GetSceneByName(CurrentScene.SceneName));

				if(CurrentScene.ShowLoadingScreen == true)
				{
					_LoadingController.HandleSceneActivation();
				}
				
				while (_StateHoldCounts[State.Activating] > 0)
				{
					yield return null;
				}
				
				CurrentState = State.Finishing;

				while (_StateHoldCounts[State.Finishing] > 0)
				{
					yield return null;
				}
				
				if(CurrentScene.ShowLoadingScreen == true)
				{
					yield return StartCoroutine(_LoadingController.FinishLoadingScreen());
				}
				else
				{
					// Without the loading screen, the old scenes stay visible until now. They are
					// then unloaded, except the new current scene.
					yield return StartCoroutine(UnloadSceneInternal(false));
				}

				// While Complete is held, CurrentState still reads Finishing and IsWorking stays
				// true.
				while (_StateHoldCounts[State.Complete] > 0)
				{
					yield return null;
				}

				ToggleEventSystem(true);
				
				CurrentState = State.Complete;
				
				// Listeners hear OnSceneLoaded only after input is back and the state is Complete,
				// so they can start another load.
				if(OnSceneLoaded != null)
				{
					OnSceneLoaded();
				}
			}
		}
		
		private IEnumerator UnloadSceneInternal(bool unloadCurrentScene)
		{
			// Walks from the last index down. Removing a loaded scene then only shifts indices
			// that were already visited.
			for(int i = SceneManager.sceneCount - 1; i >= 0; i--)
			{
				Scene scene = SceneManager.GetSceneAt(i);
				if(scene.isLoaded == true)
				{
					// With false, the scene named by CurrentScene is kept. Base and static scenes
					// are never unloaded either way.
					if(unloadCurrentScene == true || CurrentScene.SceneName.Equals(scene.name) == false)
					{
						if(scene.name.Equals(_BaseSceneName) == false && _StaticSceneNames.Contains(scene.name) == false)
						{
							AsyncOperation unloadOperation = SceneManager.UnloadSceneAsync(scene.name);
							yield return unloadOperation;
						}
					}
				}
			}
			
			// Raised after every unload has finished, once per call even if nothing was unloaded.
			if(OnSceneUnloaded != null)
			{
				OnSceneUnloaded();
			}

			yield return null;

			Resources.UnloadUnusedAssets();
		}

		private void ToggleEventSystem(bool toggle)
		{
			// Both the module and its forced-active flag follow the toggle. This covers the two
			// module types that expose forceModuleActive.
			_InputModule.enabled = toggle;
			if(_InputModule is NoMultiTouchInputModule)
			{
				(_InputModule as NoMultiTouchInputModule).forceModuleActive = toggle;
			}
			else if(_InputModule is StandaloneInputModule)
			{
				(_InputModule as StandaloneInputModule).forceModuleActive = toggle;
			}
		}
		#endregion
	}
}
