/*
 * Plays the one-shot "animation" on every assigned Spine skeleton and hides them all when the
 * first skeleton's animation completes.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class SpentSudsAnimation : MonoBehaviour
{
	///////////////////////////////////////
	// Inspector
	///////////////////////////////////////
	[SerializeField]
	private SkeletonGraphic[] _Skeletons = null;

	///////////////////////////////////////
	// API
	///////////////////////////////////////
	public void ShowSpentAnimation()
	{
		for (int i = 0; i < _Skeletons.Length; i++)
		{
			_Skeletons[i].gameObject.SetActive(true);
			_Skeletons[i].AnimationState.SetAnimation(0, "animation", false);
			// Applies the new animation's first frame at once.
			_Skeletons[i].Update(0f);

			if (i == 0)
			{
				// Removing the handler before adding it keeps repeated calls from stacking
				// handlers, so each play hides the skeletons once.
				_Skeletons[i].AnimationState.Complete -= AnimationComplete;
				_Skeletons[i].AnimationState.Complete += AnimationComplete;
			}
		}
	}

	private void AnimationComplete(TrackEntry trackEntry)
	{
		for (int i = 0; i < _Skeletons.Length; i++)
		{
			if (i == 0)
				_Skeletons[i].AnimationState.Complete -= AnimationComplete;

			_Skeletons[i].gameObject.SetActive(false);
		}
	}
}
