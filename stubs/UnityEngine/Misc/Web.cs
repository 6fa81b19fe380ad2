// Stand-in for Unity (UnityEngine, UnityEngine.Assertions): WWW that never reaches the network (done at once, error "offline"), and the Assert switch. Not the engine.
using System;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		/// <summary>
		/// Fields are dropped, unlike Unity, which keeps them.
		/// </summary>
		public void AddField(string fieldName, string value) { }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW(string url, WWWForm form) { }

		public override bool keepWaiting => !isDone;
		public bool isDone => true;
		public string error => "offline";
		public string text => string.Empty;

		public void Dispose() { }
	}
}

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static bool raiseExceptions;
	}
}
