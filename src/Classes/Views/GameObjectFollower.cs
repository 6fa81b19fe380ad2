// The game's follower: keeps this UI element over its target object on screen.
using UnityEngine;

public class GameObjectFollower : MonoBehaviour
{
	public GameObject Target;

	public virtual void Start()
	{
		FollowTarget();
	}

	public virtual void Update()
	{
		FollowTarget();
	}

	protected void FollowTarget()
	{
		if (Target != null)
		{
			transform.position = Camera.main.WorldToScreenPoint(Target.transform.position);
		}
	}
}
