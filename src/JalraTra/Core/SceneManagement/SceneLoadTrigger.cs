/*
 * Component that loads the SceneLoadDefinition set in the inspector, or discards stacked scenes,
 * through SceneLoader.
 */
using UnityEngine;

using JalraTra.Core.Common;

namespace JalraTra.Core.SceneManagement
{
	public class SceneLoadTrigger : MonoBehaviour
	{
		#region Private Members
		[SerializeField]
		private SceneLoader.SceneLoadDefinition _SceneLoadDefinition;
		#endregion
		
		#region Behavior Methods
		public void LoadScene()
		{
			SceneLoader.Instance.LoadScene(_SceneLoadDefinition);
		}
		
		public void PopScene(int scenesToPop)
		{
			SceneLoader.Instance.PopScene(scenesToPop);
		}
		#endregion
	}
}
