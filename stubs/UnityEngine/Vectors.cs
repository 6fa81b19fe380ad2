// Stand-in for Unity (UnityEngine): value types. Not the engine.
using System;

namespace UnityEngine
{
	public struct Vector2 { public float x; public float y; }
	public struct Vector3 { public float x; public float y; public float z; }
	public struct Quaternion { public float x; public float y; public float z; public float w; }
	public struct Color { public float r; public float g; public float b; public float a; }
}
