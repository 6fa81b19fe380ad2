// Stand-in for Unity (UnityEngine): Rect (2D, y up) and Bounds (3D box). Not the engine.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		private float _XMin;
		private float _YMin;
		private float _Width;
		private float _Height;

		public Rect(float x, float y, float width, float height)
		{
			_XMin = x;
			_YMin = y;
			_Width = width;
			_Height = height;
		}

		public float x { get => _XMin; set => _XMin = value; }
		public float y { get => _YMin; set => _YMin = value; }
		public float width { get => _Width; set => _Width = value; }
		public float height { get => _Height; set => _Height = value; }

		public float xMin => _XMin;
		public float yMin => _YMin;
		public float xMax => _XMin + _Width;
		public float yMax => _YMin + _Height;
		public Vector2 min => new Vector2(xMin, yMin);
		public Vector2 max => new Vector2(xMax, yMax);
		public Vector2 center => new Vector2(_XMin + _Width / 2f, _YMin + _Height / 2f);
		public Vector2 size => new Vector2(_Width, _Height);

		public bool Contains(Vector3 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
	}

	[Serializable]
	public struct Bounds
	{
		private Vector3 _Center;
		private Vector3 _Extents;

		public Vector3 min => _Center - _Extents;
		public Vector3 max => _Center + _Extents;

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			_Extents = (max - min) * 0.5f;
			_Center = min + _Extents;
		}

		public bool Intersects(Bounds other)
		{
			Vector3 aMin = min, aMax = max, bMin = other.min, bMax = other.max;
			return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
		}
	}
}
