// Stand-in for Unity (UnityEngine): Mathf, and Random as a seedable xorshift128 that starts from a fixed seed so runs repeat. Not the engine.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI * 2f / 360f;
		public const float Rad2Deg = 1f / Deg2Rad;

		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Log(float f, float p) => (float)Math.Log(f, p);
		public static float Abs(float f) => Math.Abs(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);

		public static float Min(float a, float b) => a < b ? a : b;

		public static float Min(params float[] values)
		{
			if (values.Length == 0)
			{
				return 0f;
			}
			float m = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (values[i] < m)
				{
					m = values[i];
				}
			}
			return m;
		}

		public static float Max(params float[] values)
		{
			if (values.Length == 0)
			{
				return 0f;
			}
			float m = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (values[i] > m)
				{
					m = values[i];
				}
			}
			return m;
		}

		public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);
		public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
		public static float Clamp01(float value) => value < 0f ? 0f : (value > 1f ? 1f : value);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
	}

	public static class Random
	{
		public const int DefaultSeed = 1;

		private static uint _X, _Y, _Z, _W;

		static Random()
		{
			// Unity seeds its generator from a varying value at startup, so its sequence differs
			// between launches; this stub starts from DefaultSeed on every run.
			InitState(DefaultSeed);
		}

		public static void InitState(int seed)
		{
			_X = (uint)seed;
			_Y = _X * 1812433253u + 1u;
			_Z = _Y * 1812433253u + 1u;
			_W = _Z * 1812433253u + 1u;
		}

		private static uint Next()
		{
			uint t = _X ^ (_X << 11);
			_X = _Y;
			_Y = _Z;
			_Z = _W;
			_W = _W ^ (_W >> 19) ^ t ^ (t >> 8);
			return _W;
		}

		// In [0, 1], both ends included.
		public static float value => (Next() & 0x007FFFFFu) * (1f / 8388607f);

		// Both ends included.
		public static float Range(float min, float max) => min + (max - min) * value;

		// max excluded; with max < min the result lies in (max, min].
		public static int Range(int min, int max)
		{
			if (min < max)
			{
				return (int)(min + Next() % (uint)((long)max - min));
			}
			if (min > max)
			{
				return (int)(min - Next() % (uint)((long)min - max));
			}
			return min;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = value * 2f * Mathf.PI;
				float radius = (float)Math.Sqrt(value);
				return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
			}
		}
	}
}
