// Stand-in for Unity Ads (UnityEngine.Advertisements): test mode; once initialized every placement is ready and a shown ad finishes.
using System;
using StandIns;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		private static bool _Initialized;

		public static bool isSupported
		{
			get { return true; }
		}

		public static void Initialize(string gameId, bool testMode)
		{
			Debug.Log("[Advertisement] Initialize [" + gameId + "]");
			_Initialized = true;
		}

		public static bool IsReady(string placementId)
		{
			return _Initialized;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log("[Advertisement] Showing ad for placement [" + placementId + "]");
			if (showOptions != null && showOptions.resultCallback != null)
			{
				// Every shown ad reports Finished here; the real service can also report Failed or
				// Skipped.
				ServiceLoop.Later(() => showOptions.resultCallback(ShowResult.Finished));
			}
		}
	}
}
