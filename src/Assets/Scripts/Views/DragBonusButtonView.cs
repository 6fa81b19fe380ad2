/*
 * Runs a draggable bonus button as a small state machine (Idle, Dragging, InUse, Cooldown), driven
 * by drag callbacks from the attached DragElement. While a drag is active, the generator and
 * prestige enter/exit calls record the current drop target and toggle hover highlights. On drag
 * end the button either commits to the targeted generator, storing target and expiry in the
 * current scenario's HostDrag record and saving it, or returns to Idle. ChangeState decides
 * whether the drag container may start new drags. A coroutine can also show a rewarded ad, waiting
 * until the close callback clears the showing flag.
 */
using JalraTra.Core.Common;
using JalraTra.Core.UI;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragBonusButtonView : MonoBehaviour, IPointerUpHandler
{
    public delegate void DragElementID(string id);
    public delegate void DragElementIDAndTarget(string id, GeneratorView target);
    public delegate void DragElementData();

    [SerializeField]
    protected string _ID;
    [SerializeField]
    protected DragElement _DragContainer;
    [SerializeField]
    protected GameObject _Icon;
    [SerializeField]
    protected SkeletonGraphic _Puff;

    protected Vector2 _PointerUpPosition;
    protected GeneratorView _TargetGenerator;
    protected bool _TargettedPrestige;
    protected State _State;

    /// <summary>
    /// The current scenario's host drag record; it is null when the scenario has none, and Awake
    /// links it back to this button only when present.
    /// </summary>
    protected ScenarioInstance.DragBonusData Data;
    
    protected bool _AdShowing;

    public bool IsDragging
    {
        get
        {
            return _State == State.Dragging;
        }
    }

    public enum State
    {
        None = 0,
        Idle = 1,
        Dragging = 2,
        InUse = 3,
        Cooldown = 4,
    }

    public event DragElementID OnDragBegin;
    public event DragElementData OnHostDragMove;
    public event DragElementData OnDragEnd;
    public event DragElementData OnPrestige;

    public event DragElementIDAndTarget OnHostDropped;

    /// <summary>
    /// _State starts at its default None, so this first ChangeState always applies and enables
    /// dragging before the handlers are attached.
    /// </summary>
    private void Awake()
    {
        ChangeState(State.Idle);

        _DragContainer.OnDragBegin += HandleDragBegin;
        _DragContainer.OnDragEnd += HandleDragEnd;
        _DragContainer.OnDragMove += HandleDragMove;

        Data = Singleton<PrideRixSave>.Instance.CurrentScenario.HostDrag;
        if (null != Data) 
            Data.Button = this;
    }

    /// <summary>
    /// Removes the same three handlers added in Awake, so the drag container no longer calls into
    /// this destroyed view.
    /// </summary>
    private void OnDestroy()
    {
        _DragContainer.OnDragBegin -= HandleDragBegin;
        _DragContainer.OnDragEnd -= HandleDragEnd;
        _DragContainer.OnDragMove -= HandleDragMove;
    }

    public virtual void Update()
    {

    }

    /// <summary>
    /// Clears the old generator's highlight before switching, and drops any prestige target, so a
    /// drag targets at most a generator or prestige, never both.
    /// </summary>
    public void GeneratorEntered(GeneratorView view)
    {
        if (IsDragging)
        {
            if (null != _TargetGenerator)
                _TargetGenerator.ShowHoverHighlight(false);

            _TargettedPrestige = false;
            _TargetGenerator = view;

            _TargetGenerator.ShowHoverHighlight(true);
        }
    }

    /// <summary>
    /// Exits from generators other than the current target are ignored, so leaving an old generator
    /// after entering a new one keeps the new target.
    /// </summary>
    public void GeneratorExited(GeneratorView view)
    {
        if (IsDragging &&
            _TargetGenerator == view)
        {
            _TargetGenerator.ShowHoverHighlight(false);
            _TargetGenerator = null;
        }
    }

    /// <summary>
    /// Entering prestige forgets the generator, so HandleDragEnd takes its Idle branch and then
    /// raises OnPrestige.
    /// </summary>
    public void PrestigeEntered(PrestigeObjectView view)
    {
        if (IsDragging)
        {
            if (null != _TargetGenerator)
            {
                _TargetGenerator.ShowHoverHighlight(false);
                _TargetGenerator = null;
            }

            _TargettedPrestige = true;
            view.ShowHoverHighlight(true);
        }
    }

    public void PrestigeExited(PrestigeObjectView view)
    {
        if (IsDragging &&
            _TargettedPrestige)
        {
            _TargettedPrestige = false;
            view.ShowHoverHighlight(false);
        }
    }

    /// <summary>
    /// Moving to InUse makes ChangeState turn off dragging until the button returns to Idle.
    /// </summary>
    public virtual void SetActiveGenerator(GeneratorView view)
    {
        _TargetGenerator = view;
        _Icon.SetActive(false);
        ChangeState(State.InUse);
    }

    public void ShowActivated()
    {
        if (null != _TargetGenerator)
            _TargetGenerator.ShowActivated(true);
    }

    /// <summary>
    /// Cooldown also blocks dragging; the generator's activation visual is turned off before the
    /// target is forgotten.
    /// </summary>
    public virtual void SetToCooldown()
    {
        ChangeState(State.Cooldown);
        if (_TargetGenerator)
            _TargetGenerator.ShowActivated(false);

        _TargetGenerator = null;
    }

    /// <summary>
    /// Needs a non-null _TargetGenerator; HandleDragEnd calls it only after checking that.
    /// </summary>
    public virtual void SetToInUse()
    {
        // make sure we are not highlighting anymore
        _TargetGenerator.ShowHoverHighlight(false);

        // activate the generator with the correct type of data
        SetActiveGenerator(_TargetGenerator);

        // store data
        Data.Target = _TargetGenerator.Data.Info.ID;
        // Expiry is now plus the use time, e.g. CurrentTime 1000 with UseTime 60 gives 1060.
        Data.ExpiryTime = Singleton<PrideRixSave>.Instance.CurrentTime + Singleton<PrideRixSave>.Instance.CurrentScenario.HostDrag.UseTime;
        _TargetGenerator.Data.HostEntered();
        Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
    }

    /// <summary>
    /// Resetting the prestige flag keeps a target from an earlier drag from firing OnPrestige on
    /// this one.
    /// </summary>
    public virtual void SetToDragging()
    {
        _Icon.SetActive(false);
        ChangeState(State.Dragging);
        _TargettedPrestige = false;
    }

    public virtual void SetToIdle()
    {
        ChangeState(State.Idle);
        _Icon.SetActive(true);
        _TargetGenerator = null;
    }

    /// <summary>
    /// Keeps the screen position where the pointer was released.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        _PointerUpPosition = eventData.position;
    }

    private void HandleDragMove(DragElement.Metadata metaData, PointerEventData eventData)
    {
        if (State.Dragging != _State)
            return;

        if (null != OnHostDragMove)
            OnHostDragMove();
    }

    /// <summary>
    /// OnHostDropped fires before SetToInUse, while the target is still highlighted; OnDragEnd
    /// fires for both outcomes, and OnPrestige last.
    /// </summary>
    private void HandleDragEnd(DragElement.Metadata metaData, PointerEventData eventData)
    {
        if (State.Dragging != _State)
            return;

        // Check to see if the host is on a generator
        if (null != _TargetGenerator)
        {
            if (null != OnHostDropped)
                OnHostDropped(_ID, _TargetGenerator);

            SetToInUse();
        }
        else
        {
            SetToIdle();

            // If the puff is still playing when the drag ends off-target, its completion handler
            // is removed and the effect hidden here instead.
            if (_Puff != null && _Puff.gameObject.activeSelf)
            {
                _Puff.AnimationState.Complete -= PuffAnimationComplete;
                _Puff.gameObject.SetActive(false);
            }
        }

        if (null != OnDragEnd)
            OnDragEnd();

        if (_TargettedPrestige)
        {
            _TargettedPrestige = false;
            if (null != OnPrestige)
                OnPrestige();
        }
    }

    /// <summary>
    /// Drags are accepted only from Idle; a drag that starts in any other state is ignored.
    /// </summary>
    private void HandleDragBegin(DragElement.Metadata metaData, PointerEventData eventData)
    {
        if (_State == State.Idle)
        {
            SetToDragging();

            if (_Puff != null)
            {
                _Puff.gameObject.SetActive(true);
                _Puff.AnimationState.SetAnimation(0, "puff_fx", false);
                // Advancing by zero applies the new animation's pose at once, so the first visible
                // frame is correct.
                _Puff.AnimationState.Update(0);
                // Played once without looping, so Complete fires and PuffAnimationComplete hides
                // the effect.
                _Puff.AnimationState.Complete += PuffAnimationComplete;
                Singleton<SFXController>.Instance.PlaySFX(SFXController.SFXNames.DragPoof);
            }

            if (null != OnDragBegin)
                OnDragBegin(_ID);
        }
    }

    /// <summary>
    /// The handler removes itself, so each drag start adds exactly one subscription and it never
    /// stacks.
    /// </summary>
    private void PuffAnimationComplete(TrackEntry trackEntry)
    {
        _Puff.AnimationState.Complete -= PuffAnimationComplete;
        _Puff.gameObject.SetActive(false);
    }

    /// <summary>
    /// Nothing changes when the state is already the requested one.
    /// </summary>
    protected virtual void ChangeState(State newState)
    {
        if (newState != _State)
        {
            _State = newState;

            switch (newState)
            {
                case State.None:
                case State.Idle:
                case State.Dragging:
                    _DragContainer.CanDrag = true;
                    break;
                case State.InUse:
                case State.Cooldown:
                    _DragContainer.CanDrag = false;
                    break;
            }
        }
    }

    /// <summary>
    /// Must be run as a coroutine; it yields every frame until HandleAdWillClose clears _AdShowing.
    /// </summary>
    protected System.Collections.IEnumerator ShowDragBonusAd(string zone)
    {
        _AdShowing = true;

        Singleton<Spinner>.Instance.SetActive(true);
        Singleton<FuseManager>.Instance.OnRewardedAdCompletedWithObject += HandleRewardedAdComplete;
        Singleton<FuseManager>.Instance.OnAdWillClose += HandleAdWillClose;
        Singleton<FuseManager>.Instance.OnAdFailedToDisplay += HandleAdFailedToDisplay;
        Singleton<FuseManager>.Instance.ShowAdForZoneName(zone);

        while (_AdShowing)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Persists the whole save once the rewarded ad finishes.
    /// </summary>
    private void HandleRewardedAdComplete(FuseMisc.RewardedInfo rewardedInfo)
    {
        Singleton<PrideRixSave>.Instance.SaveData();
    }

    /// <summary>
    /// Unsubscribes all three ad handlers, so a later ad call starts with exactly one subscription
    /// each.
    /// </summary>
    private void HandleAdWillClose()
    {
        _AdShowing = false;
        Singleton<Spinner>.Instance.SetActive(false);

        Singleton<FuseManager>.Instance.OnRewardedAdCompletedWithObject -= HandleRewardedAdComplete;
        Singleton<FuseManager>.Instance.OnAdWillClose -= HandleAdWillClose;
        Singleton<FuseManager>.Instance.OnAdFailedToDisplay -= HandleAdFailedToDisplay;
    }

    /// <summary>
    /// Shows a localized error popup with a single OK button.
    /// </summary>
    private void HandleAdFailedToDisplay()
    {
        Singleton<ErrorAnswerPopup>.Instance.OpenPopup(Singleton<StringLocalization>.Instance.GetString("string_Error_NoAdsAvailableTitle"), Singleton<StringLocalization>.Instance.GetString("string_Error_NoAdsAvailable"), Singleton<StringLocalization>.Instance.GetString("string_Generic_OkButton"), null);
    }
}
