/*
 * Shows or hides two Spine line overlays by setting each skeleton's alpha to 1 or 0 instead of
 * deactivating their objects; Start activates both and zeroes alpha.
 */
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;
using System;
using Spine.Unity;
using Spine;

public class GhostWorldView : MonoBehaviour
{
    [SerializeField]
    private SkeletonAnimation _IntensityLines = null;

    [SerializeField]
    private SkeletonAnimation _ShiverLines = null;

    public bool IntensityLinesDisplayed
    {
        get { return _IntensityLines.Skeleton.A > 0; }
    }

    public bool ShiverLinesDisplayed
    {
        get { return _ShiverLines.Skeleton.A > 0; }
    }

    /// <summary>
    /// Activating the objects here and hiding them by alpha means the Display methods only ever
    /// change alpha.
    /// </summary>
    public void Start()
    {
        if (_IntensityLines != null)
        {
            _IntensityLines.gameObject.SetActive(true);
            _IntensityLines.Skeleton.A = 0;
        }
        if (_ShiverLines != null)
        {
            _ShiverLines.gameObject.SetActive(true);
            _ShiverLines.Skeleton.A = 0;
        }
    }

    public void DisplayShiver(bool b)
    {
        if (_ShiverLines != null)
        {
            _ShiverLines.Skeleton.A = b ? 1 : 0;
        }
    }

    public void DisplayIntensity(bool b)
    {
        if (_IntensityLines != null)
        {
            _IntensityLines.Skeleton.A = b ? 1 : 0;
        }
    }

    /// <summary>
    /// Plays "animation" once on track 0, replacing that track's current animation; alpha is
    /// untouched, so the pulse shows only after DisplayIntensity(true).
    /// </summary>
    public void PulseIntensity()
    {
        if (_IntensityLines != null)
        {
            _IntensityLines.AnimationState.SetAnimation(0, "animation", false);
        }
    }
}
