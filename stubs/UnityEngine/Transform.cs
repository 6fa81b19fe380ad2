// Stand-in for Unity (UnityEngine): headless Transform hierarchy for PrideRix (translate, rotate, scale; a RectTransform on every object). Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _Parent;
		internal readonly List<Transform> _Children = new List<Transform>();
		private Vector3 _LocalPosition = Vector3.zero;
		private Quaternion _LocalRotation = Quaternion.identity;
		private Vector3 _LocalScale = Vector3.one;

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return _Parent; }
			// Gives no warning in this stub, although every object here has a RectTransform and
			// Unity warns when a RectTransform's parent is set through this property.
			set { SetParent(value, true); }
		}

		public Transform root => _Parent == null ? this : _Parent.root;

		public int childCount => _Children.Count;

		public Transform GetChild(int index) => _Children[index];

		public IEnumerator GetEnumerator() => _Children.ToArray().GetEnumerator();

		/// <summary>
		/// Root objects always report 0 here and SetSiblingIndex leaves them alone, while Unity
		/// keeps an order among a scene's root objects.
		/// </summary>
		public int GetSiblingIndex() => _Parent == null ? 0 : _Parent._Children.IndexOf(this);

		public void SetSiblingIndex(int index)
		{
			if (_Parent != null)
			{
				List<Transform> siblings = _Parent._Children;
				siblings.Remove(this);
				siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
			}
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == null)
			{
				parent = null; // a destroyed parent counts as none
			}
			if (ReferenceEquals(parent, _Parent))
			{
				return;
			}
			for (Transform t = parent; t != null; t = t._Parent)
			{
				if (t == this)
				{
					Debug.LogError("SetParent: a transform cannot become a child of itself or of its children.");
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			SceneData scene = gameObject.SceneData;
			_Parent?._Children.Remove(this);
			_Parent = parent;
			if (parent != null)
			{
				parent._Children.Add(this);
			}
			else
			{
				gameObject._Scene = scene;
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				_LocalScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
			}
			EngineHost.RefreshTree(gameObject);
		}

		public Vector3 localPosition
		{
			get { return _LocalPosition; }
			set { _LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _LocalRotation; }
			set { _LocalRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _LocalScale; }
			set { _LocalScale = value; }
		}

		public Vector3 position
		{
			get { return _Parent == null ? _LocalPosition : _Parent.TransformPoint(_LocalPosition); }
			set { _LocalPosition = _Parent == null ? value : _Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _Parent == null ? _LocalRotation : _Parent.rotation * _LocalRotation; }
			set { _LocalRotation = _Parent == null ? value : Quaternion.Inverse(_Parent.rotation) * value; }
		}

		public Vector3 lossyScale => _Parent == null ? _LocalScale : Multiply(_Parent.lossyScale, _LocalScale);

		public Vector3 up => rotation * Vector3.up;

		public Vector3 right => rotation * Vector3.right;

		public Vector3 TransformPoint(Vector3 point) => position + rotation * Multiply(lossyScale, point);

		public Vector3 InverseTransformPoint(Vector3 point) => Divide(Quaternion.Inverse(rotation) * (point - position), lossyScale);

		internal virtual void CopyFrom(Transform source)
		{
			_LocalPosition = source._LocalPosition;
			_LocalRotation = source._LocalRotation;
			_LocalScale = source._LocalScale;
		}

		private static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

		// A zero scale maps everything to zero instead of infinity.
		private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
	}

	// Anchors are taken as collapsed at the parent's centre: anchoredPosition is localPosition's x and y, the size is sizeDelta.
	public sealed class RectTransform : Transform
	{
		private Vector2 _SizeDelta = new Vector2(100f, 100f);
		private Vector2 _Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector3 anchoredPosition3D
		{
			get { return localPosition; }
			set { localPosition = value; }
		}

		public Vector2 sizeDelta
		{
			get { return _SizeDelta; }
			set { _SizeDelta = value; }
		}

		public Vector2 pivot
		{
			get { return _Pivot; }
			set { _Pivot = value; }
		}

		public Rect rect => new Rect(-_Pivot.x * _SizeDelta.x, -_Pivot.y * _SizeDelta.y, _SizeDelta.x, _SizeDelta.y);

		// Bottom-left, top-left, top-right, bottom-right, in world space.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		internal override void CopyFrom(Transform source)
		{
			base.CopyFrom(source);
			if (source is RectTransform rt)
			{
				_SizeDelta = rt._SizeDelta;
				_Pivot = rt._Pivot;
			}
		}
	}
}
