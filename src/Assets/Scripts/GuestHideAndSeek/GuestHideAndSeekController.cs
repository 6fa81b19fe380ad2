/*
 * Runs the hide-and-seek guest as a state machine driven by Update, coroutines and Spine Complete
 * callbacks. The guest's timing lives in the current scenario (cooldown timer and disappear time),
 * so Start resumes from it: a cooldown of -1000 redisplays a waiting guest while its disappear
 * time is still ahead, any other negative value enters at once, and anything else waits out the
 * cooldown. The cycle goes Cooldown, Entering (walk tween), Waiting (idle and bark loop with
 * indicator), Activated on press (camera slide, dig animations, bubble burst), Exiting (puff),
 * then back to Cooldown. Each animation handler clears all guest handlers before subscribing the
 * next, so only one is active.
 */
using UnityEngine;
using System.Collections;
using JalraTra.Core.UI;
using JalraTra.Core.Common;
using Spine.Unity;
using DG.Tweening;
using Spine;

public class GuestHideAndSeekController : MonoBehaviour
{
    /// <summary>
    /// Update acts only in Cooldown and Waiting; Entering, Activated and Exiting move on through
    /// their coroutines.
    /// </summary>
    public enum GuestState
    {
        Cooldown,
        Entering,
        Waiting,
        Activated,
        Exiting
    }

    [SerializeField]
    private ScenarioView _ScenarionView;
    [SerializeField]
    private FlyByView _FlybyView;

    [SerializeField]
    private Transform _GuestTransform;
    [SerializeField]
    private SkeletonAnimation _GuestSkeleton;
    [SerializeField]
    private SkeletonAnimation _GuestLightrays;
    [SerializeField]
    private SkeletonAnimation _PuffAnimation;

    [SerializeField]
    private GuestHideAndSeekPoint[] _Points;

    [SerializeField]
    private FlybyDataList _BurstData;

    [SerializeField]
    private GameObject _UIIndictor;

    private GuestState _State;
    private GuestHideAndSeekPoint _CurrentPoint;

    /// <summary>
    /// Counts idle loops left before the next interrupt animation; it is re-rolled as
    /// Random.Range(3, 8), an integer from 3 to 7.
    /// </summary>
    private int _IdlesUntilInterupt;
    /// <summary>
    /// Both flags are set by Complete callbacks and polled by coroutines that wait for those
    /// animations to end.
    /// </summary>
    private bool _PuffFinished;
    private bool _DigIntroFinished;
    /// <summary>
    /// When false, Update stops advancing the timers and the guest is hidden, though running
    /// coroutines continue.
    /// </summary>
    private bool _Active = true;

    private void Start()
    {
        for (int i = 0; i < _Points.Length; i++)
        {
            // Each point's scroll slide is cached first, because GetNewAppearancePoint compares
            // these values against the view's maximum scroll.
            _Points[i].ScrollPosition = _ScenarionView.GetSlideForPosition(_Points[i].transform.position);
        }

        double coolDown = Singleton<PrideRixSave>.Instance.CurrentScenario.GuestCooldownTimer;
        double stayTime = Singleton<PrideRixSave>.Instance.CurrentScenario.GuestDisappearTime;
        // The -1000 cooldown is a sentinel that skips the walk-in and shows the guest already
        // waiting, but only while its disappear time is in the future.
        if (coolDown == -1000d)
        {
            if (stayTime > Singleton<PrideRixSave>.Instance.CurrentTime)
            {
                GetNewAppearancePoint();
                if (_CurrentPoint != null)
                {
                    _GuestTransform.gameObject.SetActive(true);
                    _UIIndictor.gameObject.SetActive(true);
                    PlayBark();
                    _State = GuestState.Waiting;
                }
                else
                {
                    // With no reachable point, the cooldown restarts and _State stays at its
                    // default, Cooldown, the first enum value.
                    Singleton<PrideRixSave>.Instance.CurrentScenario.ResetGuestCooldownTimer();
                }
            }
            else
            {
                Singleton<PrideRixSave>.Instance.CurrentScenario.ResetGuestCooldownTimer();
                _State = GuestState.Cooldown;
                _GuestTransform.gameObject.SetActive(false);
                _UIIndictor.gameObject.SetActive(false);
            }
        }
        else if (coolDown < 0)
        {
            // Any other negative cooldown means it already ran out, so the guest walks in
            // immediately.
            EnterGuest();
        }
        else
        {
            _State = GuestState.Cooldown;
            _GuestTransform.gameObject.SetActive(false);
            _UIIndictor.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if(_Active)
        {
            switch (_State)
            {
                case GuestState.Cooldown:
                    // The scenario's timer is counted down by frame time; a true result means it
                    // ran out.
                    if (Singleton<PrideRixSave>.Instance.CurrentScenario.DecreaseCooldownTimer(Time.deltaTime))
                    {
                        EnterGuest();
                    }
                    break;
                case GuestState.Entering:
                    break;
                case GuestState.Waiting:
                    if (Singleton<PrideRixSave>.Instance.CurrentScenario.GuestDisappearTime < Singleton<PrideRixSave>.Instance.CurrentTime)
                    {
                        ExitGuest();
                    }
                    break;
                case GuestState.Exiting:
                    break;
            }
        }        
    }

    /// <summary>
    /// Deactivating always hides the guest and indicator. Reactivating shows the guest only in
    /// Entering, Waiting or Activated, and the indicator only in Waiting.
    /// </summary>
    public void SetActive(bool active)
    {
        _Active = active;

        if (!active)
        {
            _GuestTransform.gameObject.SetActive(false);
            _UIIndictor.gameObject.SetActive(false);
        }
        else if(_State != GuestState.Cooldown && _State != GuestState.Exiting)
        {
            _GuestTransform.gameObject.SetActive(true);
            _UIIndictor.gameObject.SetActive(_State == GuestState.Waiting);
        }
    }

    /// <summary>
    /// Only a press during Waiting counts, so taps during entry, activation or exit are ignored.
    /// </summary>
    public void HandleGuestPressed()
    {
        if(_State == GuestState.Waiting)
        {
            ActivateGuest();
        }
    }

    #region Existance

    /// <summary>
    /// The guest starts at the point's AppearOffset and is tweened to the point's origin. If no
    /// point is found, the cooldown restarts while the state stays Cooldown, so Update keeps
    /// counting.
    /// </summary>
    private void EnterGuest()
    {
        GetNewAppearancePoint();
        if (_CurrentPoint != null)
        {
            _State = GuestState.Entering;
            _GuestTransform.gameObject.SetActive(true);
            _GuestTransform.localPosition = _CurrentPoint.AppearOffset;
            StartCoroutine(EnterGuestInternal());
        }
        else
        {
            Singleton<PrideRixSave>.Instance.CurrentScenario.ResetGuestCooldownTimer();
        }
        
    }

    /// <summary>
    /// The disappear time is set only after the walk tween ends, so the waiting period starts on
    /// arrival. Removing WalkAnimationCompleted before adding it keeps a single subscription, and
    /// that handler later shows the indicator and barks.
    /// </summary>
    private IEnumerator EnterGuestInternal()
    {
        ClearGuestCallbacks();
        _GuestSkeleton.AnimationState.SetAnimation(0, "Oogi_walk", true);
        _GuestSkeleton.Update(0);

        Tween tween = _GuestTransform.DOLocalMove(Vector3.zero, 1);
        yield return tween.WaitForCompletion();

        _GuestSkeleton.AnimationState.SetAnimation(0, "Oogi_walk_stop", false);
        _GuestSkeleton.Update(0);

        _GuestSkeleton.AnimationState.Complete -= WalkAnimationCompleted;
        _GuestSkeleton.AnimationState.Complete += WalkAnimationCompleted;

        Singleton<PrideRixSave>.Instance.CurrentScenario.SetGuestDisappearTime();
        _State = GuestState.Waiting;
    }

    /// <summary>
    /// Subscribing IdleAnimationCompleted starts the idle and interrupt loop, which keeps
    /// resubscribing itself until the handlers are cleared.
    /// </summary>
    private void PlayBark()
    {
        _GuestSkeleton.AnimationState.SetAnimation(0, "Oogi_interrupt_4", false);
        _GuestSkeleton.Update(0);

        _GuestSkeleton.AnimationState.Complete += IdleAnimationCompleted;
        Singleton<SFXController>.Instance.PlayOneShot("Oogi", "OogiBark");
        _IdlesUntilInterupt = Random.Range(3, 8);
    }

    /// <summary>
    /// The indicator is hidden at once so the guest cannot be pressed again while it leaves.
    /// </summary>
    private void ExitGuest()
    {
        _State = GuestState.Exiting;
        _UIIndictor.gameObject.SetActive(false);
        StartCoroutine(ExitGuestInternal());
    }

    /// <summary>
    /// A puff plays at the guest's position and the guest is hidden after 0.2 seconds, while the
    /// puff is still playing. The cooldown restarts only after PuffAnimationCompleted sets
    /// _PuffFinished.
    /// </summary>
    private IEnumerator ExitGuestInternal()
    {
        ClearGuestCallbacks();
        _PuffFinished = false;

        _GuestSkeleton.AnimationState.SetAnimation(0, "Oogi_idle", true);

        _PuffAnimation.gameObject.SetActive(true);
        _PuffAnimation.transform.position = _GuestTransform.position;
        _PuffAnimation.AnimationState.SetAnimation(0, "puff_fx", false);
        Singleton<SFXController>.Instance.PlaySFX(SFXController.SFXNames.DragPoof);

        _PuffAnimation.Update(0);

        _PuffAnimation.AnimationState.Complete -= PuffAnimationCompleted;
        _PuffAnimation.AnimationState.Complete += PuffAnimationCompleted;

        yield return new WaitForSeconds(0.2f);

        _GuestTransform.gameObject.SetActive(false);

        while(!_PuffFinished)
        {
            yield return null;
        }

        Singleton<PrideRixSave>.Instance.CurrentScenario.ResetGuestCooldownTimer();
        _State = GuestState.Cooldown;
    }

    #endregion

    #region Activation

    private void ActivateGuest()
    {
        _State = GuestState.Activated;
        _UIIndictor.gameObject.SetActive(false);
        
        // The achievement is reported only for an authenticated social user in the scenario whose
        // ID is "StandardScenario".
        if (UnityEngine.Social.localUser.authenticated && Singleton<PrideRixSave>.Instance.CurrentScenario.Data.ID == "StandardScenario")
        {
            Singleton<AchievementController>.Instance.UpdatedAchievement("Find_Oogi", 100);
        }

        Singleton<SFXController>.Instance.PlayOneShot("Oogi", "OogiStarts");

        StartCoroutine(ActivateGuestInternal());
    }

    /// <summary>
    /// The camera slides to the guest position shifted 15 units along z. The "Oogi_interrupt_1"
    /// animation then chains through EarsAnimationCompleted and DigIntroAnimationCompleted, and
    /// this coroutine waits for _DigIntroFinished.
    /// </summary>
    private IEnumerator ActivateGuestInternal()
    {
        _ScenarionView.HideBottomBar(false);
        ClearGuestCallbacks();
        _DigIntroFinished = false;
        
        Singleton<PrideRixSave>.Instance.CurrentScenario.InMiniGame = true;
        _ScenarionView.ClearFlybys();
        _ScenarionView.SlideCameraToPosition(_GuestTransform.position + Vector3.forward * 15);
        _GuestSkeleton.AnimationState.SetAnimation(0, "Oogi_interrupt_1", false);
        _GuestSkeleton.Update(0);
        _GuestSkeleton.AnimationState.Complete += EarsAnimationCompleted;

        while (!_DigIntroFinished)
        {
            yield return null;
        }

        // On flipped points the burst starts 5 units to the right instead of the left, scaled by
        // the point's x scale, and its angle range moves from 25–90 to 90–155. The guest exits
        // after the burst's total duration.
        float extraAngle = _CurrentPoint.ShouldFlip() ? 65 : 0;
        _FlybyView.HandleBubbleBurst(Camera.main.WorldToScreenPoint(_GuestTransform.position + (_CurrentPoint.ShouldFlip() ? new Vector3(5, 0, 0) : new Vector3(-5, 0, 0)) * _CurrentPoint.transform.localScale.x), _BurstData, 25 + extraAngle, 90 + extraAngle, false, false, Singleton<PrideRixSave>.Instance.CurrentScenario.GuestCurrencyMultiplier);
        yield return new WaitForSeconds(_BurstData.TotalBurstDuration);
        ExitGuest();
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Counts the leading run of points whose cached slide is below the view's maximum scroll and
    /// stops at the first that is not, so only that prefix of _Points is eligible and one is chosen
    /// at random.
    /// </summary>
    private void GetNewAppearancePoint()
    {
        float maxScrollPosition = _ScenarionView.MaxScroll();
        int valuesBelow = 0;
        for (int i = 0; i < _Points.Length; i++)
        {
            if(_Points[i].ScrollPosition < maxScrollPosition)
            {
                valuesBelow++;
            }
            else
            {
                break;
            }
        }

        if(valuesBelow > 0)
        {
            _CurrentPoint = _Points[Random.Range(0, valuesBelow)];
            // The guest is parented to the point and given an identity local transform, so it sits
            // exactly on the point, faces by the point's flip rule and takes its sorting settings.
            _GuestTransform.SetParent(_CurrentPoint.transform);
            _GuestTransform.localPosition = Vector3.zero;
            _GuestTransform.localScale = Vector3.one;
            _GuestTransform.localRotation = Quaternion.identity;
            _GuestSkeleton.Skeleton.FlipX = _CurrentPoint.ShouldFlip();
            SetGuestLayerAndOrder(_CurrentPoint.Layer, _CurrentPoint.Order);
        }
    }

    #endregion

    #region AnimationStateCallbacks

    /// <summary>
    /// The handler unsubscribes itself and hides the puff before flagging completion to
    /// ExitGuestInternal.
    /// </summary>
    private void PuffAnimationCompleted(TrackEntry trackEntry)
    {
        _PuffAnimation.AnimationState.Complete -= PuffAnimationCompleted;
        _PuffAnimation.gameObject.SetActive(false);
        _PuffFinished = true;
    }

    /// <summary>
    /// Each finished idle loop decrements the counter. At zero a random interrupt,
    /// "Oogi_interrupt_" plus 2, 3 or 4, plays and the counter is re-rolled; otherwise plain idle
    /// plays again. Either way the handler resubscribes after ClearGuestCallbacks.
    /// </summary>
    private void IdleAnimationCompleted(TrackEntry trackEntry)
    {
        _IdlesUntilInterupt--;
        ClearGuestCallbacks();

        if (_IdlesUntilInterupt <= 0)
        {
            int interrupt = Random.Range(2, 5);
            _GuestSkeleton.AnimationState.SetAnimation(0, "Oogi_interrupt_" + interrupt, false);
            _GuestSkeleton.Update(0);
            _GuestSkeleton.AnimationState.Complete += IdleAnimationCompleted;
            _IdlesUntilInterupt = Random.Range(3, 8);
        }
        else
        {
            _GuestSkeleton.AnimationState.SetAnimation(0, "Oogi_idle", false);
            _GuestSkeleton.Update(0);
            _GuestSkeleton.AnimationState.Complete += IdleAnimationCompleted;
        }
    }

    private void WalkAnimationCompleted(TrackEntry trackEntry)
    {
        ClearGuestCallbacks();
        _UIIndictor.gameObject.SetActive(true);
        PlayBark();
    }

    /// <summary>
    /// After the ears interrupt, "Oogi_dig_intro" plays, and its completion starts the looping dig
    /// and sets _DigIntroFinished.
    /// </summary>
    private void EarsAnimationCompleted(TrackEntry trackEntry)
    {
        ClearGuestCallbacks();
        _GuestSkeleton.AnimationState.SetAnimation(0, "Oogi_dig_intro", false);
        _GuestSkeleton.Update(0);
        _GuestSkeleton.AnimationState.Complete += DigIntroAnimationCompleted;
    }

    private void DigIntroAnimationCompleted(TrackEntry trackEntry)
    {
        ClearGuestCallbacks();
        _GuestSkeleton.AnimationState.SetAnimation(0, "Oogi_dig_loop", true);
        _GuestSkeleton.Update(0);
        _DigIntroFinished = true;
    }

    /// <summary>
    /// Removing a handler that is not subscribed does nothing on a C# event, so this can be called
    /// from any state.
    /// </summary>
    private void ClearGuestCallbacks()
    {
        _GuestSkeleton.AnimationState.Complete -= WalkAnimationCompleted;
        _GuestSkeleton.AnimationState.Complete -= IdleAnimationCompleted;
        _GuestSkeleton.AnimationState.Complete -= EarsAnimationCompleted;
        _GuestSkeleton.AnimationState.Complete -= DigIntroAnimationCompleted;
    }

    #endregion

    /// <summary>
    /// The same settings go to both the Renderer and the SortingGroup, when present. The light rays
    /// get one order lower so they draw behind the guest, and an empty layer name keeps the current
    /// layer.
    /// </summary>
    private void SetGuestLayerAndOrder(string layer, int order)
    {
        Renderer guestRenderer = _GuestSkeleton.GetComponent<Renderer>();
        Renderer lightraysRenderer = _GuestLightrays.GetComponent<Renderer>();
        if (guestRenderer != null)
        {
            if (!string.IsNullOrEmpty(layer))
            {
                guestRenderer.sortingLayerName = layer;
                lightraysRenderer.sortingLayerName = layer;
            }
            guestRenderer.sortingOrder = order;
            lightraysRenderer.sortingOrder = order - 1;
        }

        UnityEngine.Rendering.SortingGroup guestGroup = _GuestSkeleton.GetComponent<UnityEngine.Rendering.SortingGroup>();
        UnityEngine.Rendering.SortingGroup lightraysGroup = _GuestLightrays.GetComponent<UnityEngine.Rendering.SortingGroup>();
        if (guestGroup != null)
        {
            if (!string.IsNullOrEmpty(layer))
            {
                guestGroup.sortingLayerName = layer;
                lightraysGroup.sortingLayerName = layer;
            }
            guestGroup.sortingOrder = order;
            lightraysGroup.sortingOrder = order - 1;
        }
    }
}
