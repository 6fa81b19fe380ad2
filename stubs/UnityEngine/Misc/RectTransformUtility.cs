// Stand-in for Unity (UnityEngine): RectTransformUtility for screen-space UI; cameras map as identity here, so every screen point casts the same ray into the screen. Not the engine.
using System;

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}

		// Where the ray through the screen point meets the rect's plane.
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
			Vector3 normal = rect.rotation * Vector3.back;
			float denom = Vector3.Dot(Vector3.forward, normal);
			if (Math.Abs(denom) < 1e-6f)
			{
				return false;
			}
			float distance = Vector3.Dot(rect.position - origin, normal) / denom;
			if (distance < 0f)
			{
				return false;
			}
			worldPoint = origin + Vector3.forward * distance;
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint))
			{
				return false;
			}
			localPoint = rect.InverseTransformPoint(worldPoint);
			return true;
		}

		/// <summary>
		/// Canvas ignored; Unity snaps the rect to pixels on pixel-perfect canvases.
		/// </summary>
		public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;
	}
}
