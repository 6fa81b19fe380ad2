// Working replacement for DOTween's shortcut extensions (DG.Tweening): the DO… methods on transforms and UI graphics that the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	/// <summary>
	/// Each shortcut tweens one property of its target through DOTween.Make with Easing.Lerp, not
	/// with DOTween's default OutQuad ease.
	/// </summary>
	public static class ShortcutExtensions
	{
		/// <summary>
		/// The snapping flag is ignored by every move here, whereas DOTween rounds the values to
		/// whole numbers when it is true.
		/// </summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(() => target.position, v => target.position = v, endValue, duration, Easing.Lerp, target);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(() => target.localPosition, v => target.localPosition = v, endValue, duration, Easing.Lerp, target);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(() => target.localPosition.x, x =>
			{
				Vector3 position = target.localPosition;
				position.x = x;
				target.localPosition = position;
			}, endValue, duration, Easing.Lerp, target);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(() => target.localPosition.y, y =>
			{
				Vector3 position = target.localPosition;
				position.y = y;
				target.localPosition = position;
			}, endValue, duration, Easing.Lerp, target);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Make(() => target.localScale, v => target.localScale = v, endValue, duration, Easing.Lerp, target);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		// Rotations move the Euler angles straight from the current ones to the end ones.
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			// DOTween's default RotateMode.Fast takes the shortest way round; here, 350° to 10°
			// turns back through 180°.
			return DOTween.Make(() => target.rotation.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration, Easing.Lerp, target);
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Make(() => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration, Easing.Lerp, target);
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Easing.Lerp, target);
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return DOTween.Make(() => target.color.a, a =>
			{
				Color color = target.color;
				color.a = a;
				target.color = color;
			}, endValue, duration, Easing.Lerp, target);
		}

		// The path runs from the current local position through the points, by distance; CatmullRom curves through them.
		public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			// pathType, pathMode and resolution are ignored: the points are joined by straight
			// segments, so CatmullRom doesn't curve as it does in DOTween.
			List<Vector3> points = new List<Vector3>();
			float[] lengths = new float[path.Length + 1];
			return DOTween.Make(() =>
			{
				points.Clear();
				points.Add(target.localPosition);
				points.AddRange(path);
				for (int i = 1; i < points.Count; i++)
				{
					float dx = points[i].x - points[i - 1].x, dy = points[i].y - points[i - 1].y, dz = points[i].z - points[i - 1].z;
					lengths[i] = lengths[i - 1] + (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
				}
				return 0f;
			}, t => target.localPosition = PointOnPath(points, lengths, t), 1f, duration, Easing.Lerp, target);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOTogglePause(this Component target)
		{
			return DOTween.TogglePause(target);
		}

		private static Vector3 PointOnPath(List<Vector3> points, float[] lengths, float t)
		{
			int last = points.Count - 1;
			if (t >= 1f || last == 0)
			{
				return points[last];
			}
			float distance = t * lengths[last];
			int segment = 1;
			while (segment < last && lengths[segment] < distance)
			{
				segment++;
			}
			float span = lengths[segment] - lengths[segment - 1];
			float u = span > 0f ? (distance - lengths[segment - 1]) / span : 1f;
			return Easing.Lerp(points[segment - 1], points[segment], u);
		}
	}
}
