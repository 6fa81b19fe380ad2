// Stand-in for Unity (UnityEngine): coroutines and what they can wait on, run by the headless player loop. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
		// Other stand-ins override this to make a coroutine that yields them wait (checked once a frame).
		internal virtual bool KeepWaiting => false;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _Seconds;

		public WaitForSeconds(float seconds) => _Seconds = seconds;
	}

	// As in Unity, an IEnumerator: the coroutine runs it as a nested routine that yields while keepWaiting.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current => null;

		public bool MoveNext() => keepWaiting;

		public virtual void Reset()
		{
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _Owner;
		internal readonly Stack<IEnumerator> _Stack = new Stack<IEnumerator>();
		internal object _Waiting;
		internal double _WakeTime;
		internal int _LastFrame;
		internal bool _Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_Owner = owner;
			_Stack.Push(routine);
		}

		internal override bool KeepWaiting => !_Done;
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }

		public float progress => isDone ? 1f : 0f;

		internal void Finish() => isDone = true;

		internal override bool KeepWaiting => !isDone;
	}

	internal static class Coroutines
	{
		private static readonly List<Coroutine> _Running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				throw new ArgumentNullException(nameof(routine));
			}
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(owner, routine);
			_Running.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		internal static void Stop(Coroutine coroutine)
		{
			if (coroutine != null)
			{
				coroutine._Done = true;
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in _Running)
			{
				if (ReferenceEquals(c._Owner, owner))
				{
					c._Done = true;
				}
			}
		}

		internal static void Clear() => _Running.Clear();

		// Called twice a frame: after Update, and at the end of the frame, where it only ends the coroutines of destroyed or inactive owners.
		internal static void Resume(bool endOfFrame)
		{
			foreach (Coroutine c in _Running.ToArray())
			{
				if (c._Done)
				{
					continue;
				}
				if (c._Owner._Destroyed || !c._Owner.gameObject.activeInHierarchy)
				{
					c._Done = true;
				}
				else if (IsReady(c, endOfFrame))
				{
					Advance(c);
				}
			}
			_Running.RemoveAll(c => c._Done);
		}

		private static bool IsReady(Coroutine c, bool endOfFrame)
		{
			if (endOfFrame || c._LastFrame == Time.frameCount)
			{
				return false;
			}
			switch (c._Waiting)
			{
				case WaitForSeconds _:
					return Time._Time + 1e-9 >= c._WakeTime;
				case YieldInstruction instruction:
					return !instruction.KeepWaiting;
				default:
					return true;
			}
		}

		// Runs the routine to its next yield; a yielded IEnumerator runs nested, at once.
		private static void Advance(Coroutine c)
		{
			c._LastFrame = Time.frameCount;
			while (!c._Done)
			{
				if (c._Stack.Count == 0)
				{
					c._Done = true;
					return;
				}
				IEnumerator top = c._Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c._Done = true;
					return;
				}
				if (!more)
				{
					c._Stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					c._Stack.Push(nested);
					continue;
				}
				c._Waiting = current;
				if (current is WaitForSeconds wait)
				{
					c._WakeTime = Time._Time + wait._Seconds;
				}
				return;
			}
		}
	}
}
