// Stand-in for Unity (UnityEngine.Events, and UnityEditor.Events for scene wiring): UnityEvent and UnityAction; listeners are plain delegates kept in lists. Not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	public enum UnityEventCallState
	{
		Off = 0,
		RuntimeOnly = 2
	}

	// Persistent calls are what a scene or prefab wires (a builder adds them with UnityEditor.Events.UnityEventTools): Instantiate copies them
	// and their call state can switch them off. Run-time listeners (AddListener) are not copied, as in Unity. Persistent calls run first.
	[Serializable]
	public abstract class UnityEventBase
	{
		[Serializable]
		private class PersistentCall
		{
			public Delegate Call;
			public UnityEventCallState State = UnityEventCallState.RuntimeOnly;
		}

		private List<PersistentCall> _PersistentCalls = new List<PersistentCall>();
		[NonSerialized]
		private List<Delegate> _Listeners = new List<Delegate>();

		private List<Delegate> Listeners => _Listeners ??= new List<Delegate>();

		public int GetPersistentEventCount()
		{
			return _PersistentCalls.Count;
		}

		public void SetPersistentListenerState(int index, UnityEventCallState state)
		{
			_PersistentCalls[index].State = state;
		}

		internal void AddPersistentDelegate(Delegate call)
		{
			_PersistentCalls.Add(new PersistentCall { Call = call });
		}

		protected void AddDelegate(Delegate listener)
		{
			if (listener != null)
			{
				Listeners.Add(listener);
			}
		}

		protected void RemoveDelegate(Delegate listener)
		{
			Listeners.RemoveAll(d => d.Equals(listener));
		}

		// A copy, so listeners may add or remove listeners while being called.
		protected List<Delegate> Snapshot()
		{
			List<Delegate> calls = new List<Delegate>();
			foreach (PersistentCall persistent in _PersistentCalls)
			{
				if (persistent.State != UnityEventCallState.Off && persistent.Call != null)
				{
					calls.Add(persistent.Call);
				}
			}
			calls.AddRange(Listeners);
			return calls;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddDelegate(call); }
		public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

		public void Invoke()
		{
			foreach (Delegate listener in Snapshot())
			{
				((UnityAction)listener)();
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate listener in Snapshot())
			{
				((UnityAction<T0>)listener)(arg0);
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { AddDelegate(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { RemoveDelegate(call); }
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { AddDelegate(call); }
		public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveDelegate(call); }
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddDelegate(call); }
		public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { RemoveDelegate(call); }
	}
}

namespace UnityEditor.Events
{
	using UnityEngine.Events;

	// What the editor does when a listener is wired in the inspector: scene builders use it.
	public static class UnityEventTools
	{
		public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
		{
			unityEvent.AddPersistentDelegate(call);
		}

		public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
		{
			unityEvent.AddPersistentDelegate(call);
		}
	}
}
