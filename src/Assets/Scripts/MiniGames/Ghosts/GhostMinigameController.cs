/*
 * Runs a tap-to-split ghost mini game. ShowMinigame(true) turns the view on and spawns one ghost
 * of size 2. The PlayMinigame coroutine then waits for the start button and waits again until no
 * ghost is left. After that it plays a full-screen transition, may repeat a double-earnings prompt
 * backed by a rewarded video, grants the reward and hides the mini game. Each destroyed ghost
 * either splits into weaker children or, at strength 0, sends currency to the counter. The
 * handlers that Init wires up only set flags, and the coroutine polls those flags every frame.
 */
using DG.Tweening;
using JalraTra.Core.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ghost mini game controller.
/// </summary>
public class GhostMinigameController : MonoBehaviour
{
    [SerializeField] GhostMinigameAboveView _AboveView = null;                      // GhostMinigameAboveView
    [SerializeField] Spine.Unity.SkeletonGraphic _FullScreenEffect = null;          // Spine graphic (full screen effect)
    [SerializeField] MiniGameCurrencyCounter _MinigameCounter = null;               // Mini game currency counter
    [SerializeField] AdDisplayer _AdDisplayer = null;                               // AdDisplayer
    [SerializeField] Transform _GhostsContainer = null;                             // Ghost container
    [SerializeField] GameObject _GhostPrefab = null;                                // Ghost prefab
    [SerializeField] GameObject _Background = null;                                // Background
    [SerializeField] GameObject _EarnedCurrencyPrefab = null;                       // Earned currency prefab

    AudioSource _GhostsAudioSource = null;                                      // AudioSource

    /// <summary>
    /// Holds the ghosts still alive. GhostDefeated adds a ghost's children before it removes that
    /// ghost, and PlayMinigame only moves past its second wait once this list is empty.
    /// </summary>
    List<GhostInstance> _Ghosts = new List<GhostInstance>();    // Ghosts

    /// <summary>
    /// The event handlers write these flags and PlayMinigame reads them. _Inited is never cleared,
    /// so the subscriptions in Init are made only once.
    /// </summary>
    bool _StartPressed = false;     // Start pressed
    bool _DialogueReplied = false;  // Dialogue replied
    bool _Inited = false;           // Inited
    bool _GiveDouble = false;       // Give double

    /// <summary>
    /// Mono method. Start.
    /// </summary>
    private void Start()
    {
        Init();

        // Init must run first because it fetches the AudioSource used here. The volume is either 1
        // or 0, taken from the saved sound setting.
        _GhostsAudioSource.volume = Singleton<PrideRixSave>.Instance.SoundEnabled ? 1 : 0;
    }

    /// <summary>
    /// Mono method. Update.
    /// </summary>
    private void Update()
    {
    }

    /// <summary>
    /// Enable / disable mini game.
    /// </summary>
    /// <param name="show">show Show (flag).</param>
    public void ShowMinigame(bool show)
    {
        gameObject.SetActive(show);

        // The first ghost starts at the container's local origin with size 2.
        if (show) SpawnGhost(Vector3.zero, 2);

        if (show)
        {
            _Background.SetActive(true);
            _AboveView.gameObject.SetActive(true);
            _AboveView.ShowSmoke();

            // These are cleared on every show so that a reply, start press or reward from the last
            // round doesn't carry into the new one.
            _StartPressed = false;
            _DialogueReplied = false;

            _GiveDouble = false;

            // After its first run Init returns without doing anything, so a repeated show adds no
            // duplicate subscriptions.
            Init();
        }
    }

    /// <summary>
    /// Play mini game.
    /// </summary>
    public IEnumerator PlayMinigame()
    {
        while (!_StartPressed) yield return null;

        _MinigameCounter.ShowCounter();

        while (_Ghosts.Count > 0) yield return null;

        // There is a one-second pause after the last ghost goes. The wipe animation then starts on
        // track 0 without looping.
        yield return new WaitForSeconds(1);

        _FullScreenEffect.gameObject.SetActive(true);
        Spine.TrackEntry trackEntry = _FullScreenEffect.AnimationState.SetAnimation(0, "Boo_Yah_Transition_Wipe", false);
        // Update(0) applies the new animation's first frame at once instead of waiting for the
        // next frame's update.
        _FullScreenEffect.Update(0);

        yield return new WaitForSeconds(1);

        Singleton<SFXController>.Instance.PlayOneShot("TapTime", "Encouragement2");

        // The background is hidden one second into the wipe, while the animation still covers the
        // screen. The coroutine then waits for the track to finish.
        _Background.SetActive(false);

        while (!trackEntry.IsComplete) yield return null;

        while (Singleton<PrideRixSave>.Instance.CurrentScenario.ShouldPromptForDoubleEarnings)
        {
            // Each pass clears the save flag before it shows the popup, so one reply ends the
            // loop. The loop repeats only if HandleAdFailedToDisplay sets the flag back to true.
            _DialogueReplied = false;

            Singleton<PrideRixSave>.Instance.CurrentScenario.ShouldPromptForDoubleEarnings = false;

            _AboveView.ShowPopup();

            while (!_DialogueReplied) yield return null;
        }

        yield return new WaitForSeconds(0.3f);

        // Only HandleRewardedAdComplete sets _GiveDouble. Adding TotalAmount doubles the counter,
        // and the wait lets the count-up finish, plus 0.3 s, before the counter closes and pays
        // out.
        if (_GiveDouble)
        {
            _MinigameCounter.AddCurrency(_MinigameCounter.TotalAmount);
            yield return new WaitForSeconds(_MinigameCounter.MaxTimeToCountUp + 0.3f);
        }

        _MinigameCounter.CloseCounterAndGrantReward();
        ShowMinigame(false);

        // The notification popup is offered once. The checked flag is saved only if TryToShowPopup
        // returns true, so a popup that was refused is tried again after a later round.
        if (!Singleton<PrideRixSave>.Instance.CheckedNotificationsForGhostsMinigame)
        {
            if (Singleton<NotificationsController>.Instance.TryToShowPopup(Singleton<StringLocalization>.Instance.GetString("string_Notification_GhostTest")))
            {
                while (Singleton<NotificationsController>.Instance.IsPopupOpen())
                {
                    yield return null;
                }

                Singleton<PrideRixSave>.Instance.CheckedNotificationsForGhostsMinigame = true;
                Singleton<PrideRixSave>.Instance.SaveData();

                Singleton<PrideRixSave>.Instance.SetNotificationForGhostsAppear();
            }
        }
    }

    /// <summary>
    /// Init this instance.
    /// </summary>
    private void Init()
    {
        if (!_Inited)
        {
            _GhostsAudioSource = GetComponent<AudioSource>();

            _Inited = true;

            // Yes starts a video, No ends the prompt, and Start releases PlayMinigame from its
            // first wait.
            _AboveView.OnNoPressed += HandleNoPressed;
            _AboveView.OnYesPressed += HandleYesPressed;
            _AboveView.OnStartPressed += HandleStartPressed;

            _AdDisplayer.OnAdFailedToDisplay += HandleAdFailedToDisplay;
            _AdDisplayer.OnAdWillClose += HandleAdWillClose;
            _AdDisplayer.OnRewardedAdComplete += HandleRewardedAdComplete;
        }
    }

    /// <summary>
    /// Handles when user hit yes on double earning pop up to show video.
    /// </summary>
    private void HandleYesPressed()
    {
        // Ghost audio is muted while the video plays. The ad-close handler and the ad-failure
        // handler each restore it from the sound setting.
        _GhostsAudioSource.volume = 0;

        _AdDisplayer.ShowVideo();
    }

    /// <summary>
    /// Handles the no pressed.
    /// </summary>
    private void HandleNoPressed()
    {
        _DialogueReplied = true;
    }

    /// <summary>
    /// Handle the start pressed.
    /// </summary>
    private void HandleStartPressed()
    {
        _StartPressed = true;
    }

    /// <summary>
    /// Rewarded ad complete.
    /// </summary>
    /// <param name="displayer">Displayer.</param>
    /// <param name="rewardedInfo">Rewarded info.</param>
    private void HandleRewardedAdComplete(AdDisplayer displayer, Dictionary<string, float> rewardedInfo)
    {
        _GiveDouble = true;
    }

    /// <summary>
    /// Raises the ad will close event.
    /// </summary>
    /// <param name="displayer">Displayer.</param>
    private void HandleAdWillClose(AdDisplayer displayer)
    {
        _GhostsAudioSource.volume = Singleton<PrideRixSave>.Instance.SoundEnabled ? 1 : 0;

        // Closing the ad ends the prompt whether or not a reward was given.
        _DialogueReplied = true;
    }

    /// <summary>
    /// Ads the failed to display.
    /// </summary>
    /// <param name="displayer">Displayer.</param>
    private void HandleAdFailedToDisplay(AdDisplayer displayer)
    {
        _GhostsAudioSource.volume = Singleton<PrideRixSave>.Instance.SoundEnabled ? 1 : 0;

        // Setting the save flag back to true makes PlayMinigame's while loop show the popup once
        // more.
        Singleton<PrideRixSave>.Instance.CurrentScenario.ShouldPromptForDoubleEarnings = true;
        _DialogueReplied = true;
    }

    /// <summary>
    /// Spawns the ghost.
    /// </summary>
    /// <param name="initialPosition">Initial position.</param>
    /// <param name="size">Size.</param>
    private void SpawnGhost(Vector3 initialPosition, int size)
    {
        GameObject ghost = Instantiate(_GhostPrefab, _GhostsContainer);
        ghost.transform.localPosition = initialPosition;
        GhostInstance instance = ghost.GetComponent<GhostInstance>();
        // If the prefab has no GhostInstance, the object is still created but is never tracked, so
        // it doesn't hold up PlayMinigame.
        if (instance)
        {
            instance.SetData(initialPosition, size);
            instance.OnDestroyed += GhostDefeated;
            _Ghosts.Add(instance);
        }
    }

    /// <summary>
    /// Handles the ghost deafeated.
    /// </summary>
    /// <param name="ghost">Ghost.</param>
    private void GhostDefeated(GhostInstance ghost)
    {
        // A strength-0 ghost pays out one sixth of the scenario's startup earnings. The currency
        // object starts at the container's origin and is sent toward the counter's transform.
        if (ghost.Strength == 0)
        {
           GameObject currencyToShow = Instantiate(_EarnedCurrencyPrefab, Vector3.zero, Quaternion.identity, _GhostsContainer);
            currencyToShow.transform.localPosition = Vector3.zero;

            if (currencyToShow != null)
            {
                EarnedCurrency currency = currencyToShow.GetComponent<EarnedCurrency>();

                if (currency != null)
                {
                    currency.MingameCounter = _MinigameCounter;
                    currency.ShowSudsAndKill(Singleton<PrideRixSave>.Instance.CurrentScenario.StartupEarnings / 6, true, _MinigameCounter.transform);
                }
            }
        }
        else
        {
            // Children are spread around the parent's anchor. Each one gets an equal slice of 360
            // degrees, plus jitter of up to half a slice either way. With ChildSpawns 3 a slice is
            // 120 degrees, so child 1 lands between 60 and 180 degrees. With 0 the loop never runs
            // and no child spawns.
            float internalAngle = 360f / ghost.ChildSpawns;
            for (int i = 0; i < ghost.ChildSpawns; i++)
            {
                float angle = internalAngle * i + Random.Range(-internalAngle / 2, internalAngle / 2);
                // The integer Random.Range excludes its maximum, so the distance is 250 to 499
                // units.
                Vector3 distanceToBorn = new Vector3(0, 1, 0) * (float)Random.Range(250, 500);
                // Rotating the up vector about Z turns the distance into a direction in the
                // container's plane.
                distanceToBorn = (Quaternion.Euler(0, 0, angle) * distanceToBorn);
                // Each child gets the parent's Strength minus one, so every split moves one step
                // toward the strength-0 payout.
                SpawnGhost(ghost.AnchorPosition + distanceToBorn, ghost.Strength - 1);
            }
        }

        _Ghosts.Remove(ghost);
    }
}
