using UnityEngine;
using UnityEngine.Assertions;
using JalraTra.Core.Common;
using JalraTra.Audio;

public class GameManager : Singleton<GameManager>
{
	protected override void Init()
	{
		base.Init();

		// Mute overrides with applause support
        AudioManager.Instance.SetMuteOverrideWithMixing();

		// Making sure all our asserts will raise exceptions
		Assert.raiseExceptions = true;

	}

	/// <summary>
	/// Unity passes true when the app is backgrounded, false when it resumes.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (pause == true)
		{
			// The game is hanging, update the leaderboard so other platform such as Game Center or Play Services have a chance to show the user the info when the game comes back
			PrideRixSave.Instance.UpdateLeaderboardForCurrency ();
		}
		else
		{
			// Starts a session only if none is running, so repeated resumes don't open duplicates.
			if (FuseManager.Instance.SessionStarted == false)
			{
				FuseManager.Instance.StartSession ();
			}
		}
	}

	protected override void OnApplicationQuit ()
	{
		base.OnApplicationQuit ();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
