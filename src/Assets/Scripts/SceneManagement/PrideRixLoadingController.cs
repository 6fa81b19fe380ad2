/*
 * Builds its own loading screen from a prefab under this object and forwards start and hide events
 * to its LoadingScreenController. During scene activation, a five-second tween fills the second
 * half of the progress bar, and FinishLoadingScreen cancels it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PrideRixLoadingController : LoadingController
{
    [SerializeField]
    private GameObject _LoadingScreenPrefab;

    private LoadingScreenController _LoadingScreenController;

    public float ActivateProgress { get; set; }

    public override IEnumerator CreateLoadingScreen()
    {
        // Only the first call builds the screen. This must finish before ToggleLoadingScreen or
        // HandleLoadingStarted, which use _LoadingScreenController.
        if (!_LoadingScreen)
        {
            yield return base.CreateLoadingScreen();
            _LoadingScreen = Instantiate(_LoadingScreenPrefab);
            _LoadingScreen.transform.SetParent(transform, false);
            _LoadingScreen.transform.localScale = Vector3.one;

            _LoadingScreenController = _LoadingScreen.GetComponent<LoadingScreenController>();
        }
    }

    public override void ToggleLoadingScreen(bool toggle)
    {
        base.ToggleLoadingScreen(toggle);

        if (!toggle)
        {
            _LoadingScreenController.Reset();
        }
    }

    public override void HandleDownloadStarted(long downloadSize)
    {
        base.HandleDownloadStarted(downloadSize);
    }

    public override void HandleLoadingStarted()
    {
        base.HandleLoadingStarted();

        _LoadingScreenController.HandleLoadingStarted();
    }

    public override void SetDownloadingProgress(long downloadSize)
    {
        base.SetDownloadingProgress(downloadSize);
    }

    public override void SetLoadingProgress(float progress)
    {
        base.SetLoadingProgress(progress);
    }

    public override void HandleSceneActivation()
    {
        base.HandleSceneActivation();

        ActivateProgress = 0.0f;
        DOTween.To(() => ActivateProgress, x => ActivateProgress = x, 1, 5).SetTarget(this).OnUpdate(delegate
        {
            // ActivateProgress runs from 0 to 1, mapping progress onto 0.5 to 1; e.g. at 0.4 the
            // bar shows 0.7.
            SetLoadingProgress(0.5f + (ActivateProgress / 1f) * 0.5f);
        });
    }

    public override IEnumerator FinishLoadingScreen()
    {
        yield return base.FinishLoadingScreen();
        // SetTarget(this) lets this call find the tween. Passing false stops it where it is, so
        // the 1.0 set next is the final value.
        DOTween.Kill(this, false);
        SetLoadingProgress(1.0f);

        yield return null;
    }
}
