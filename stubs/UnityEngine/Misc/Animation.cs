// Stand-in for Unity (UnityEngine): Animator that records the triggers it is told, Animation that only tells whether it has a clip; with no controller every state is reached at once. Not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
	}

	public struct AnimatorStateInfo
	{
		// The state is always finished here.
		public float normalizedTime => 1f;

		// No controller: whatever state the caller waits for counts as reached.
		public bool IsName(string name) => true;
	}

	public class Animator : Behaviour
	{
		public readonly List<string> Triggers = new List<string>();

		public void SetTrigger(string name) => Triggers.Add(name);
		public void SetBool(string name, bool value) { }
		public void SetFloat(string name, float value) { }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
		public bool IsInTransition(int layerIndex) => false;
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip { get; set; }

		public bool Play() => clip != null;
	}
}
