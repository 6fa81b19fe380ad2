// Stand-in for Unity (UnityEngine): silent audio that records what plays; a started clip counts as playing until stopped. Not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public readonly List<AudioClip> Played = new List<AudioClip>();

		private float _Volume = 1f;
		private bool _Started;
		private bool _Paused;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		/// <summary>
		/// Stays true until Stop even for a clip that does not loop, whereas in Unity it turns
		/// false when such a clip ends.
		/// </summary>
		public bool isPlaying => _Started && !_Paused;

		public float volume
		{
			get => _Volume;
			set => _Volume = Mathf.Clamp01(value);
		}

		public void Play()
		{
			if (clip == null)
			{
				return;
			}
			Record(clip);
			_Started = true;
			_Paused = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
			{
				Record(clip);
			}
		}

		private void Record(AudioClip played)
		{
			Played.Add(played);
			Debug.Log("[Audio] " + gameObject.name + " plays " + played.name + (volume == 0f ? " (muted)" : ""));
		}

		public void Stop()
		{
			_Started = false;
			_Paused = false;
		}

		public void Pause() => _Paused = true;
		public void UnPause() => _Paused = false;
	}
}
