// Stand-in for Unity (UnityEngine): Time (30 fixed frames a second), Application, Debug (standard output), PlayerPrefs (in memory). Not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		internal const int FramesPerSecond = 30;
		internal static double _Time;
		private static int _FrameCount;

		/// <summary>
		/// Always one thirtieth of a second in this stub, whereas Unity reports how long the last
		/// frame actually took.
		/// </summary>
		public static float deltaTime => 1f / FramesPerSecond;

		public static float unscaledDeltaTime => 1f / FramesPerSecond;

		public static float time => (float)_Time;

		public static int frameCount => _FrameCount;

		internal static void Advance()
		{
			_FrameCount++;
			_Time = (double)_FrameCount / FramesPerSecond;
		}

		internal static void Reset()
		{
			_FrameCount = 0;
			_Time = 0;
		}
	}

	public static class Application
	{
		public static string persistentDataPath => EngineHost.PersistentDataPath;

		public static bool isEditor => false;

		public static bool isPlaying => true;

		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url) => Console.WriteLine("[Application] OpenURL " + url);
	}

	public static class Debug
	{
		public static bool isDebugBuild => false;

		public static void Log(object message) => Console.WriteLine(message);

		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

		public static void LogWarning(object message, Object context) => LogWarning(message);

		public static void LogError(object message) => Console.WriteLine("Error: " + message);

		public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
	}

	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, int> _Ints = new Dictionary<string, int>();

		public static int GetInt(string key, int defaultValue = 0) => _Ints.TryGetValue(key, out int value) ? value : defaultValue;

		public static void SetInt(string key, int value) => _Ints[key] = value;

		/// <summary>
		/// Does nothing in this stub, while Unity writes the stored values to disk.
		/// </summary>
		public static void Save()
		{
		}

		internal static void Clear() => _Ints.Clear();
	}
}
