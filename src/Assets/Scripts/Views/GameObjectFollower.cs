/*
 * Each frame and at Start, places this object at Target's screen point from the main camera; a
 * null Target leaves it where it is.
 */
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
