/*
 * Component whose LoadScene returns to the last stacked scene.
 */
using UnityEngine; 

namespace JalraTra.Core.SceneManagement
{
	public class LoadPreviousScene : MonoBehaviour
	{
		#region Behaviors
		public void LoadScene()
		{
			SceneLoader.Instance.LoadPreviousScene();
		}
		#endregion
	}
}
