// Helper for the service stand-ins (no Unity or SDK API): runs their answers on a following frame of the engine's loop, as real services answer later.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
	public static class ServiceLoop
	{
		private static readonly Queue<Action> _Pending = new Queue<Action>();
		private static ServiceLoopRunner _Runner;

		public static void Later(Action action)
		{
			_Pending.Enqueue(action);
			if (_Runner == null)
			{
				GameObject runnerObject = new GameObject("ServiceLoop");
				UnityEngine.Object.DontDestroyOnLoad(runnerObject);
				_Runner = runnerObject.AddComponent<ServiceLoopRunner>();
			}
		}

		internal static void RunPending()
		{
			for (int count = _Pending.Count; count > 0; count--)
			{
				_Pending.Dequeue()();
			}
		}

		internal static void Clear()
		{
			_Pending.Clear();
		}
	}

	public class ServiceLoopRunner : MonoBehaviour
	{
		private void Update()
		{
			ServiceLoop.RunPending();
		}

		private void OnDestroy()
		{
			ServiceLoop.Clear();
		}
	}
}
