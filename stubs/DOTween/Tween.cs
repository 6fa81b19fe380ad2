// Working replacement for DOTween (DG.Tweening): tweens, sequences and their settings, advanced by Time.deltaTime on the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease { Linear, OutQuad, InCubic, InCirc, OutBack, OutElastic, InOutFlash }
	public enum LoopType { Restart, Yoyo }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Ignore, Full3D }

	public abstract class Tween
	{
		internal object Id;
		internal object Target;
		internal Ease EaseType = Ease.OutQuad;
		internal int Loops = 1;
		internal LoopType LoopKind;
		internal float Duration;
		internal Sequence Parent;
		internal TweenCallback OnCompleteCallback;
		internal TweenCallback OnUpdateCallback;
		internal bool Killed;
		private float _Position;
		private bool _Started;
		private bool _Completed;
		private bool _Playing = true;

		internal float FullDuration
		{
			get { return Loops < 0 ? float.PositiveInfinity : Duration * Math.Max(1, Loops); }
		}

		public bool IsPlaying()
		{
			return !Killed && _Playing && !_Completed;
		}

		public void Pause()
		{
			_Playing = false;
		}

		public void TogglePause()
		{
			_Playing = !_Playing;
		}

		/// <summary>
		/// includeDelay is ignored, as these tweens have no delays; restarting rewinds the values
		/// and plays again from the start.
		/// </summary>
		public void Restart(bool includeDelay = true)
		{
			if (Killed)
			{
				return;
			}
			Rewind();
			_Playing = true;
		}

		internal void Kill(bool complete)
		{
			if (Killed)
			{
				return;
			}
			if (complete && !float.IsInfinity(FullDuration))
			{
				Goto(FullDuration);
			}
			Killed = true;
		}

		public CustomYieldInstruction WaitForCompletion()
		{
			return new WaitForTween(this);
		}

		internal bool IsWaitedFor
		{
			get { return !Killed && !_Completed; }
		}

		internal bool IsComplete
		{
			get { return _Completed; }
		}

		internal void Step(float deltaTime)
		{
			if (!Killed && _Playing && !_Completed && !Goto(_Position + deltaTime))
			{
				Killed = true;
			}
		}

		// Moves the tween to a time (from its start) and applies its value; false once its target (or a nested one's) is destroyed.
		internal bool Goto(float time)
		{
			if (IsDead(Target))
			{
				return false;
			}
			_Position = time;
			if (!_Started)
			{
				_Started = true;
				Startup();
			}
			bool done = Loops >= 0 && time >= FullDuration;
			int loop = done ? Math.Max(1, Loops) - 1 : (Duration > 0f ? (int)(time / Duration) : 0);
			float fraction = done || Duration <= 0f ? 1f : (time - loop * Duration) / Duration;
			if (LoopKind == LoopType.Yoyo && loop % 2 == 1)
			{
				fraction = 1f - fraction;
			}
			if (!Apply(fraction))
			{
				return false;
			}
			if (OnUpdateCallback != null)
			{
				OnUpdateCallback();
			}
			if (done && !_Completed)
			{
				_Completed = true;
				if (OnCompleteCallback != null)
				{
					OnCompleteCallback();
				}
				if (Parent == null)
				{
					Killed = true;
				}
			}
			return true;
		}

		internal void Rewind()
		{
			if (_Started)
			{
				RewindValue();
			}
			_Position = 0f;
			_Completed = false;
		}

		internal abstract void Startup();

		internal abstract void RewindValue();

		internal abstract bool Apply(float fraction);

		private static bool IsDead(object target)
		{
			UnityEngine.Object unityObject = target as UnityEngine.Object;
			return !ReferenceEquals(unityObject, null) && unityObject == null;
		}

		private sealed class WaitForTween : CustomYieldInstruction
		{
			private readonly Tween _Tween;

			public WaitForTween(Tween tween)
			{
				_Tween = tween;
			}

			public override bool keepWaiting
			{
				get { return _Tween.IsWaitedFor; }
			}
		}
	}

	public class Tweener : Tween
	{
		private readonly Action _Capture;
		private readonly Action<float> _Set;

		internal Tweener(float duration, Action capture, Action<float> set)
		{
			Duration = duration;
			_Capture = capture;
			_Set = set;
		}

		internal override void Startup()
		{
			_Capture();
		}

		internal override void RewindValue()
		{
			Apply(0f);
		}

		internal override bool Apply(float fraction)
		{
			_Set(Easing.Evaluate(EaseType, fraction));
			return true;
		}
	}

	public sealed class Sequence : Tween
	{
		private readonly List<KeyValuePair<float, Tween>> _Children = new List<KeyValuePair<float, Tween>>();
		private float _LastStart;

		internal Sequence()
		{
			EaseType = Ease.Linear;
		}

		public Sequence Append(Tween tween)
		{
			_LastStart = Duration;
			return Insert(Duration, tween);
		}

		public Sequence Join(Tween tween)
		{
			return Insert(_LastStart, tween);
		}

		private Sequence Insert(float start, Tween tween)
		{
			tween.Parent = this;
			_Children.Add(new KeyValuePair<float, Tween>(start, tween));
			Duration = Math.Max(Duration, start + tween.FullDuration);
			return this;
		}

		internal override void Startup()
		{
		}

		internal override bool Apply(float fraction)
		{
			float time = Easing.Evaluate(EaseType, fraction) * Duration;
			foreach (KeyValuePair<float, Tween> child in _Children)
			{
				Tween tween = child.Value;
				if (time >= child.Key && !tween.IsComplete && !tween.Goto(Math.Min(time - child.Key, tween.FullDuration)))
				{
					return false;
				}
			}
			return true;
		}

		internal override void RewindValue()
		{
			for (int i = _Children.Count - 1; i >= 0; i--)
			{
				_Children[i].Value.Rewind();
			}
		}
	}

	/// <summary>
	/// Holds no settings in this stub, unlike DOTween's TweenParams, so applying it changes
	/// nothing.
	/// </summary>
	public class TweenParams
	{
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T tween, Ease ease) where T : Tween
		{
			tween.EaseType = ease;
			return tween;
		}

		public static T SetId<T>(this T tween, object id) where T : Tween
		{
			tween.Id = id;
			return tween;
		}

		public static T SetTarget<T>(this T tween, object target) where T : Tween
		{
			tween.Target = target;
			return tween;
		}

		public static T SetLoops<T>(this T tween, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			tween.Loops = loops;
			tween.LoopKind = loopType;
			return tween;
		}

		/// <summary>
		/// Returns the tween unchanged here, whereas DOTween copies the parameters' settings (ease,
		/// loops, callbacks and the rest) onto it.
		/// </summary>
		public static T SetAs<T>(this T tween, TweenParams tweenParams) where T : Tween
		{
			return tween;
		}

		public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
		{
			tween.OnCompleteCallback = action;
			return tween;
		}

		public static T OnUpdate<T>(this T tween, TweenCallback action) where T : Tween
		{
			tween.OnUpdateCallback = action;
			return tween;
		}
	}

	public static class DOTween
	{
		private static readonly List<Tween> _Tweens = new List<Tween>();
		private static Runner _Runner;
		private static bool _HadRunner;

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Make(getter, setter, endValue, duration, Easing.Lerp, null);
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Make(getter, setter, endValue, duration, Easing.Lerp, null);
		}

		public static Sequence Sequence()
		{
			return Register(new Sequence());
		}

		public static int Kill(object targetOrId, bool complete = false)
		{
			int count = 0;
			foreach (Tween tween in _Tweens.ToArray())
			{
				if (targetOrId != null && tween.Parent == null && !tween.Killed && (ReferenceEquals(tween.Target, targetOrId) || Equals(tween.Id, targetOrId)))
				{
					tween.Kill(complete);
					count++;
				}
			}
			return count;
		}

		internal static int TogglePause(object target)
		{
			int count = 0;
			foreach (Tween tween in _Tweens)
			{
				if (tween.Parent == null && !tween.Killed && ReferenceEquals(tween.Target, target))
				{
					tween.TogglePause();
					count++;
				}
			}
			return count;
		}

		// The value lands exactly on endValue when the eased fraction reaches 1.
		internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, object target)
		{
			T start = default(T);
			Tweener tweener = new Tweener(duration, () => start = getter(), t => setter(t == 1f ? endValue : lerp(start, endValue, t)));
			tweener.Target = target;
			return Register(tweener);
		}

		private static T Register<T>(T tween) where T : Tween
		{
			if (_Runner == null)
			{
				if (_HadRunner)
				{
					_Tweens.Clear();
				}
				GameObject holder = new GameObject("[DOTween]");
				_Runner = holder.AddComponent<Runner>();
				UnityEngine.Object.DontDestroyOnLoad(holder);
				_HadRunner = true;
			}
			_Tweens.Add(tween);
			return tween;
		}

		private static void Update(float deltaTime)
		{
			_Tweens.RemoveAll(tween => tween.Killed || tween.Parent != null);
			foreach (Tween tween in _Tweens.ToArray())
			{
				try
				{
					tween.Step(deltaTime);
				}
				catch (Exception exception)
				{
					Debug.LogWarning("DOTween: a tween was killed after an error in its target or callback: " + exception);
					tween.Killed = true;
				}
			}
		}

		private sealed class Runner : MonoBehaviour
		{
			private void Update()
			{
				if (_Runner == this)
				{
					DOTween.Update(Time.deltaTime);
				}
			}
		}
	}

	// DOTween's default ease is OutQuad; InOutFlash is taken as a plain in-out curve (no flashes).
	internal static class Easing
	{
		public static float Evaluate(Ease ease, float t)
		{
			if (t <= 0f || t >= 1f)
			{
				return t <= 0f ? 0f : 1f;
			}
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InCubic: return t * t * t;
				case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
				case Ease.OutBack:
					float u = t - 1f;
					return u * u * (2.70158f * u + 1.70158f) + 1f;
				case Ease.OutElastic:
					return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * (2 * Math.PI) / 0.3) + 1);
				case Ease.InOutFlash:
					return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
				default: return t * (2f - t);
			}
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		public static Color Lerp(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
		}
	}
}
