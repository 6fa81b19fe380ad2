// Stand-in for Unity (UnityEngine): Animator and Animation that record what they are told; with no controller every state is reached at once. Not the engine.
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
		public readonly Dictionary<string, bool> Bools = new Dictionary<string, bool>();
		public readonly Dictionary<string, float> Floats = new Dictionary<string, float>();

		public void SetTrigger(string name) => Triggers.Add(name);
		public void SetBool(string name, bool value) => Bools[name] = value;
		public void SetFloat(string name, float value) => Floats[name] = value;
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
		public bool IsInTransition(int layerIndex) => false;
	}

	public class Animation : Behaviour
	{
		public readonly List<AnimationClip> Played = new List<AnimationClip>();

		public AnimationClip clip { get; set; }

		public bool Play()
		{
			if (clip == null)
			{
				return false;
			}
			Played.Add(clip);
			return true;
		}
	}
}
