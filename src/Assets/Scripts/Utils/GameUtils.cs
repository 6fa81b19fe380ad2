/*
 * Static helpers for Unity UI and Spine objects. Most methods use GetComponentsInChildren to find
 * the matching components under a GameObject; this includes the object itself and skips inactive
 * children. They then either set alpha or color at once or tween it with DOTween. Each tween
 * method first kills any running tween on the same target and applies optional shared TweenParams.
 * It attaches onComplete only to the first tween it creates. The remaining helpers map positions
 * between RectTransforms, shorten large numbers, convert to and from Unix seconds, reset a
 * ScrollRect and start a tutorial script from Resources.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using JalraTra.Core.Common;

/// <summary>
/// Game utilities.
/// </summary>
public class GameUtils
{
    /// <summary>
    /// Sets the alpha.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="value">Value.</param>
    public static void SetSkeletonAlpha(GameObject gameObject, float value)
    {
        // Skeleton.A scales the whole skeleton's alpha. SkeletonAnimation covers world-space
        // skeletons and SkeletonGraphic covers UI ones, so both kinds are set.
        SkeletonAnimation[] skeletons = gameObject.GetComponentsInChildren<SkeletonAnimation>();
        foreach (SkeletonAnimation skeleton in skeletons)
        {
            skeleton.Skeleton.A = value;
        }

        // Also add graphics, since this is the first time finding alphas the graphics need
        SkeletonGraphic[] skeletonGraphics = gameObject.GetComponentsInChildren<SkeletonGraphic>();
        foreach (SkeletonGraphic skeletonGraphic in skeletonGraphics)
        {
            skeletonGraphic.Skeleton.A = value;
        }
    }

    /// <summary>
    /// Sets the graphic alpha.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="value">Value.</param>
    public static void SetGraphicAlpha(GameObject gameObject, float value)
    {
        // TextMeshProUGUI derives from Graphic, so the second loop reaches text meshes again. Both
        // loops write the same alpha and keep each component's RGB.
        TextMeshProUGUI[] textMeshes = gameObject.GetComponentsInChildren<TextMeshProUGUI>();
        foreach (TextMeshProUGUI internalTextMesh in textMeshes)
        {
            internalTextMesh.color = new Color(internalTextMesh.color.r, internalTextMesh.color.g, internalTextMesh.color.b, value);
        }

        // Also add graphics, since this is the first time finding alphas the graphics need
        Graphic[] graphics = gameObject.GetComponentsInChildren<Graphic>();
        foreach (Graphic graphic in graphics)
        {
            graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, value);
        }
    }

    /// <summary>
    /// Sets the graphic color.
    /// </summary>
    public static void SetGraphicColor(GameObject gameObject, Color value)
    {
        // This replaces RGB and alpha together on every text mesh and Graphic, whereas
        // SetGraphicAlpha keeps RGB.
        TextMeshProUGUI[] textMeshes = gameObject.GetComponentsInChildren<TextMeshProUGUI>();
        foreach (TextMeshProUGUI internalTextMesh in textMeshes)
        {
            internalTextMesh.color = value;
        }

        // Also add graphics, since this is the first time finding alphas the graphics need
        Graphic[] graphics = gameObject.GetComponentsInChildren<Graphic>();
        foreach (Graphic graphic in graphics)
        {
            graphic.color = value;
        }
    }

    /// <summary>
    /// Tweens the color of the skeleton.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="endValue">End value.</param>
    /// <param name="time">Time.</param>
    /// <param name="onComplete">On complete.</param>
    public static void TweenSkeletonAlpha(GameObject gameObject, float endValue, float tweenTime, TweenCallback onComplete = null, TweenParams tweenParams = null)
    {
        // This is set after the first tween is made, so only one tween carries onComplete. That is
        // the first SkeletonAnimation's tween, or the first SkeletonGraphic's when there is no
        // SkeletonAnimation. With no matching components no tween is made and onComplete never
        // runs.
        bool firstOnComplete = false;

        // Skeleton animations
        SkeletonAnimation[] skeletons = gameObject.GetComponentsInChildren<SkeletonAnimation>();
        for (int i = 0; i < skeletons.Length; i++)
        {
            var internalAnimation = skeletons[i];
            // Kill with complete=false stops an earlier tween on this skeleton where it stands,
            // without firing its callbacks. The new tween then starts from the current alpha.
            // SetTarget makes the skeleton the id that the next Kill looks up.
            DOTween.Kill(internalAnimation.Skeleton, false);

            Tween currentTween = DOTween.To(() =>
            {
                return internalAnimation.Skeleton.A;
            }, x =>
            {
                internalAnimation.Skeleton.A = x;
            }, endValue, tweenTime).SetTarget(internalAnimation.Skeleton);

            if (tweenParams != null)
            {
                // SetAs copies the shared settings, such as ease or delay, onto this tween.
                currentTween.SetAs(tweenParams);
            }

            if (!firstOnComplete)
            {
                firstOnComplete = true;
                currentTween.OnComplete(onComplete);
            }
        }

        // Skeleton Graphics
        SkeletonGraphic[] skeletonGraphics = gameObject.GetComponentsInChildren<SkeletonGraphic>();
        // UI skeletons are separate components from SkeletonAnimation, so they get the same kill,
        // tween and callback steps here.
        for (int i = 0; i < skeletonGraphics.Length; i++)
        {
            var internalGraphic = skeletonGraphics[i];
            DOTween.Kill(internalGraphic.Skeleton, false);

            Tween currentTween = DOTween.To(() =>
            {
                return internalGraphic.Skeleton.A;
            }, x =>
            {
                internalGraphic.Skeleton.A = x;
            }, endValue, tweenTime).SetTarget(internalGraphic.Skeleton);

            if (tweenParams != null)
            {
                currentTween.SetAs(tweenParams);
            }

            if (!firstOnComplete)
            {
                firstOnComplete = true;
                currentTween.OnComplete(onComplete);
            }
        }
    }

    /// <summary>
    /// Tweens the graphic alpha.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="endValue">End value.</param>
    /// <param name="time">Time.</param>
    /// <param name="onComplete">On complete.</param>
    public static void TweenGraphicAlpha(GameObject gameObject, float endValue, float tweenTime, TweenCallback onComplete = null, TweenParams tweenParams = null)
    {
        bool firstOnComplete = false;

        TextMeshProUGUI[] textMeshes = gameObject.GetComponentsInChildren<TextMeshProUGUI>();
        for (int i = 0; i < textMeshes.Length; i++)
        {
            var internalTextMesh = textMeshes[i];
            DOTween.Kill(internalTextMesh, false);
            // The end color keeps the component's current RGB and changes only alpha. For example,
            // opaque white tweened to endValue 0 ends as transparent white.
            Tween currentTween = DOTween.To(() =>
            {
                return internalTextMesh.color;
            }, x =>
            {
                internalTextMesh.color = x;
            }, new Color(internalTextMesh.color.r, internalTextMesh.color.g, internalTextMesh.color.b, endValue), tweenTime).SetTarget(internalTextMesh);

            if (tweenParams != null)
            {
                currentTween.SetAs(tweenParams);
            }

            if (!firstOnComplete)
            {
                firstOnComplete = true;
                currentTween.OnComplete(onComplete);
            }
        }

        // Also add graphics, since this is the first time finding alphas the graphics need
        Graphic[] graphics = gameObject.GetComponentsInChildren<Graphic>();
        for (int i = 0; i < graphics.Length; i++)
        {
            var internalGraphic = graphics[i];
            // Text meshes are Graphics, so they come up again here. Kill stops the tween the first
            // loop just gave them, and this tween, with the same end color, takes over.
            DOTween.Kill(internalGraphic, false);
            Tween currentTween = DOTween.To(() =>
            {
                return internalGraphic.color;
            }, x =>
            {
                internalGraphic.color = x;
            }, new Color(internalGraphic.color.r, internalGraphic.color.g, internalGraphic.color.b, endValue), tweenTime).SetTarget(internalGraphic);

            if (tweenParams != null)
            {
                currentTween.SetAs(tweenParams);
            }

            if (!firstOnComplete)
            {
                firstOnComplete = true;
                currentTween.OnComplete(onComplete);
            }
        }
    }

    /// <summary>
    /// Tweens the color.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="endValue">End value.</param>
    /// <param name="tweenTime">Tween time.</param>
    /// <param name="onComplete">On complete.</param>
    /// <param name="tweenParams">Tween parameters.</param>
    public static void TweenColor(GameObject gameObject, Color endValue, float tweenTime, TweenCallback onComplete = null, TweenParams tweenParams = null)
    {
        bool firstOnComplete = false;

        // Skeleton animations
        SkeletonRenderer[] skeletons = gameObject.GetComponentsInChildren<SkeletonRenderer>();
        // SkeletonRenderer is the base of SkeletonAnimation, so this loop reaches world-space
        // skeletons. The getter packs the skeleton's four channels into a Color, and SetColor
        // writes all four back.
        for (int i = 0; i < skeletons.Length; i++)
        {
            var internalRenderer = skeletons[i];
            DOTween.Kill(internalRenderer, false);

            Tween currentTween = DOTween.To(() =>
            {
                return new Color(internalRenderer.skeleton.R, internalRenderer.skeleton.G, internalRenderer.skeleton.B, internalRenderer.skeleton.A);
            }, x =>
            {
                internalRenderer.skeleton.SetColor(x);
            }, endValue, tweenTime).SetTarget(internalRenderer);

            if (tweenParams != null)
            {
                currentTween.SetAs(tweenParams);
            }

            if (!firstOnComplete)
            {
                firstOnComplete = true;
                currentTween.OnComplete(onComplete);
            }
        }

        // Plain sprites under the same object tween to the same endValue, including its alpha.
        SpriteRenderer[] altSkeletons = gameObject.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < altSkeletons.Length; i++)
        {
            var internalRenderer = altSkeletons[i];
            DOTween.Kill(internalRenderer, false);

            var currentTween = DOTween.To(() =>
            {
                return internalRenderer.color;
            }, x =>
            {
                internalRenderer.color = x;
            }, endValue, tweenTime).SetTarget(internalRenderer);

            if (tweenParams != null)
            {
                currentTween.SetAs(tweenParams);
            }

            if (!firstOnComplete)
            {
                firstOnComplete = true;
                currentTween.OnComplete(onComplete);
            }
        }
    }

    /// <summary>
    /// Tweens the color of the graphic.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="endValue">End value.</param>
    /// <param name="time">Time.</param>
    /// <param name="onComplete">On complete.</param>
    public static Tweener[] TweenGraphicColor(GameObject gameObject, Color endValue, float tweenTime, TweenCallback onComplete = null, TweenParams tweenParams = null)
    {
        bool firstOnComplete = false;
        // The tweeners are collected so the caller can pause, kill or wait on them. Text-mesh
        // tweens come first in the array, then Graphic tweens.
        List<Tweener> tweeners = new List<Tweener>();

        TextMeshProUGUI[] textMeshes = gameObject.GetComponentsInChildren<TextMeshProUGUI>();
        for (int i = 0; i < textMeshes.Length; i++)
        {
            var internalTextMesh = textMeshes[i];
            DOTween.Kill(internalTextMesh, false);
            Tweener currentTween = DOTween.To(() =>
            {
                return internalTextMesh.color;
            }, x =>
            {
                internalTextMesh.color = x;
            }, endValue, tweenTime).SetTarget(internalTextMesh);

            if (tweenParams != null)
            {
                currentTween.SetAs(tweenParams);
            }

            if (!firstOnComplete)
            {
                firstOnComplete = true;
                currentTween.OnComplete(onComplete);
            }

            tweeners.Add(currentTween);
        }

        // Also add graphics, since this is the first time finding alphas the graphics need
        Graphic[] graphics = gameObject.GetComponentsInChildren<Graphic>();
        for (int i = 0; i < graphics.Length; i++)
        {
            var internalGraphic = graphics[i];
            DOTween.Kill(internalGraphic, false);
            Tweener currentTween = DOTween.To(() =>
            {
                return internalGraphic.color;
            }, x =>
            {
                internalGraphic.color = x;
            }, endValue, tweenTime).SetTarget(internalGraphic);

            if (tweenParams != null)
            {
                currentTween.SetAs(tweenParams);
            }

            if (!firstOnComplete)
            {
                firstOnComplete = true;
                currentTween.OnComplete(onComplete);
            }

            tweeners.Add(currentTween);
        }

        return tweeners.ToArray();
    }

    /// <summary>
    /// Returns where from's position falls in to's local space, minus each rect's offset term. The
    /// null camera matches a Screen Space - Overlay canvas, where world positions are already
    /// screen pixels.
    /// </summary>
    public static Vector2 PositionRelativeToRectTransform(RectTransform from, RectTransform to)
    {
        var localPoint = Vector2.zero;
        // Each axis is size times pivot plus the rect's minimum. For a 200-wide rect with pivot
        // 0.5, xMin is -100, so x is 200 * 0.5 - 100 = 0.
        var offset = new Vector2(from.rect.width * from.pivot.x + from.rect.xMin, from.rect.height * from.pivot.y + from.rect.yMin);
        {
            var screenPoint = RectTransformUtility.WorldToScreenPoint(null, (from.position));
            screenPoint += offset;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenPoint, null, out localPoint);
            var toOffset = new Vector2(to.rect.width * to.pivot.x + to.rect.xMin, to.rect.height * to.pivot.y + to.rect.yMin);
            return localPoint - toOffset;
        }
    }

    /// <summary>
    /// Returns the number from 5201314 to 5.2M
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    public static string NumberToRoundedString(int number)
    {
        // Thresholds are checked from largest down, and the value is divided and shown with one
        // decimal. For example, 5201314 becomes 5.201314, then "5.2M", and 1500 becomes "1.5K".
        // Rounding can reach the next unit: 999950 gives "1000.0K". Numbers below 1000, negatives
        // included, print whole. An int stops near 2.1 billion, so the highest result is "2.1B".
        if (number >= 1000000000)
        {
            float num = (float)number / 1000000000.0f;
            // ToString uses the current culture, so the decimal mark may be a comma.
            return num.ToString("0.0") + "B";
        }
        else if (number >= 1000000)
        {
            float num = (float)number / 1000000.0f;
            return num.ToString("0.0") + "M";
        }
        else if (number >= 1000)
        {
            float num = (float)number / 1000.0f;
            return num.ToString("0.0") + "K";
        }
        else
        {
            return number.ToString();
        }
    }

    public static long DateTimeToUnixTimestamp(DateTime dateTime)
    {
        // Subtract compares raw ticks and ignores DateTimeKind, so dateTime must already be UTC to
        // give true Unix seconds. The long cast truncates fractions; for example, 1.9 s gives 1.
        return (long)dateTime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
    }

    public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        // Unix timestamp is seconds past epoch
        DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        // The result has Kind Utc. AddSeconds throws ArgumentOutOfRangeException if the total
        // falls outside the DateTime range.
        dateTime = dateTime.AddSeconds(unixTimeStamp);
        return dateTime;
    }

    /// <summary>
    /// Only the axes the ScrollRect scrolls on are zeroed, and the other axis keeps its position.
    /// With neither axis enabled, the method only stops the movement.
    /// </summary>
    public static void ResetScrollRect(ScrollRect scrollRect)
    {
        // Stops everything from moving
        scrollRect.StopMovement();

        // (0,0) is the bottom left
        if (scrollRect.horizontal && scrollRect.vertical)
        {
            scrollRect.content.anchoredPosition = new Vector2(0, 0);
        }
        else if (scrollRect.horizontal)
        {
            scrollRect.content.anchoredPosition = new Vector2(0, scrollRect.content.anchoredPosition.y);
        }
        else if (scrollRect.vertical)
        {
            scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, 0);
        }
    }

    /// <summary>
    /// This coroutine runs a tutorial script only while its checkpoint value is exactly 0, and the
    /// caller must start it with StartCoroutine. It ends doing nothing if the checkpoint is set.
    /// </summary>
    public static IEnumerator ExecuteTutorialWithCheckpoint(string checkpointStatisticName, string scriptName)
    {
        float foundStatistic = Singleton<PrideRixSave>.Instance.CurrentScenario.GetTutorialCheckpoint(checkpointStatisticName);
        if (foundStatistic == 0)
        {
            // It loads Resources/TutorialScripts/ followed by scriptName asynchronously, checking
            // once per frame until the load is done.
            ResourceRequest resource = Resources.LoadAsync<TextAsset>("TutorialScripts/" + scriptName);
            while (!resource.isDone) yield return null;

            TextAsset textAsset = resource.asset as TextAsset;

            // If the asset is missing or is not a TextAsset, this is null and the tutorial is
            // skipped without any message.
            if (textAsset)
            {
                Singleton<JalraTra.Core.VisualScripting.VisualScriptingManager>.Instance.ExecuteFromTextAsset(textAsset);
            }
        }
    }
}
