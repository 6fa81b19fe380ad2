/*
 * Shows the splash animation and its sound while it gets the game ready. A coroutine Start begins
 * the session if needed, sets the volume from the saved sound setting and starts authentication.
 * It then waits first for the Spine animation to complete and then for SFXController to finish
 * loading. Finally it loads the saved scenario, falling back to "StandardScenario", and loads that
 * scenario's scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;
using System.Collections;
using JalraTra.Core.SceneManagement;
using JalraTra.Core.Common;
using JalraTra.Core;

public class SplashScreenController : MonoBehaviour 
{
	[SerializeField]
	private Image _JalraTraLogo;

	[SerializeField]
	private SkeletonGraphic _Skeleton;

	[SerializeField]
	private AudioSource _Source;
			
	private bool _AnimationComplete = false;
	
	private IEnumerator Start () 
	{
		if(!FuseManager.Instance.SessionStarted)
			FuseManager.Instance.StartSession();

		_Source.volume = PrideRixSave.Instance.SoundEnabled == true ? 1 : 0;

		_Source.Play();

		Social.localUser.Authenticate(OnAuthenticationSuccess);
	
		// Complete removes itself from the event, so the flag is set once and later loops do not
		// call it again.
		_Skeleton.AnimationState.Complete += Complete;
	
		while(!_AnimationComplete)
		{
			yield return null;
		}
	
		SFXController.Instance.StopAudio();

		while(!SFXController.Instance.IsLoaded)
		{
			yield return null;
		}
		
		// An ID that matches no scenario makes LoadScenario return false, so the standard scenario
		// is used instead.
		if( !PrideRixSave.Instance.LoadScenario(PrideRixSave.Instance.CurrentScenarioID) )
		{
			PrideRixSave.Instance.LoadScenario( "StandardScenario" );
		}
	
		SceneLoader.SceneLoadDefinition definition = new SceneLoader.SceneLoadDefinition( PrideRixSave.Instance.CurrentScenario.Data.SceneName );
		
		SceneLoader.Instance.LoadScene (definition);
	}
	
	private void Complete(TrackEntry trackEntry)
	{
		_Skeleton.AnimationState.Complete -= Complete;
		_AnimationComplete = true;
	}

	private void OnAuthenticationSuccess(bool success)
	{
		if (success)
		{
			LeaderboardController.Instance.Initialize();
		}
	}
}
