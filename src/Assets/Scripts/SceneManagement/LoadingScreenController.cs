/*
 * Drives a Spine spinner animation by hand while loading. HandleLoadingStarted starts a coroutine
 * that advances track 0's time each frame, and Reset stops it and rewinds the clock.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using System.Collections;
using DG.Tweening;

public class LoadingScreenController : MonoBehaviour
{
    #region inspector
    [Header("Basic")]
    [SerializeField]
    private SkeletonGraphic _FidgetSpinner;
    #endregion

    private float _Time;

    public void Reset()
    {
        _Time = 0.0f;
        StopAllCoroutines();
    }

    public void HandleLoadingStarted()
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(FidgetSpin());
        }
    }

    private IEnumerator FidgetSpin()
    {
        while (true)
        {
            _Time += Time.deltaTime;
            // Writing TrackTime directly and then calling Update(0f) applies that pose without
            // advancing time a second time.
            _FidgetSpinner.AnimationState.GetCurrent(0).TrackTime = _Time;
            _FidgetSpinner.Update(0f);
            yield return null;
        }
    }
}
