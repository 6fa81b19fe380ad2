// Stand-in for Unity (UnityEngine): a fixed portrait screen, input with no touches and no mouse, and the device language enum. Not the engine.
using System;

namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Portrait = 1
	}

	public static class Screen
	{
		/// <summary>
		/// Always 1080 by 1920 here; Unity reports the real screen.
		/// </summary>
		public static int width => 1080;
		public static int height => 1920;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}

	public struct Touch
	{
		public int tapCount { get; set; }
		public float deltaTime { get; set; }
	}

	public static class Input
	{
		public static Touch[] touches => Array.Empty<Touch>();
		public static Vector3 mousePosition => Vector3.zero;
		public static bool multiTouchEnabled { get; set; } = true;

		public static bool GetMouseButtonDown(int button) => false;
	}

	public enum SystemLanguage
	{
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Japanese = 22,
		Spanish = 34
	}
}
