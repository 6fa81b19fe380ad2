// Working replacement for DOTween's shortcut extensions (DG.Tweening): the DO… methods on transforms and UI graphics that the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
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
			}, t => target.localPosition = PointOnPath(points, lengths, t, pathType), 1f, duration, Easing.Lerp, target);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOTogglePause(this Component target)
		{
			return DOTween.TogglePause(target);
		}

		private static Vector3 PointOnPath(List<Vector3> points, float[] lengths, float t, PathType pathType)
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
			Vector3 p1 = points[segment - 1], p2 = points[segment];
			if (pathType == PathType.Linear)
			{
				return Easing.Lerp(p1, p2, u);
			}
			Vector3 p0 = points[Math.Max(segment - 2, 0)], p3 = points[Math.Min(segment + 1, last)];
			float u2 = u * u, u3 = u2 * u;
			Func<float, float, float, float, float> curve = (a, b, c, d) => 0.5f * (2f * b + (c - a) * u + (2f * a - 5f * b + 4f * c - d) * u2 + (3f * b - a - 3f * c + d) * u3);
			return new Vector3(curve(p0.x, p1.x, p2.x, p3.x), curve(p0.y, p1.y, p2.y, p3.y), curve(p0.z, p1.z, p2.z, p3.z));
		}
	}
}
