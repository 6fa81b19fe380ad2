using Spine;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Plays one named Spine animation once, on track 0 without looping, on this object's
/// SkeletonGraphic or else its SkeletonAnimation. When the animation completes, OnAnimationComplete
/// is raised and the object is destroyed or deactivated, as ShowAnimation asked.
/// </summary>
public class OneHitSpineAnimation : MonoBehaviour
{
	public delegate void BasicDelegate();
	public event BasicDelegate OnAnimationComplete;

	[SerializeField]
	private string _AnimationName = "animation";

	private Spine.AnimationState _State;
	private bool _DestroyOnComplete;

	public void ShowAnimation(bool destroyOnComplete)
	{
		_DestroyOnComplete = destroyOnComplete;
		gameObject.SetActive(true);

		// Unhooks the handler from the previous state, so a repeated call doesn't subscribe it
		// twice and complete twice.
		if (_State != null)
		{
			_State.Complete -= AnimationComplete;
		}

		// Completes only when its animation does: with no skeleton nothing plays, so it never completes.
		_State = FindAnimationState();
		if (_State == null)
		{
			Debug.LogError("OneHitSpineAnimation.ShowAnimation(bool): no skeleton on [" + gameObject.name + "] to play [" + _AnimationName + "].");
			return;
		}

		_State.SetAnimation(0, _AnimationName, false);
		_State.Complete += AnimationComplete;
	}

	private Spine.AnimationState FindAnimationState()
	{
		SkeletonGraphic graphic = GetComponent<SkeletonGraphic>();
		if (graphic != null)
		{
			// If the component hasn't built its AnimationState yet, it is initialized here so the
			// animation can be set at once.
			if (graphic.AnimationState == null)
			{
				graphic.Initialize(false);
			}

			return graphic.AnimationState;
		}

		SkeletonAnimation skeleton = GetComponent<SkeletonAnimation>();
		if (skeleton != null)
		{
			if (skeleton.AnimationState == null)
			{
				skeleton.Initialize(false);
			}

			return skeleton.AnimationState;
		}

		return null;
	}

	private void AnimationComplete(TrackEntry trackEntry)
	{
		// Unhooks first, so the handler runs once per ShowAnimation call.
		if (_State != null)
		{
			_State.Complete -= AnimationComplete;
		}

		if (OnAnimationComplete != null)
		{
			OnAnimationComplete();
		}

		if (_DestroyOnComplete)
		{
			Destroy(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
