/*
 * Drives the on-screen view of one generator from its GeneratorInstance. Pointer events on the
 * back skeleton's EventTrigger are turned into C# events that outside code subscribes to. Each
 * frame, Update calls RefreshView, which rebuilds the level/buy widget, the completion bar, the
 * host timer, the colour, the skin and the skeleton animation frame from Data. SetData must run
 * before the first Update, because Update reads Data without a check. The external widgets are
 * attached with SetLevelView, SetCompletionBar and SetHostTimerView, which also hook their click
 * handlers into this view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

using UnityEngine.UI;
using Quadruple;
using JalraTra.Core.Common;
using UnityEngine.EventSystems;

public class GeneratorView : MonoBehaviour
{
    [SerializeField]
    private Transform _BubbleBurstPoint;

    public Vector3 BubbleBurstPoint
    {
        get
        {
            // Falls back to this object's own position when no burst point is assigned in the
            // inspector.
            return _BubbleBurstPoint != null ? _BubbleBurstPoint.position : this.transform.position;
        }
    }

    #region Events
    public delegate void OnInteractDelegate(GeneratorView generator);
    public event OnInteractDelegate OnClicked;
    public event OnInteractDelegate OnCollectClicked;
    public event OnInteractDelegate OnBuyClicked;
    public event OnInteractDelegate OnUpgradeClicked;
    public event OnInteractDelegate OnPointerEnter;
    public event OnInteractDelegate OnPointerExit;
    public delegate void OnDragDelegate(BaseEventData data);
    public event OnDragDelegate OnDrag;
    public delegate void OnHostInteractDelegate(string hostID, GeneratorView generator);
    public event OnHostInteractDelegate OnHostClicked;
    #endregion

    [SerializeField]
    private GameObject HoverHighlight;

    [SerializeField]
    private HostTubView ActivatedHighlightHost;
    [SerializeField]
    private HostTubView ActivatedHighlightGuest;

    [SerializeField]
    private SkeletonAnimation _SkeletonFront;

    [SerializeField]
    private SkeletonAnimation _SkeletonBack;

    [SerializeField]
    private OneHitSpineAnimation _Glitter;

    [SerializeField]
    private OneHitSpineAnimation _BigGlitter;

    [SerializeField]
    private SkeletonAnimation _ImproveEffect;

    /// <summary>
    /// Set by click, ghost and glitter handlers, and consumed and cleared by the next Update.
    /// </summary>
    private bool _ShouldRefreshNumbers = false;

    public GeneratorInstance Data { get; private set; }

    public GeneratorDataObject DataObject;

    [SerializeField]
    protected GameObject _EarnedCurrencyPrefab;

    public LevelView LevelView;
    public CompletionBarView CompletionBar;
    public HostTimerView HostTime;
    public GhostWorldView GhostView;
    public GameObjectFollower GhostWorldScreenArea;
    public bool VisibleInWorldScrollView { get; private set; }

    public GameObject LevelViewTarget;
    public GameObject CompletionBarTarget;
    public Transform EarnedBubblesMoveTarget;

    private ScenarioView _Scenario;

    private GeneratorIcon _SpawnedIcon = null;

    private bool _DetectingDrag = false;

    private bool _Autoing = false;

    private bool _Dragging = false;

    private bool _Empty = false;

    private Spine.Slot _Filling;

    /// <summary>
    /// Scenery objects shown only while the generator is owned; RevealScenery turns them on one by
    /// one, and they are hidden all at once when ownership drops to zero.
    /// </summary>
    public GameObject[] _Scenery;

    private bool _ShowingScenery = false;

    private Quad _CurrencyNeeded = (Quad)0d;

    private bool _ShowingUI = true;

    public SpriteRenderer _GroundSprite;

    private Color _CurrentColor = Color.white;

    /// <summary>
    /// Starts at -1, so the first RefreshView with a SeenShardLevel of 0 or more applies a skin.
    /// </summary>
    private int _CurrentLevel = -1;

    private bool _ImproveEffectPlaying = false;

    public bool ImproveEffectPlaying { get { return _ImproveEffectPlaying; } }

    void Start()
    {
        // Wires only PointerEnter, PointerExit, Drag, PointerClick and EndDrag entries that are
        // already set up on the back skeleton's EventTrigger; any other entry types are left
        // alone.
        EventTrigger trigger = _SkeletonBack.GetComponent<EventTrigger>();
        foreach (EventTrigger.Entry entry in trigger.triggers)
        {
            switch (entry.eventID)
            {
                case EventTriggerType.PointerEnter:
                    entry.callback.AddListener(HandleTouchEnterGenerator);
                    break;
                case EventTriggerType.PointerExit:
                    entry.callback.AddListener(HandleTouchExitGenerator);
                    break;
                case EventTriggerType.Drag:
                    entry.callback.AddListener(HandleDrag);
                    break;
                case EventTriggerType.PointerClick:
                    entry.callback.AddListener(HandleGeneratorClick);
                    break;
                case EventTriggerType.EndDrag:
                    entry.callback.AddListener(HandleDragEnd);
                    break;
            }
        }
        // With the default _Empty of false, this puts both skeletons into a frozen Idle animation
        // that RefreshView then scrubs by hand.
        SetEmpty(_Empty);
        _ShouldRefreshNumbers = true;
    }

    private void Update()
    {
        // Refreshes every frame; the flag is passed in and then cleared, so a handler that sets it
        // affects only the next refresh.
        RefreshView(_ShouldRefreshNumbers);
        _ShouldRefreshNumbers = false;
        Data.ResetCheckingUpgrades();
    }

    public void HandleGhostAppear()
    {
        _ShouldRefreshNumbers = true;
    }

    public void HandleGhostDeath()
    {
        _ShouldRefreshNumbers = true;
    }

    public void HandleUpgradeClick()
    {
        if (OnUpgradeClicked != null)
        {
            OnUpgradeClicked(this);
        }
    }

    public void HandleBuyClick()
    {
        _ShouldRefreshNumbers = true;
        if (OnBuyClicked != null)
        {
            OnBuyClicked(this);
        }
    }

    public void HandleGeneratorClick(BaseEventData data)
    {
        // A click that ends a drag is swallowed, because _Dragging stays true until HandleDragEnd
        // runs.
        if (!_Dragging && OnClicked != null)
        {
            OnClicked(this);
        }
    }

    public void HandleCompletionBarClick()
    {
        _ShouldRefreshNumbers = true;
        if (OnCollectClicked != null)
        {
            OnCollectClicked(this);
        }
    }

    public void HandleHostTimerClick()
    {
    }


    public void SetData(GeneratorInstance instance, ScenarioView scenario)
    {
        Data = instance;
        _Scenario = scenario;

        VisibleInWorldScrollView = false;

        // Scenery is set directly here and not through RevealScenery, and _ShowingScenery is
        // synced, so RefreshView does not replay the staged reveal for a generator that is already
        // owned.
        if (Data.Owned > 0)
        {
            _ShowingScenery = true;
            foreach (GameObject objects in _Scenery)
            {
                if (objects != null)
                {
                    objects.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            _ShowingScenery = false;
            foreach (GameObject objects in _Scenery)
            {
                if (objects != null)
                {
                    objects.gameObject.SetActive(false);
                }
            }
        }

        RefreshView(true);
    }

    /// <summary>
    /// Works in stages: level/buy widget, then completion bar, colour and skin, skeleton and
    /// scenery visibility, and host timer. Then it picks the animation mode and scrubs the idle
    /// frame. fillAmount and isAutomatable are gathered along the way and drive the last two
    /// stages.
    /// </summary>
    public void RefreshView(bool refreshNumbers)
    {
        int owned = Data.Owned;
        string prefix = null;
        string currencyStr = null;

        float fillAmount = 0;

        bool isAutomatable = false;

        if (LevelView != null)
        {
            Quad upgradeCost;
            bool upgradeAvailable = Data.UpgradeAvailable(out upgradeCost);
            LevelView.ShowActionIndicator(upgradeAvailable, upgradeCost);
            // The level widget's fill, price and count are only rewritten when no upgrade is
            // offered; otherwise the action indicator from ShowActionIndicator is all that
            // changes.
            if (!upgradeAvailable)
            {
                float prevLevel;
                float nextLevel;
                Data.GetAvailableUpgradeTargets(out prevLevel, out nextLevel);
                // Units still needed to reach the next upgrade target, e.g. next target 25 with 18
                // owned gives 7.
                int upgradeAmount = (int)nextLevel - owned;

                if (owned > 0)
                {
                    float progress = 0;
                    // Reaching the target, or equal bounds, pins progress at 1; the equal-bounds
                    // check also keeps the division below from dividing by zero.
                    if (owned >= nextLevel || prevLevel == nextLevel)
                    {
                        progress = 1;
                    }
                    else
                    {
                        // Example: prevLevel 10, nextLevel 20, owned 15 gives (15-10)/(20-10) =
                        // 0.5.
                        progress = ((float)owned - prevLevel) / (nextLevel - prevLevel);
                    }
                    LevelView.SetFill(progress);
                }
                else
                {
                    LevelView.SetFill(1);
                }

                if (owned > 0)
                {
                    if (_Scenario.GetCurrentBuyMode() == BuyModeView.GeneratorBuyMode.Max)
                    {
                        // In Max buy mode, the count is what the current currency affords, with
                        // the permanent price multiplier applied.
                        int afforable = Data.Info.GetMaxBuyAmount(owned, _Scenario.CurrentScenario.Currency, PrideRixSave.Instance.CurrentScenario.PermanentTubPriceMultiplier);
                        // Caps the bulk buy at the next upgrade target, e.g. 12 affordable with 7
                        // needed shows x7.
                        if (afforable > upgradeAmount)
                        {
                            afforable = upgradeAmount;
                        }

                        if (afforable > 0)
                        {
                            LevelView.SetInteractable(true);
                            _CurrencyNeeded = Data.Info.GetBulkCost(owned, afforable, PrideRixSave.Instance.CurrentScenario.PermanentTubPriceMultiplier);
                            LevelView.SetBuyPriceText(FormattingHelpers.SudCountToString(_CurrencyNeeded, out currencyStr, out prefix, false) + currencyStr);
                            LevelView.SetBuyCountText("x" + afforable);
                        }
                        else
                        {
                            LevelView.SetInteractable(false);
                            _CurrencyNeeded = Data.Info.GetBulkCost(owned, 1, PrideRixSave.Instance.CurrentScenario.PermanentTubPriceMultiplier);
                            LevelView.SetBuyPriceText(FormattingHelpers.SudCountToString(_CurrencyNeeded, out currencyStr, out prefix, false) + currencyStr);
                            LevelView.SetBuyCountText("x1");
                        }
                    }
                    else
                    {
                        // Any other buy mode always offers exactly one unit at its next cost.
                        _CurrencyNeeded = 0;
                        int buyAmount = 1;
                        _CurrencyNeeded = Data.Info.GetNextCost(owned, Singleton<PrideRixSave>.Instance.CurrentScenario.PermanentTubPriceMultiplier);
                        LevelView.SetBuyPriceText(FormattingHelpers.SudCountToString(_CurrencyNeeded, out currencyStr, out prefix, false) + currencyStr);
                        LevelView.SetBuyCountText("x" + buyAmount);
                        LevelView.SetInteractable(_Scenario.CurrentScenario.Currency >= _CurrencyNeeded);
                    }
                    // Only turns the widget on if it is off, and then only while UI is being
                    // shown, so a widget hidden by ShowUI(false) stays hidden.
                    if (!LevelView.gameObject.activeSelf)
                    {
                        LevelView.gameObject.SetActive(_ShowingUI);
                    }
                    LevelView.SetLevelText(Singleton<StringLocalization>.Instance.GetString("string_Generic_Level") + " " + Data.Owned);
                    LevelView.Target = LevelViewTarget;
                }
                else
                {
                    // Unowned generators show the cost of the first unit as an unlock price.
                    _CurrencyNeeded = Data.Info.GetNextCost(0, PrideRixSave.Instance.CurrentScenario.PermanentTubPriceMultiplier);
                    LevelView.SetBuyPriceText(FormattingHelpers.SudCountToString(_CurrencyNeeded, out currencyStr, out prefix, false) + currencyStr);
                    LevelView.SetBuyCountText("x1");
                    LevelView.SetInteractable(_Scenario.CurrentScenario.Currency >= _CurrencyNeeded);

                    // The unlock widget is shown only for the tub that IsNextUnlockedTub reports
                    // as next, and only while UI is shown.
                    bool show = PrideRixSave.Instance.CurrentScenario.IsNextUnlockedTub(Data.Info.ID);
                    if (LevelView.gameObject.activeSelf != show)
                    {
                        LevelView.gameObject.SetActive(show && _ShowingUI);
                    }
                    LevelView.SetLevelText(Singleton<StringLocalization>.Instance.GetString("string_LevelView_Unlock"));
                    // While locked, the widget follows the generator object itself and not
                    // LevelViewTarget.
                    LevelView.Target = this.gameObject;
                }
            }
        }

        if (CompletionBar != null)
        {
            // Auto-completing cycles shorter than one second are shown as a per-second rate with a
            // "/s" suffix, and they count as automated; other cycles show the amount per
            // completion.
            if (Data.GetCompletionTime() < 1 && Data.AutoCompletes)
            {
                isAutomatable = true;
                string prefixStr;
                string str = FormattingHelpers.SudCountToString(Data.GetProductionPerSecond(), out currencyStr, out prefixStr, true);
                if (!string.IsNullOrEmpty(currencyStr))
                {
                    str += " " + currencyStr;
                }
                str += "/s";
                CompletionBar.SetText(str);
            }
            else
            {
                CompletionBar.SetText(FormattingHelpers.SudCountToString(PrideRixSave.Instance.CurrentScenario.GetProductionAmount(Data), out currencyStr, out prefix, true) + currencyStr);
            }
            if (owned > 0)
            {
                CompletionBar.SetActive(_ShowingUI);
                // Elapsed time since the last completion, used for both the bar and the skeleton
                // fill.
                double diff = PrideRixSave.Instance.CurrentTime - Data.LastCompletionTime;
                double cTime = Data.GetCompletionTime();
                // Example: 3 s elapsed of a 4 s cycle gives 0.75; the value is capped at 1 once
                // the cycle is overdue.
                fillAmount = Mathf.Min((float)(diff / cTime), 1);
                // Cycles under one second are treated as always full.
                if (cTime < 1)
                {
                    fillAmount = 1;
                }
                CompletionBar.SetFill(diff, cTime, Data.AutoCompletes);
            }
            else
            {
                CompletionBar.SetActive(false);
            }
        }

        // Colour and skin are only reapplied when Data has changed, not on every frame.
        if (Data.CurrentColor != _CurrentColor)
        {
            SetColor(Data.CurrentColor);
        }
        if (Data.SeenShardLevel > _CurrentLevel)
        {
            SetSkin(Data.SeenShardLevel);
        }


        if (owned > 0)
        {
            _SkeletonFront.gameObject.SetActive(true);
            _SkeletonBack.gameObject.SetActive(true);

            // Starts the staged scenery reveal only on the change from unowned to owned.
            if (!_ShowingScenery)
            {
                _ShowingScenery = true;
                StartCoroutine(RevealScenery());
            }
        }
        else
        {
            _SkeletonFront.gameObject.SetActive(false);
            _SkeletonBack.gameObject.SetActive(false);

            if (_ShowingScenery)
            {
                _ShowingScenery = false;
                foreach (GameObject objects in _Scenery)
                {
                    if (objects != null)
                    {
                        objects.gameObject.SetActive(false);
                    }
                }
            }
        }

        // Host timer handling is skipped while drop detection is on, so a drag in progress does
        // not change which bar is shown.
        if (!_DetectingDrag)
        {
            // A non-negative HostEnterTime is treated as a host being present, which forces the
            // automated animation and a full fill.
            if (Data.HostEnterTime >= 0)
            {
                isAutomatable = true;
                fillAmount = 1;
                if (HostTime != null)
                {
                    // Without drag-bonus data for this generator the host is treated as gone: Data
                    // is told the host exited and the timer and highlight are hidden.
                    ScenarioInstance.DragBonusData hostData = PrideRixSave.Instance.CurrentScenario.GetDragBonusForTarget(Data.Info.ID);
                    if (hostData != null)
                    {
                        // The host timer takes the completion bar's place while the host is
                        // present.
                        if (CompletionBar != null && CompletionBar.IsActive())
                        {
                            CompletionBar.SetActive(false);
                        }
                        if (!HostTime.gameObject.activeSelf)
                        {
                            HostTime.gameObject.SetActive(_ShowingUI);
                        }

                        if (!_Scenario.IsPlayingTubEntry)
                        {
                            // The start of the host period is found by working back from its
                            // expiry, e.g. expiry 100 and use time 30 give a start of 70, so at
                            // time 85 the timer shows 15 of 30.
                            double timeStart = hostData.ExpiryTime - PrideRixSave.Instance.CurrentScenario.HostDrag.UseTime;
                            HostTime.SetFill(PrideRixSave.Instance.CurrentTime - timeStart, PrideRixSave.Instance.CurrentScenario.HostDrag.UseTime);
                        }

                        ActivatedHighlightHost.SetReady(false);
                    }
                    else
                    {
                        Data.HostExited();
                        if (HostTime.gameObject.activeSelf)
                        {
                            HostTime.gameObject.SetActive(false);
                        }
                        ActivatedHighlightHost.SetActive(false);
                    }
                }
            }
            else
            {
                // With no host present, the completion bar comes back only if UI is shown and the
                // generator is owned.
                if (CompletionBar != null && !CompletionBar.IsActive())
                {
                    CompletionBar.SetActive(_ShowingUI && owned > 0);
                }
                if (HostTime != null && HostTime.gameObject.activeSelf)
                {
                    HostTime.gameObject.SetActive(false);
                }
            }
        }

        // SetAutoing only acts when the state changes, so calling it every frame does not restart
        // the animation.
        SetAutoing(isAutomatable);

        // Idle is frozen at timeScale 0, so the frame is chosen by hand. A fill of 0 shows the
        // animation's end frame, a fill of 1 shows frame 0, and a fill of 0.75 shows the frame at
        // a quarter of AnimationEnd.
        if (!_Empty && !_Autoing)
        {
            float value = (1 - fillAmount);
            _SkeletonFront.state.GetCurrent(0).TrackTime = _SkeletonFront.state.GetCurrent(0).AnimationEnd * value;
            _SkeletonBack.state.GetCurrent(0).TrackTime = _SkeletonBack.state.GetCurrent(0).AnimationEnd * value;

            if (_Filling != null)
            {
                _Filling.R = _CurrentColor.r;
                _Filling.G = _CurrentColor.g;
                _Filling.B = _CurrentColor.b;
                // Alpha falls off below 60% fill, e.g. a fill of 0.3 gives 0.1 + 0.9 × 0.5 = 0.55
                // and a fill of 0 gives 0.1; at 0.6 and above the alpha is unchanged.
                float alphaModifier = 1;
                if (fillAmount < 0.6f)
                {
                    alphaModifier = 0.1f + 0.9f * (fillAmount / 0.6f);
                }
                _Filling.A = _CurrentColor.a * alphaModifier;
            }
        }
        else if (_Filling != null)
        {
            // In the empty or automated state, the filling slot gets the full current colour with
            // no fade.
            _Filling.SetColor(_CurrentColor);
        }

        // True when this generator's position, turned into viewport coordinates, falls inside the
        // main camera's rect.
        VisibleInWorldScrollView = Camera.main.rect.Contains(Camera.main.WorldToViewportPoint(this.transform.position));
    }

    public void ShowSudsEarned(Quad amount, bool manual)
    {
        // Spawned under the level widget's parent and centred at its local origin.
        GameObject obj = Instantiate(_EarnedCurrencyPrefab, Vector3.zero, Quaternion.identity, LevelView.transform.parent);
        obj.transform.localPosition = Vector3.zero;
        if (obj != null)
        {
            EarnedCurrency eCurrency = obj.GetComponent<EarnedCurrency>();
            if (eCurrency != null)
            {
                eCurrency.Offset = (Vector2.up * 100);
                eCurrency.Target = CompletionBarTarget;
                eCurrency.UpMovement = 240f;
                eCurrency.TravelTime = 0.75f;
                // Manual collections pass EarnedBubblesMoveTarget to ShowSudsAndKill; automatic
                // ones pass null.
                if (manual)
                {
                    eCurrency.ShowSudsAndKill(amount, true, EarnedBubblesMoveTarget);
                }
                else
                {
                    eCurrency.ShowSudsAndKill(amount, true, null);
                }
            }
        }
    }

    /// <summary>
    /// Stores the colour so RefreshView can compare it with Data.CurrentColor and reuse it for the
    /// fill alpha. It tints the back skeleton's "Filling" slot, every slot on either skeleton whose
    /// name starts with "Bubble", and the ground sprite.
    /// </summary>
    public void SetColor(Color color)
    {
        _CurrentColor = color;
        if (_Filling == null)
        {
            // The Filling slot is looked up once and cached; if the back skeleton has no such
            // slot, it stays null and the tinting of that slot is skipped.
            _Filling = _SkeletonBack.skeleton.slots.Find(x => x.data.name == "Filling");
        }
        if (_Filling != null)
        {
            _Filling.R = color.r;
            _Filling.G = color.g;
            _Filling.B = color.b;
            _Filling.A = color.a;
        }

        _SkeletonFront.skeleton.slots.ForEach(x => {
            if (x.Data.name.StartsWith("Bubble"))
            {
                x.R = color.r;
                x.G = color.g;
                x.B = color.b;
                x.A = color.a;
            }
        });
        _SkeletonBack.skeleton.slots.ForEach(x => {
            if (x.Data.name.StartsWith("Bubble"))
            {
                x.R = color.r;
                x.G = color.g;
                x.B = color.b;
                x.A = color.a;
            }
        });

        if (_GroundSprite != null)
        {
            _GroundSprite.color = color;
        }
    }

    /// <summary>
    /// Walks down from the given level until each skeleton has found a "Level_N" skin, applying
    /// each one as found. Example: at level 3, if the front has Level_3 but the back only has
    /// Level_2, the front gets Level_3, the back gets Level_2, and _CurrentLevel becomes 2. If the
    /// walk reaches level 1 without both skeletons finding one, _CurrentLevel keeps its old value.
    /// The loop body always runs at least once.
    /// </summary>
    public void SetSkin(int level)
    {
        bool setFront = false;
        bool setBack = false;
        do
        {
            string skin = "Level_" + level;

            if (!setFront)
            {
                Spine.Skin front = _SkeletonFront.Skeleton.Data.FindSkin(skin);
                if (front != null)
                {
                    setFront = true;
                    _SkeletonFront.skeleton.SetSkin(front);

                }
            }
            if (!setBack)
            {
                Spine.Skin back = _SkeletonBack.Skeleton.Data.FindSkin(skin);
                if (back != null)
                {
                    setBack = true;
                    _SkeletonBack.skeleton.SetSkin(back);
                }
            }
            if (setFront && setBack)
            {
                _CurrentLevel = level;
                return;
            }
            level--;
        }
        while (level > 0);
        System.GC.Collect();
    }

    public void HandleTouchEnterGenerator(BaseEventData data)
    {
        // Enter and exit are only reported while drop detection is on, so that hovering does
        // nothing outside a drag-and-drop.
        if (_DetectingDrag && OnPointerEnter != null)
        {
            OnPointerEnter(this);
        }
    }

    public void HandleTouchExitGenerator(BaseEventData data)
    {
        if (_DetectingDrag && OnPointerExit != null)
        {
            OnPointerExit(this);
        }
    }

    public void ShowHoverHighlight(bool show)
    {
        HoverHighlight.SetActive(show);
    }

    public void ShowActivated(bool activated)
    {
        ActivatedHighlightHost.SetActive(activated);
    }

    public void EnableDropDetection(bool enable, string draggableID)
    {
        // Only the flag is stored; it gates the pointer enter/exit events and the host timer
        // update in RefreshView.
        _DetectingDrag = enable;
    }

    public void SetWorldScreenArea(GameObjectFollower view)
    {
        GhostWorldScreenArea = view;
        view.Target = this.gameObject;
    }

    public void SetCompletionBar(CompletionBarView view)
    {
        CompletionBar = view;
        // Clicking the completion bar raises OnCollectClicked through HandleCompletionBarClick.
        CompletionBar.OnClicked += HandleCompletionBarClick;
        view.Target = CompletionBarTarget;
    }

    public void SetHostTimerView(HostTimerView view)
    {
        HostTime = view;
        HostTime.OnClicked += HandleHostTimerClick;
        view.Target = CompletionBarTarget;
        // The timer starts hidden; RefreshView shows it once a host is present.
        HostTime.gameObject.SetActive(false);
    }

    public void SetLevelView(LevelView view)
    {
        LevelView = view;
        // Clicking the level widget raises OnBuyClicked through HandleBuyClick.
        LevelView.OnClicked += HandleBuyClick;
        LevelView.Target = LevelViewTarget;
    }

    public void HandleDrag(BaseEventData data)
    {
        _Dragging = true;
        if (OnDrag != null)
        {
            OnDrag(data);
        }
    }

    public void HandleDragEnd(BaseEventData data)
    {
        _Dragging = false;
    }

    /// <summary>
    /// Records the choice in _ShowingUI so that RefreshView's later activations respect it.
    /// </summary>
    public void ShowUI(bool show)
    {
        _ShowingUI = show;
        LevelView.gameObject.SetActive(show);
        if (show)
        {
            // When UI is shown again, the completion bar and host timer are chosen from whether a
            // host is present.
            CompletionBar.SetActive(Data.HostEnterTime < 0);
            HostTime.gameObject.SetActive(Data.HostEnterTime > 0);
        }
        else
        {
            CompletionBar.SetActive(show);
            HostTime.gameObject.SetActive(show);
        }
    }

    public bool ReadyToCollect()
    {
        // Auto-completing, unowned or host-occupied generators are never ready for a manual
        // collection.
        if (Data.AutoCompletes || Data.Owned == 0 || HostTime.gameObject.activeSelf)
        {
            return false;
        }
        else if (PrideRixSave.Instance.CurrentTime >= Data.GetCompletionTime() + Data.LastCompletionTime)
        {
            return true;
        }
        return false;
    }

    public bool HostReadyToCollect()
    {
        // Depends on the host timer being visible and reporting Collectable.
        if (HostTime != null && HostTime.gameObject.activeSelf && HostTime.Collectable)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The Empty animation plays at normal speed, while Idle is frozen at timeScale 0 so
    /// RefreshView can scrub its frame by fill amount. Setting empty also clears the automated
    /// state.
    /// </summary>
    public void SetEmpty(bool empty)
    {
        _Empty = empty;
        if (_Empty)
        {
            _Autoing = false;
            _SkeletonFront.state.SetAnimation(0, "Empty", true);
            _SkeletonBack.state.SetAnimation(0, "Empty", true);

            _SkeletonFront.timeScale = 1;
            _SkeletonBack.timeScale = 1;
        }
        else
        {
            _Empty = false;
            _SkeletonFront.timeScale = 0;
            _SkeletonBack.timeScale = 0;
            _SkeletonFront.state.SetAnimation(0, "Idle", true);
            _SkeletonBack.state.SetAnimation(0, "Idle", true);
        }
    }

    /// <summary>
    /// The automated loop plays at normal speed; going back to Idle freezes it again so RefreshView
    /// can scrub it.
    /// </summary>
    public void SetAutoing(bool autoing)
    {
        if (_Autoing != autoing)
        {
            _Autoing = autoing;
            if (_Autoing)
            {
                _SkeletonFront.state.SetAnimation(0, "autogen_full", true);
                _SkeletonBack.state.SetAnimation(0, "autogen_full", true);

                _SkeletonFront.timeScale = 1;
                _SkeletonBack.timeScale = 1;
            }
            else
            {
                _SkeletonFront.timeScale = 0;
                _SkeletonBack.timeScale = 0;
                _SkeletonFront.state.SetAnimation(0, "Idle", true);
                _SkeletonBack.state.SetAnimation(0, "Idle", true);
            }
        }
    }

    public void ShowGlitter(bool big)
    {
        if (big)
        {
            if (_BigGlitter != null)
            {
                _BigGlitter.ShowAnimation(false);
            }
        }
        else
        {
            if (_Glitter != null)
            {
                _Glitter.ShowAnimation(false);
            }
        }
        // Also asks for a refresh on the next frame.
        _ShouldRefreshNumbers = true;
    }

    private void PlayImproveEffect(string animName)
    {
        _ImproveEffectPlaying = true;
        // The effect object is activated and posed on its first frame at once through Update(0),
        // so it does not show a stale pose for a frame.
        _ImproveEffect.gameObject.SetActive(true);
        _ImproveEffect.AnimationState.SetAnimation(0, animName, false);
        _ImproveEffect.Update(0);
        // Removing before adding keeps exactly one Complete handler attached, even if effects are
        // started back to back.
        _ImproveEffect.AnimationState.Complete -= ImproveEffectComplete;
        _ImproveEffect.AnimationState.Complete += ImproveEffectComplete;
    }

    private void ImproveEffectComplete(Spine.TrackEntry trackEntry)
    {
        // Hides the effect, clears the playing flag and detaches itself, so ImproveEffectPlaying
        // reads false once the animation finishes.
        _ImproveEffect.gameObject.SetActive(false);
        _ImproveEffectPlaying = false;
        _ImproveEffect.AnimationState.Complete -= ImproveEffectComplete;
    }

    public void PlayRankUpEffect()
    {
        PlayImproveEffect("Tub_Rank_Up");
        Singleton<SFXController>.Instance.PlayOneShot("Common", "TubRankUp");
    }

    public void PlayPerkBuyEffect()
    {
        PlayImproveEffect("Tub_Perk_Unlock");
    }

    public void PlayLevelUpEffect(bool big)
    {
        PlayImproveEffect("Tub_Level_Up");
    }

    /// <summary>
    /// Waits 0.15 s before each non-null scenery item, e.g. three items appear at 0.15, 0.30 and
    /// 0.45 s, and each item's Animator, if it has one, gets the "Play" trigger.
    /// </summary>
    private IEnumerator RevealScenery()
    {
        YieldInstruction wait = new WaitForSeconds(0.15f);
        foreach (GameObject item in _Scenery)
        {
            if (item != null)
            {
                yield return wait;
                item.gameObject.SetActive(true);
                var anim = item.GetComponent<Animator>();
                if (anim != null)
                {
                    anim.SetTrigger("Play");
                }
            }
        }
    }
}
