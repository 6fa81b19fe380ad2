/*
 * Base loading screen that other components can override. Each hook here does nothing, except that
 * ToggleLoadingScreen shows or hides _LoadingScreen and FinishLoadingScreen hides it.
 */
using System.Collections; 
using System.Collections.Generic; 

using UnityEngine; 

public class LoadingController : MonoBehaviour
{
	#region Private Members
	protected GameObject _LoadingScreen;
	#endregion
	
	#region Behavior Methods
	public virtual IEnumerator CreateLoadingScreen()
	{
		yield break;
	}
	
	public virtual void ToggleLoadingScreen(bool toggle)
	{
		// Unity's bool check skips the call when no screen is assigned or it has been destroyed.
		if(_LoadingScreen)
		{
			_LoadingScreen.SetActive(toggle);
		}
	}
	
	public virtual void HandleDownloadStarted(long downloadSize)
	{
	}
	
	public virtual void HandleLoadingStarted()
	{
	}
	
	public virtual void SetDownloadingProgress(long downloadSize)
	{
	}
	
	public virtual void SetLoadingProgress(float progress)
	{
	}
	
	public virtual void HandleSceneActivation()
	{
	}
	
	public virtual IEnumerator FinishLoadingScreen()
	{
		ToggleLoadingScreen(false);
		yield break;
	}
	#endregion
}
