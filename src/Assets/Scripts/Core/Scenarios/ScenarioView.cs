/*
 * Runs the main idle-game screen for the current scenario. Start binds save data to the pre-placed
 * generator views, subscribes to the buy-mode toggles, the host drag button, the focus panel, the
 * prestige object and the ad displayer, restores the saved host-drag state and places the camera.
 * Each Update pays out auto-completed production, shows arrows toward generators that meet
 * ShouldArrowPointTo, moves the camera by hover auto-scroll or decaying drag velocity within
 * MaxScroll, and refreshes the smoothed per-second readout and prestige meter. The camera is
 * driven by one slide value turned into a position by GetScrollCameraPos, so every mover writes
 * _CurrentCameraSlide and then recomputes the position. CheckEvents is a coroutine queue, guarded
 * by _CheckingEvents, that runs in order the ghost minigame or return-bonus prompt, tub upgrade
 * reveals, the prestige reveal and a sale popup.
 */
using DG.Tweening;
using JalraTra.Core.Common;
using JalraTra.Core.SceneManagement;
using JalraTra.Core.VisualScripting;
using Quadruple;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ScenarioView : MonoBehaviour
{
    public delegate void BasicDelegate();
    /// <summary>
    /// Carries the host id and the generator view, and is used by the OnHostDropped and
    /// OnHostCollected events.
    /// </summary>
    public delegate void GeneratorViewDelegate(string id, GeneratorView view);

    /// <summary>
    /// Update passes the inverse of this flag as the first argument to GetGeneratorsPPS for the
    /// on-screen rate, so toggling it changes which rate the readout shows. The prestige checks
    /// always pass true.
    /// </summary>
    public bool ShowAllPPS = false;

	/// <summary>
	/// List order matters: MaxScroll uses the first unowned entry as the scroll limit, and
	/// HandleArrowPressed scans forward for the up arrow and backward for the down arrow.
	/// </summary>
	[SerializeField]
	private List<GeneratorView> _SpawnedGenerators = new List<GeneratorView>();
	[SerializeField]
	private BuyModeView[] _BuyModeViews;
	[SerializeField]
	private MoneyView _SudsView;
    [SerializeField]
    private MoneyView _DucksView;
	[SerializeField]
	private DuckyBankNotification _DuckyBankNotifications;
	[SerializeField]
	private CostumeBankNotification _CostumeBankNotifications;
	[SerializeField]
	private RectTransform _GeneratorContainer;
	[SerializeField]
	private GameObject _GeneratorPrefab;
	[SerializeField]
	private StoreScreenPopup _StorePopup;
	[SerializeField]
	private CosmicStorePopup _CosmicStorePopup;
	[SerializeField]
	private CosmicStorePopup _CosmicStorePreviewPopup;
	[SerializeField]
	private GameObject _ButtonsToHide;
	[SerializeField]
	private RectTransform _MainContainer;

	[SerializeField]
	private HostBonusButtonView _HostButton;
	[SerializeField]
	private GameObject[] _ScrollBuffers;
	[SerializeField]
    private GameObject _CurrencyEarnedPrefab;
    [SerializeField]
    private GameObject _LevelViewPrefab;
    [SerializeField]
    private GameObject _CompletionBarPrefab;
    [SerializeField]
    private GameObject _HostTimePrefab;
    [SerializeField]
    private GameObject _GhostWorldScreenAreaPrefab;
    [SerializeField]
	private Transform _BubblesMoveTarget;

	[SerializeField]
	private Transform _MainCameraTransform;
	/// <summary>
	/// Camera position at slide 0. GetScrollCameraPos adds _CameraMoveVector scaled by
	/// _CameraMaxDistance times the slide.
	/// </summary>
	[SerializeField]
	private Vector3 _CameraStartPos;
	[SerializeField]
	private Vector3 _CameraMoveVector;
	/// <summary>
	/// Added to the focused generator's position to get the zoom-in camera target in ZoomToFocused.
	/// </summary>
	[SerializeField]
	private Vector3 _ZoomViewCameraOffset;
	/// <summary>
	/// Distance covered at slide 1. GetSlideForPosition and HandleArrowPressed divide by it, so it
	/// must not be zero.
	/// </summary>
	[SerializeField]
	private float _CameraMaxDistance;

	[SerializeField]
	private FocusedGeneratorView _FocusedGeneratorView;

	/// <summary>
	/// Scroll position along _CameraMoveVector: 0 at _CameraStartPos, 1 at _CameraMaxDistance. The
	/// scrolling paths clamp it to 0..MaxScroll(), and MaxScroll can exceed 1.
	/// </summary>
	private float _CurrentCameraSlide;

	/// <summary>
	/// Set to -1, 0 or 1 by the hover handlers. While it is nonzero, Update ignores drag velocity
	/// and scrolls at a fixed rate.
	/// </summary>
	private int _AutoScrollDirection;
	/// <summary>
	/// Non-null while zoomed in on a generator. This blocks further clicks, ground drags, the
	/// prestige check in Update and the body of CheckEvents.
	/// </summary>
	private GeneratorView _FocusedGenerator;

	/// <summary>
	/// Recomputed from the scenario on every read with (true, true), unlike the smoothed _PPSAmount
	/// field shown in the readout.
	/// </summary>
	public Quad PPSAmount {
		get {
			return CurrentScenario.GetGeneratorsPPS (true, true);
		}
	}

    private Color _NormalPPSColor;
    [SerializeField]
	private Color _GhostPPSColor = Color.red;
    [SerializeField]
	private TextMeshProUGUI _PPSText;
	[SerializeField]
	private Image _PPSFill;
	[SerializeField]
	private PrestigeObjectView _PrestigeObject;
    /// <summary>
    /// Smoothed rate shown in the readout. It is seeded in Start so the display does not ramp up
    /// from zero.
    /// </summary>
    private Quad _PPSAmount = 0;
    /// <summary>
    /// Host-button earnings collected since the last readout refresh; Update converts them to a
    /// per-second rate and then clears them.
    /// </summary>
    private Quad _ClickPPSForFrame = 0;
    /// <summary>
    /// Countdown to the next readout refresh, topped up by Constants.PPSUpdateTime each time it
    /// drops below zero.
    /// </summary>
    private float _PPSUpdateTime;
    /// <summary>
    /// True once the scenario's last generator is owned; until then the prestige meter stays empty.
    /// </summary>
    private bool _AllUnlocked;
    /// <summary>
    /// Rebuilt each Update: true only if every spawned generator has at least one owned.
    /// </summary>
    private bool _HaveAllGenerators;

	[SerializeField]
	private GameObject _Arrows;
    [SerializeField]
    private GameObject _UpArrow;
    [SerializeField]
    private GameObject _DownArrow;

	[SerializeField]
	private SkeletonGraphic _EntryGraphic;
    [SerializeField]
    private SkeletonGraphic _Tubduction;
    [SerializeField]
	private RectTransform _BottomBar;
	[SerializeField]
	private GameObject _ExtraButtons;

	[SerializeField]
	private MusicPlayer _MusicPlayer;

	[SerializeField]
	private AdDisplayer _AdDisplayer;

	[SerializeField]
	private FlyByView _FlybyView;

	[SerializeField]
	private GhostMinigameController _GhostMinigame;

	/// <summary>
	/// Example: start (0,10,0), move vector (0,0,1), max distance 100 and slide 0.5 give (0,10,50).
	/// </summary>
	public Vector3 GetScrollCameraPos()
	{
		return _CameraStartPos + _CameraMoveVector * _CameraMaxDistance * _CurrentCameraSlide;
	}

	/// <summary>
	/// Projects the offset from the start position onto the move vector and divides by the max
	/// distance. With a unit move vector and max 100, a point 50 units along it gives 0.5; offsets
	/// across the vector are ignored.
	/// </summary>
	public float GetSlideForPosition(Vector3 pos)
	{
		var dist = pos - _CameraStartPos;
		var amnt = Vector3.Dot(dist, _CameraMoveVector);
		return amnt / _CameraMaxDistance;
	}

	/// <summary>
	/// While true, MoveToNotification returns at once. RevealPrestige also sets it, so notification
	/// moves requested during the reveal are dropped.
	/// </summary>
	private bool _MovingCamera;

    public ScenarioInstance CurrentScenario { get; private set; }

	public event BasicDelegate OnGhostAppear;
	public event BasicDelegate OnFocusGenerator;
	public event BasicDelegate OnUFOAppeared;
	public event BasicDelegate OnEntryComplete;
	public event BasicDelegate OnRoiDropOff;
	public event GeneratorViewDelegate OnHostDropped;
	public event GeneratorViewDelegate OnHostCollected;

	public bool GeneratorFocused {
		get {
			return _FocusedGenerator != null;
		}
	}

	/// <summary>
	/// True from PlayTubEntry until EntryComplete deactivates the entry graphic.
	/// </summary>
	public bool IsPlayingTubEntry {
		get {
			return _EntryGraphic.gameObject.activeSelf;
		}
	}

    /// <summary>
    /// Order matters here: CurrentScenario must be set before SpawnScenarioButtons reads generator
    /// data, and the generators need data before the host-drag target search compares their
    /// Data.Info.ID.
    /// </summary>
    void Start()
    {
        _NormalPPSColor = _PPSText.color;
		if (_AdDisplayer != null) {
			_AdDisplayer.OnAdFailedToDisplay += HandleAdFailedToDisplay;
			_AdDisplayer.OnAdWillClose += HandleAdWillClose;
			_AdDisplayer.OnRewardedAdComplete += HandleRewardedAdComplete;
		}
        // Only one pointer then drives drags, so the delta in HandleGroundDrag comes from a single
        // touch.
        Input.multiTouchEnabled = false;
        CurrentScenario = PrideRixSave.Instance.CurrentScenario;
        // StartupEarnings, computed here, is the amount offered by PromptForDoubleMoney and
        // multiplied by the rewarded-ad handler.
        CurrentScenario.CalculateStartupEarnings();
        for (int i = 0; i < _BuyModeViews.Length; ++i)
        {
            _BuyModeViews[i].OnChanged += HandleBuyModeChanged;
        }
		SpawnScenarioButtons ();
		_HostButton.OnPressed += HandleHostButtonPressed;
		// HostDrag.Button may be null, and every use of it in this class is null-checked.
		if (CurrentScenario.HostDrag.Button != null) {
			CurrentScenario.HostDrag.Button.OnDragBegin += HandleHostBeginDrag;
			CurrentScenario.HostDrag.Button.OnDragEnd += HandleHostEndDrag;
			CurrentScenario.HostDrag.Button.OnPrestige += HandlePrestige;
			CurrentScenario.HostDrag.Button.OnHostDropped += HandleHostDropped;
		}
		// Target is "idle", "cooldown" or a generator ID. A saved generator ID that matches a
		// spawned generator is moved to cooldown, and its expiry is pushed back by
		// GetDragBonusCooldownTime. An ID with no matching generator leaves the button's state
		// unchanged.
		if (CurrentScenario.HostDrag.Target != "idle") {
            if(CurrentScenario.HostDrag.Target == "cooldown") {
                if(CurrentScenario.HostDrag.Button != null) {
                    CurrentScenario.HostDrag.Button.SetToCooldown();
                }
            } else {
                GeneratorView gen = null;
                for (int i = 0; i < _SpawnedGenerators.Count; ++i){
                    if(_SpawnedGenerators[i].Data.Info.ID == CurrentScenario.HostDrag.Target) {
                        gen = _SpawnedGenerators[i];
                        break;
                    }
                }
                if (gen != null && CurrentScenario.HostDrag.Button != null) {
                    CurrentScenario.HostDrag.ExpiryTime += CurrentScenario.GetDragBonusCooldownTime();
                    CurrentScenario.HostDrag.Target = "cooldown";
                    CurrentScenario.HostDrag.Button.SetToCooldown();
                }
            }
		} else if (CurrentScenario.HostDrag.Button != null) {
            CurrentScenario.HostDrag.Button.SetToIdle();
        }
        // The camera always starts at slide 0 on scene load.
        _CurrentCameraSlide = 0.0f;
        _MainCameraTransform.position = GetScrollCameraPos();
		_FocusedGeneratorView.OnHostClicked += HandleHostButtonPressed;
		_FocusedGeneratorView.OnCloseClicked += HandleFocusViewClosed;
		_FocusedGeneratorView.OnCollectClicked += HandleCollectClicked;
		_FocusedGeneratorView.OnBuyClicked += HandleGeneratorBuyClicked;
		// The focus panel stays hidden and inactive until a generator is clicked; ZoomToUnfocused
		// deactivates it again.
		_FocusedGeneratorView.ShowView (false, true);
        _FocusedGeneratorView.gameObject.SetActive(false);
		_PPSAmount = CurrentScenario.GetGeneratorsPPS (true, false);
		_PrestigeObject.OnClicked += OnPrestigeClicked;
		_PrestigeObject.OnPointerEnter += OnPrestigeEntered;
		_PrestigeObject.OnPointerExit += OnPrestigeExited;
		_PrestigeObject.OnDrag += HandleGroundDrag;
		// A non-negative saved EarnedPrestigeCurrency resumes HandlePrestigeInternal without the
		// abduction animation, so the cosmic store opens with that amount.
		if (CurrentScenario.EarnedPrestigeCurrency >= 0) {
			StartCoroutine (HandlePrestigeInternal (CurrentScenario.EarnedPrestigeCurrency, false));
		}

        // Clip 0 plays when the scenario has no currency; otherwise a random clip plays.
        if(CurrentScenario.Currency == 0) {
            _MusicPlayer.PlayClip(0);
        } else {
            _MusicPlayer.PlayRandom();
        }
        // Truncate is off for the suds view and on for the ducks view before their fixed amounts
        // are set.
        _SudsView.Truncate = false;
        _SudsView.SetCurrencyFixed(CurrentScenario.Currency);
        _DucksView.Truncate = true;
        _DucksView.SetCurrencyFixed(CurrentScenario.PremiumCurrency);

        // Seeds the meter flag; Update sets it later when the last generator is first owned.
        _AllUnlocked = CurrentScenario.GetLastGeneratorData().Owned > 0;
        // Every store close queues another CheckEvents run, which waits behind any run already in
        // progress.
        _StorePopup.OnStoreClose += ()=> { StartCoroutine(CheckEvents()); };
        StartCoroutine(CheckEvents());

        // The tutorial is a TextAsset loaded from Resources by the scenario's TutorialName and
        // handed to the visual scripting manager.
        if (!string.IsNullOrEmpty(CurrentScenario.Data.TutorialName))
        {
            var levelScript = Resources.Load<TextAsset>(CurrentScenario.Data.TutorialName);
            VisualScriptingManager.Instance.ExecuteFromTextAsset(levelScript);
        }
    }

    private bool _CanScroll = true;

    /// <summary>
    /// Turning scrolling off also zeroes drag velocity, so inertia stops at once. Auto-scroll
    /// direction is not cleared here; the hover handlers only test this flag on enter.
    /// </summary>
    public bool CanScroll
    {
        get { return _CanScroll; }
        set
        {
            _CanScroll = value;
            if(!value)
            {
                _CameraVelocity = 0.0f;
            }
        }
    }

    /// <summary>
    /// A negative value marks the cache as stale. Update resets it to -1 at the end of each frame,
    /// so the limit follows ownership and earnings changes.
    /// </summary>
    float _MaxScoll = -1.0f;
    public float MaxScroll()
    {
        // There are two cases. If any generator is unowned, the limit is the slide of the first
        // unowned one, so the view cannot pass it. If all are owned, the limit is 1 + 0.1 × ratio.
        // Example: with requirement 1e6, earnings 2.5e5 and no prestige yet, the ratio is 0.25 and
        // the limit is 1.025; once earnings reach the requirement or CanPrestige is set, the limit
        // is 1.1.
        if(_MaxScoll < 0.0f)
        {
            int hiddentTubIndex = -1;
            for(int i = 0; i < _SpawnedGenerators.Count; ++i)
            {
                if(_SpawnedGenerators[i].Data.Owned == 0)
                {
                    hiddentTubIndex = i;
                    break;
                }
            }
            if(hiddentTubIndex > -1)
            {
                _MaxScoll = GetSlideForPosition(_SpawnedGenerators[hiddentTubIndex].transform.position);
            }
            else
            {

                Quad generatorsEarned = CurrentScenario.GetGeneratorsPPS(true, false);
                double comparisonPrestigeRequirement = CurrentScenario.Data.PrestigePPSRequirement;
                if (generatorsEarned < comparisonPrestigeRequirement && !CurrentScenario.CanPrestige)
                {
                    comparisonPrestigeRequirement = (double)generatorsEarned;
                }
                double generatorsEarnedInLog = ((Quad.Log(generatorsEarned) / Quad.Log(10)));
                _MaxScoll = (float)(1.0 + 0.1 * (comparisonPrestigeRequirement / CurrentScenario.Data.PrestigePPSRequirement));
            }
        }
        return _MaxScoll;
    }

    void Update()
    {
        Quad earned = 0;
        bool earnedMoney = false;
        if (CurrentScenario != null)
        {
			var share = CurrentScenario.Data.BlitzData.RevenueSyphonPerc / 100.0f;

			// Assumed true, then cleared by any generator with fewer than one owned.
			_HaveAllGenerators = true;
			bool showUpArrow = false;
			bool showDownArrow = false;
			foreach (var genView in _SpawnedGenerators)
            {
				if(genView.Data.Owned < 1) {
					_HaveAllGenerators = false;
				}
                Quad earnedForFrame = 0;
                // TryAutoCompletion can succeed several times in one frame if several cycles have
                // passed, for example after a pause. Each success adds the production for that
                // completion's LastCompletionTime, and the loop ends when it returns false.
                while(genView.Data.TryAutoCompletion(PrideRixSave.Instance.CurrentTime))
                {
                    Quad deltaSuds = PrideRixSave.Instance.CurrentScenario.GetProductionAmount(genView.Data.Info.ID, genView.Data.LastCompletionTime);
					earnedForFrame += deltaSuds;
                }
                if (earnedForFrame > new Quad ())
                {
                    // Auto-completing generators with cycles under 1 second pay straight into
                    // currency. All others pass the amount to ShowSudsEarned with false.
                    if (genView.Data.AutoCompletes && genView.Data.GetCompletionTime () < 1.0) {
						CurrentScenario.ChangeCurrency (earnedForFrame);
                    } else {
						genView.ShowSudsEarned (earnedForFrame, false);
                    }
                    // Saves once per generator that earned this frame, not once per completion.
                    CurrentScenario.SaveData ();
                    earnedMoney = true;
                }
                // The viewport test uses the generator's local position. Down arrow: the point is
                // in front (z > 1) and in the bottom 20% of the view, or behind the camera with a
                // smaller world z. Up arrow: the point is in the top 10% of the view, or behind
                // the camera with a larger world z.
                if (ShouldArrowPointTo (genView))
                {
                    Vector3 viewPos = Camera.main.WorldToViewportPoint(genView.gameObject.transform.localPosition);
                    if ((viewPos.z > 1.0f && viewPos.y < 0.2) || (viewPos.z < 0.0f && genView.gameObject.transform.position.z < _MainCameraTransform.position.z))
                    {
                        showDownArrow = true;
                    }
                    else if ((viewPos.z > 1.0f && viewPos.y > 0.9) || (viewPos.z < 0.0f && genView.gameObject.transform.position.z > _MainCameraTransform.position.z))
                    {
                        showUpArrow = true;
                    }
                }
            }
            _SudsView.SetCurrencyAmount(CurrentScenario.Currency);
            _DucksView.SetCurrencyAmount(CurrentScenario.PremiumCurrency);
            CurrentScenario.Update();
            // Once every generator is owned and the rate reaches the requirement, this starts
            // CheckEvents, which sets CanPrestige and reveals the prestige object. The
            // _CheckingEvents test stops a new coroutine from starting every frame.
            if (_HaveAllGenerators && !CurrentScenario.CanPrestige && _FocusedGenerator == null && !_CheckingEvents)
            {
                Quad generatorsEarned = CurrentScenario.GetGeneratorsPPS(true, false);
                double comparisonPrestigeRequirement = CurrentScenario.Data.PrestigePPSRequirement;
                if (generatorsEarned >= comparisonPrestigeRequirement)
                {
                    StartCoroutine(CheckEvents());
                }
            }
            // Arrows are toggled only when their state changes.
            if (_UpArrow.activeSelf != showUpArrow)
            {
                _UpArrow.SetActive(showUpArrow);
            }
            if (_DownArrow.activeSelf != showDownArrow)
            {
                _DownArrow.SetActive(showDownArrow);
            }
        }
        if (_AutoScrollDirection != 0)
        {
            // Moves 0.5 slide per second against the direction sign. Example: direction -1 and
            // deltaTime 0.02 add 0.01 to the slide, clamped to 0..MaxScroll().
            _CurrentCameraSlide = Mathf.Clamp(_CurrentCameraSlide - (_AutoScrollDirection * 0.5f * Time.deltaTime), 0.0f, MaxScroll());

            _MainCameraTransform.position = GetScrollCameraPos();
        }
        else if (_CameraVelocity != 0.0f)
        {
            _CurrentCameraSlide += _CameraVelocity * Time.deltaTime;
            // Decay is frame-rate independent: velocity shrinks to 0.135 of its value per second.
            // A 0.5-second frame multiplies it by about 0.367. Below 0.01 it snaps to zero.
            _CameraVelocity *= Mathf.Pow(0.135f,Time.deltaTime);
            if(Mathf.Abs(_CameraVelocity) < 0.01)
            {
                _CameraVelocity = 0.0f;
            }
            float max = MaxScroll();
            // The limits are enforced only in the direction of travel, and hitting one stops the
            // inertia.
            if(_CameraVelocity > 0.0f && _CurrentCameraSlide > max)
            {
                _CameraVelocity = 0.0f;
                _CurrentCameraSlide = max;
            } else if(_CameraVelocity < 0.0f && _CurrentCameraSlide < 0.0)
            {
                _CameraVelocity = 0.0f;
                _CurrentCameraSlide = 0.0f;
            }
            _MainCameraTransform.position = GetScrollCameraPos();
        }
        // Flushes any pending ducky bank pool into the bank on the frame it appears.
        if (CurrentScenario.DuckyBankAdditiveForNextFrame > 0)
        {
            HandleDuckyBankChanged (true, 0);
        }

        // Adding the interval back, instead of resetting the countdown, keeps refreshes on a
        // steady cadence even when frames overshoot.
        _PPSUpdateTime -= Time.deltaTime;
        if (_PPSUpdateTime < 0.0f)
        {
            string name;
            string symbol;
            Quad currentPPS = CurrentScenario.GetGeneratorsPPS (!ShowAllPPS, false);
            // Host earnings divided by the interval become a per-second rate. The readout then
            // blends 80% old value with 20% new. Example: smoothed 100, generators 200 and no
            // clicks gives 120.
            _ClickPPSForFrame /= Constants.PPSUpdateTime;
            _PPSAmount = (_PPSAmount * 0.8f) + (currentPPS + _ClickPPSForFrame) * 0.2f;
            _ClickPPSForFrame = 0;
            _PPSText.text = "<sprite name=\"Suds\"> " + FormattingHelpers.SudCountToString (_PPSAmount, out symbol, out name, true) + symbol + "/s";
            _PPSUpdateTime += Constants.PPSUpdateTime;
            // While _AllUnlocked, the fill is the smoothed rate divided by the requirement, capped
            // at 1. Before that, amount stays 0. The first frame the last generator is owned,
            // TweenPrestigeMeter animates the fill, and this block is skipped until the tween
            // ends.
            if (_PPSFill != null && !_TweeningPPSMeter) {
                double amount = 0;
                if (_AllUnlocked) {
                    amount = (double)(_PPSAmount / CurrentScenario.Data.PrestigePPSRequirement);
                } else {
                    if (CurrentScenario.GetLastGeneratorData().Owned > 0) {
                        _AllUnlocked = true;
                        StartCoroutine (TweenPrestigeMeter ((double)(_PPSAmount / CurrentScenario.Data.PrestigePPSRequirement)));
                    }
                }
                _PPSFill.fillAmount = Mathf.Min (1.0f, (float)amount);
            }
        }
        // Invalidates the MaxScroll cache for the next frame.
        _MaxScoll = -1.0f;
    }
    /// <summary>
    /// Saves before loading the "ScenarioSelect" scene so the switch loses no progress.
    /// </summary>
    public void HandleBackButtonPressed()
    {
        CurrentScenario.SaveData();
        SceneLoader.SceneLoadDefinition homeSceneDefinition = new SceneLoader.SceneLoadDefinition("ScenarioSelect");
        SceneLoader.Instance.LoadScene(homeSceneDefinition);
    }

    /// <summary>
    /// Shared by the host button and the focus panel. Host earnings feed the readout's click term,
    /// and every generator view is refreshed.
    /// </summary>
    public void HandleHostButtonPressed(Quad earned)
    {
        _ClickPPSForFrame += earned;
        foreach(var generator in _SpawnedGenerators) {
            generator.RefreshView(true);
        }
    }

    /// <summary>
    /// Direction -1 makes Update increase the slide, because the auto-scroll step subtracts the
    /// direction.
    /// </summary>
    public void HandleScrollUpEntered(BaseEventData data)
    {
        if(CanScroll)
        {
            _AutoScrollDirection = -1;
        }
    }

    public void HandleScrollUpExited(BaseEventData data)
    {
        _AutoScrollDirection = 0;
    }

    public void HandleScrollDownEntered(BaseEventData data)
    {
        if(CanScroll)
        {
            _AutoScrollDirection = 1;
        }
    }

    public void HandleScrollDownExited(BaseEventData data)
    {
        _AutoScrollDirection = 0;
    }

    /// <summary>
    /// Pointer delta is turned into slide velocity: -(dy / (3 × screen height)) / deltaTime, eased
    /// in with a lerp factor of 10 × deltaTime. Example: height 1000, dy 30 and deltaTime 0.02
    /// target -0.5; from rest the velocity becomes -0.1.
    /// </summary>
    public void HandleGroundDrag (BaseEventData data){
        if (_FocusedGenerator == null && CanScroll && !CurrentScenario.InMiniGame) {
            PointerEventData point = (PointerEventData)data;
            float moveAmnt = -(point.delta.y / (Screen.height * 3)) / Time.deltaTime;
            _CameraVelocity = Mathf.Lerp (_CameraVelocity, moveAmnt,Time.deltaTime * 10);
        }
    }

    public BuyModeView.GeneratorBuyMode GetCurrentBuyMode()
    {
        return CurrentScenario.CurrentBuyMode;
    }

    /// <summary>
    /// Shows the return-bonus popup with StartupEarnings. The right button starts a rewarded video,
    /// and payout then comes from HandleRewardedAdComplete, while _StartUpAdShowing stays true
    /// until the ad closes or fails. The other button pays StartupEarnings once and saves.
    /// </summary>
    public IEnumerator PromptForDoubleMoney()
    {
        String symbol;
		String name;
		yield return BasicAnswerPopup.Instance.OpenLocalizedPopupAndWait ("string_ReturnBonusPopup_Title", StringLocalization.Instance.GetStringWithStringReplacement ("string_ReturnBonusPopup_Body", "{value}", FormattingHelpers.SudCountToString (CurrentScenario.StartupEarnings, out symbol, out name, false)+symbol), "string_Generic_NoButton", "string_Generic_YesButton");

        if (BasicAnswerPopup.Instance.SelectedButton == AnswerPopup<BasicAnswerPopup>.Button.Right)
        {

			if (_AdDisplayer != null) {
				_AdDisplayer.ShowVideo ();
			} else {
				_StartUpAdShowing = false;
			}
        }
        else
        {

            _StartUpAdShowing = false;
            CurrentScenario.ChangeCurrency(CurrentScenario.StartupEarnings);
            PrideRixSave.Instance.SaveData();

        }
    }

    /// <summary>
    /// Linear search by ID; returns null when no spawned generator matches.
    /// </summary>
    public GeneratorView GetGenerator(string id)
    {
        foreach(var gen in _SpawnedGenerators)
        {
            if(gen.Data.Info.ID == id)
            {
                return gen;
            }
        }
        return null;
    }

    /// <summary>
    /// Animated move through MoveToNotification; the target slide is not clamped.
    /// </summary>
    public void SlideCameraToPosition(Vector3 position)
    {
        float amnt = GetSlideForPosition(position);
        StartCoroutine(MoveToNotification(amnt));
    }

    /// <summary>
    /// Instant jump that stops inertia. The slide is capped at MaxScroll but not raised to 0.
    /// </summary>
    public void MoveCameraToPosition(float slide)
    {
        _CameraVelocity = 0.0f;
        _CurrentCameraSlide = Mathf.Min(slide, MaxScroll());
        _MainCameraTransform.position = GetScrollCameraPos();
    }

    float _CameraVelocity = 0.0f;
    /// <summary>
    /// Up (dir &gt; 0) picks the first generator in list order that needs attention and is above
    /// the view. Otherwise it picks the last one in list order that is below the view. The slide
    /// comes from the z offset alone, which equals GetSlideForPosition when _CameraMoveVector is
    /// the unit z axis.
    /// </summary>
    public void HandleArrowPressed(int dir)
    {
        if (!CanScroll || CurrentScenario.InMiniGame) {
            return;
        }
        GeneratorView genPressed = null;
        if (dir > 0) {

            for (int i = 0; i < _SpawnedGenerators.Count; ++i) {
                var gen = _SpawnedGenerators [i];
                if (ShouldArrowPointTo (gen)) {
                    Vector3 viewPos = Camera.main.WorldToViewportPoint(gen.gameObject.transform.localPosition);
                    if (!(viewPos.z > 1.0f && viewPos.y > 0.9f) && !(viewPos.z < 0.0f && gen.gameObject.transform.position.z > _MainCameraTransform.position.z)) {
                        continue;
                    }
                    genPressed = gen;
                    break;
                }
            }
        } else {
            for (int i = _SpawnedGenerators.Count-1; i >= 0; --i) {
                var gen = _SpawnedGenerators [i];
				if (ShouldArrowPointTo (gen)) {
					Vector3 viewPos = Camera.main.WorldToViewportPoint(gen.gameObject.transform.localPosition);
					if (!(viewPos.z > 1.0f && viewPos.y < 0.2) && !(viewPos.z < 0.0f && gen.gameObject.transform.position.z < _MainCameraTransform.position.z)) {
						continue;
					}
                    genPressed = gen;
                    break;
                }
            }
        }
        if (genPressed != null) {
            var relativePos = genPressed.transform.position.z - _CameraStartPos.z;

            var slide = relativePos/_CameraMaxDistance;
            StartCoroutine (MoveToNotification (slide));
        }
    }
    /// <summary>
    /// True in any of these cases: an upgrade costs no more than current currency; an owned
    /// generator with a host inside whose drag bonus has expired; an owned, non-auto generator
    /// whose cycle has finished; or an unowned generator that is affordable and is the next tub to
    /// unlock.
    /// </summary>
    private bool ShouldArrowPointTo(GeneratorView view) {
        Quad currency;
		if (view.Data.UpgradeAvailable (out currency) && currency <= CurrentScenario.Currency){
            return true;
        } else {
            if (view.Data.Owned > 0) {
                if (view.Data.HostEnterTime >= 0.0) {
                    var dragData = CurrentScenario.GetDragBonusForTarget (view.Data.Info.ID);
                    if (dragData != null) {
                        if (dragData.ExpiryTime < PrideRixSave.Instance.CurrentTime) {
                            return true;
                        } 
                    }
                } else {
                    if (!view.Data.AutoCompletes && view.Data.LastCompletionTime + view.Data.GetCompletionTime() <= PrideRixSave.Instance.CurrentTime)
                    {
                        return true;
                    }
                }
            } else {
                if (view.Data.Info.GetNextCost (0, PrideRixSave.Instance.CurrentScenario.PermanentTubPriceMultiplier) <= PrideRixSave.Instance.CurrentScenario.Currency && CurrentScenario.IsNextUnlockedTub(view.Data.Info.ID))
                {
                    return true;
                }
            }
        }
        return false;

    }

    /// <summary>
    /// Reuses an existing component after unregistering it, or adds one, then registers under the
    /// new ID. Running it again on the same object does not stack components.
    /// </summary>
    private void RegisterForVisualScripting(string name, GameObject registerObject)
    {
        RegisterForVisualScripting register = registerObject.GetComponent<RegisterForVisualScripting>();
        if (register)
        {
            register.Unregister();
        }
        else
        {
            register = registerObject.AddComponent<RegisterForVisualScripting>();
        }
        register.ID = name;
        register.GameObject = registerObject;
        register.Register();
    }

    /// <summary>
    /// The generator views already exist in the scene. This binds each to its scenario data by
    /// DataObject.ID, registers it and its three spawned UI pieces for visual scripting under
    /// prefixed IDs, and subscribes the handlers. Handlers are added with +=, so a second call
    /// would deliver each event twice.
    /// </summary>
    private void SpawnScenarioButtons()
    {
        foreach (var gen in _SpawnedGenerators)
        {
            gen.SetData(CurrentScenario.GetGeneratorData(gen.DataObject.ID), this);
            RegisterForVisualScripting("Tub_" + gen.DataObject.ID, gen.gameObject);
            gen.OnClicked += HandleGeneratorClicked;
            gen.OnCollectClicked += HandleCollectClicked;
            gen.OnBuyClicked += HandleGeneratorBuyClicked;
            gen.OnPointerEnter += HandleGeneratorEntered;
            gen.OnPointerExit += HandleGeneratorExited;
            gen.OnDrag += HandleGroundDrag;
            gen.OnHostClicked += HandleHostCollected;
            // Each generator gets its own completion bar, level view and host timer, spawned at
            // the origin under the generator container.
            GameObject spawned = Instantiate(_CompletionBarPrefab, Vector3.zero, Quaternion.identity, _GeneratorContainer);
            RegisterForVisualScripting("CompletionBar_" + gen.DataObject.ID, spawned);
            if (spawned != null)
            {
                CompletionBarView bar = spawned.GetComponent<CompletionBarView>();
                if (bar != null)
                {
                    gen.SetCompletionBar(bar);
                }
            }
            spawned = Instantiate(_LevelViewPrefab, Vector3.zero, Quaternion.identity, _GeneratorContainer);
            RegisterForVisualScripting("LevelView_" + gen.DataObject.ID, spawned);
            if (spawned != null)
            {
                LevelView level = spawned.GetComponent<LevelView>();
                if (level != null)
                {
                    gen.SetLevelView(level);
                }
            }
            gen.EarnedBubblesMoveTarget = _BubblesMoveTarget;
            spawned = Instantiate(_HostTimePrefab, Vector3.zero, Quaternion.identity, _GeneratorContainer);
            RegisterForVisualScripting("HostTime_" + gen.DataObject.ID, spawned);
            if (spawned != null)
            {
                HostTimerView hostTimer = spawned.GetComponent<HostTimerView>();
                if (hostTimer != null)
                {
                    gen.SetHostTimerView(hostTimer);
                }
            }
        }
    }

    /// <summary>
    /// Ignored while another generator is focused or a minigame runs. Inertia is stopped so the
    /// zoom starts from a still camera.
    /// </summary>
    public void HandleGeneratorClicked(GeneratorView generator)
    {
        if (_FocusedGenerator == null && !PrideRixSave.Instance.CurrentScenario.InMiniGame)
        {
            _FocusedGenerator = generator;
            _CameraVelocity = 0.0f;
            StartCoroutine(ZoomToFocused());
        }
    }
    private void HandleCollectClicked(GeneratorView generator)
    {
        // Earnings are shown only when TryCollect succeeds. The amount comes from
        // GetProductionAmount with no time argument.
        if (generator.Data.TryCollect()) {
            var earned = PrideRixSave.Instance.CurrentScenario.GetProductionAmount (generator.Data.Info.ID);
            SFXController.Instance.PlaySFX(SFXController.SFXNames.CollectBubbles);
            generator.ShowSudsEarned (earned, true);
        }
    }
    /// <summary>
    /// An unowned generator always buys exactly one at the zero-owned price. For owned ones, One
    /// buys the next unit, and Max buys as many as affordable but no more than needed to reach
    /// tierLevel. Example: owned 20, tierLevel 25 and 8 affordable buys 5. Any other buy mode
    /// leaves cost at 0, and the cost &gt; 0 test below then skips the purchase.
    /// </summary>
    private void HandleGeneratorBuyClicked(GeneratorView generator)
    {
        Quad cost = 0;
        int numBought = 0;
        if (generator.Data.Owned == 0)
        {
            numBought = 1;
            cost = generator.Data.Info.GetNextCost(0, PrideRixSave.Instance.CurrentScenario.PermanentTubPriceMultiplier);
        }
        else
        {
            float lastUpgradeLevel;
			float tierLevel;
			generator.Data.GetAvailableUpgradeTargets (out lastUpgradeLevel, out tierLevel);
			switch (CurrentScenario.CurrentBuyMode) {
			case BuyModeView.GeneratorBuyMode.One:
				numBought = 1;
				cost = generator.Data.Info.GetNextCost (generator.Data.Owned, PrideRixSave.Instance.CurrentScenario.PermanentTubPriceMultiplier);
				break;
			case BuyModeView.GeneratorBuyMode.Max:
				numBought = generator.Data.Info.GetMaxBuyAmount (generator.Data.Owned, CurrentScenario.Currency, PrideRixSave.Instance.CurrentScenario.PermanentTubPriceMultiplier);
				if (numBought > (int)tierLevel - generator.Data.Owned) {
					numBought = (int)tierLevel - generator.Data.Owned;
				}
				cost = generator.Data.Info.GetBulkCost (generator.Data.Owned, numBought, PrideRixSave.Instance.CurrentScenario.PermanentTubPriceMultiplier);
				break;
			}
        }
        if (CurrentScenario.Currency >= cost && cost > 0)
        {
            // Purchases count toward a ducky bank bonus. Example: threshold 10, counter 8 and
            // buying 3 gives 11, so the counter restarts at zero (not at the excess) and the pool
            // grows by 3 × DuckyBankRewardInc.
            int totalPurchasesSince = generator.Data.PurchasesSinceLastDuckyBankIncrease + numBought;
            double amtToAdd = 0;
            if (totalPurchasesSince >= generator.DataObject.PurchasesPerDuckyBankIncrease)
            {
                generator.Data.AddPurchasesSinceLastDuckyBankIncrease(-generator.Data.PurchasesSinceLastDuckyBankIncrease);
                amtToAdd = Constants.DuckyBankRewardInc * numBought;
            }
            else
            {
                generator.Data.AddPurchasesSinceLastDuckyBankIncrease(numBought);
            }
            if (amtToAdd > 0)
            {
                CurrentScenario.AddToDuckyBankPool(amtToAdd);
            }
            // Runs before IncreaseOwnedGenerators, so Owned == 0 still marks the first unlock. The
            // unlock achievement is reported only for a signed-in user in "StandardScenario".
            if (UnityEngine.Social.localUser.authenticated && CurrentScenario.Data.ID == "StandardScenario" && generator.Data.Owned == 0)
            {
				AchievementController.Instance.UpdatedAchievement ("Unlock_" + generator.Data.Info.ID, 100);
			}
            // Currency is deducted before ownership rises. The upgrade check is then reset so
            // ShowGlitter reflects the new count, and the state is saved.
            CurrentScenario.ChangeCurrency(-cost);
            CurrentScenario.IncreaseOwnedGenerators(generator.Data.Info.ID, numBought);
            generator.Data.ResetCheckingUpgrades();
            Quad upgradeCost;
            generator.ShowGlitter(generator.Data.UpgradeAvailable(out upgradeCost));
            CurrentScenario.SaveData();
			generator.LevelView.PlaySpentSuds ();
        }
		// UpdateUpgrades runs on every click, even when nothing was bought.
		CurrentScenario.UpdateUpgrades ();
    }
    /// <summary>
    /// Levels are floor(reward / 500). The notification flag is true only when a nonzero level
    /// rises. Example: 950 to 1050 goes from level 1 to 2 and notifies; 450 to 600 goes from 0 to 1
    /// and does not. ShowNotification is called every time with the flag.
    /// </summary>
    public void HandleDuckyBankChanged(bool useStoredPool = false, double amount = 0)
    {
        int prevLevels = Mathf.FloorToInt((float)CurrentScenario.DuckyBankReward / 500f);
        if (useStoredPool)
        {
            CurrentScenario.AddPoolToDuckyBank();
        }
        else
        {
            CurrentScenario.AddToDuckyBank(amount);
        }
        bool showNotification = false;
        int newLevels = Mathf.FloorToInt((float)CurrentScenario.DuckyBankReward / 500f);
        if (prevLevels > 0 && prevLevels < newLevels)
        {
            showNotification = true;
        }
        _DuckyBankNotifications.ShowNotification(showNotification);
        CurrentScenario.SaveData();
    }

    /// <summary>
    /// Showing and instant hiding set the anchored position, while the animated hide tweens local Y
    /// to -2230 over 0.5 seconds.
    /// </summary>
    public void ShowBottomBar()
    {
        _BottomBar.anchoredPosition = Vector3.zero;
    }
    public void HideBottomBar(bool instant)
    {
        if (instant)
        {
            _BottomBar.anchoredPosition = new Vector3(0, -950, 0);
        } else
        {
            _BottomBar.DOLocalMoveY(-2230, 0.5f);
        }
    }

    public void ShowExtraButtons(bool show)
    {
        _ExtraButtons.SetActive(show);
    }

    public void ClearFlybys()
    {
        _FlybyView.RemoveCurrentFlybys();
    }

    private void HandleBuyModeChanged(BuyModeView.GeneratorBuyMode buyMode)
    {
        // Views re-read the mode from the scenario, so only a refresh is needed.
        foreach (var gen in _SpawnedGenerators) {
            gen.RefreshView(true);
        }
    }

    /// <summary>
    /// Only the "currency" key (any case) pays, crediting StartupEarnings times the value; a value
    /// of 2 doubles the return bonus. Other keys are ignored.
    /// </summary>
    private void HandleRewardedAdComplete(AdDisplayer displayer, Dictionary<string, float> rewardedInfo)
    {
        foreach (var kvp in rewardedInfo)
        {
            switch (kvp.Key.ToLower())
            {
                case "currency":
                    CurrentScenario.ChangeCurrency(CurrentScenario.StartupEarnings * (double)kvp.Value);
                    CurrentScenario.SaveData();
                    break;
            }
        }
    }
	/// <summary>
	/// CheckEvents waits while this is true. It is cleared when the ad closes or fails, or by the
	/// prompt's no-ad branches.
	/// </summary>
	private bool _StartUpAdShowing;

    private void HandleAdWillClose(AdDisplayer displayer) {
        _StartUpAdShowing = false;
    }
    /// <summary>
    /// A failed ad sets the prompt flag again, so the loop in CheckEvents asks once more.
    /// </summary>
    private void HandleAdFailedToDisplay(AdDisplayer displayer) {
        CurrentScenario.ShouldPromptForDoubleEarnings = true;
        _StartUpAdShowing = false;
    }

	/// <summary>
	/// Pointer enter and exit on generators are passed to the host drag button so it can track the
	/// drop target.
	/// </summary>
	private void HandleGeneratorEntered(GeneratorView view)
	{
		if (CurrentScenario.HostDrag.Button != null) {
			CurrentScenario.HostDrag.Button.GeneratorEntered (view);
		}
	}
	private void HandleGeneratorExited(GeneratorView view)
	{
		if (CurrentScenario.HostDrag.Button != null) {
			CurrentScenario.HostDrag.Button.GeneratorExited (view);
		}
	}
	/// <summary>
	/// Any hover auto-scroll stops while the host is dragged, and drop detection is switched on for
	/// that host id.
	/// </summary>
	private void HandleHostBeginDrag(string id)
	{
		_AutoScrollDirection = 0;
		EnableDragDetection (true, id);
	}
	private void HandleHostEndDrag()
	{
		_AutoScrollDirection = 0;
		EnableDragDetection (false);
	}

	/// <summary>
	/// During a drag, the scroll buffers are active and generator UI is hidden. Only owned
	/// generators accept drops.
	/// </summary>
	private void EnableDragDetection(bool enable, string id = null)
	{
		for (int i = 0; i < _ScrollBuffers.Length; ++i) {
			_ScrollBuffers [i].SetActive (enable);
		}
		for (int i = 0; i < _SpawnedGenerators.Count; ++i) {

			_SpawnedGenerators [i].ShowUI (!enable);
			if (_SpawnedGenerators [i].Data.Owned > 0) {
				_SpawnedGenerators [i].EnableDropDetection (enable, id);
			}
		}
	}

	/// <summary>
	/// The camera tween moves the position directly and leaves _CurrentCameraSlide alone, so
	/// ZoomToUnfocused can return to the same scroll point. OnFocusGenerator fires only after the
	/// 0.5-second tween.
	/// </summary>
	private IEnumerator ZoomToFocused()
	{
		foreach (var view in _SpawnedGenerators) {
			view.ShowUI (false);
		}
		_Arrows.SetActive (false);
		_FocusedGeneratorView.ShowScreen (_FocusedGenerator);
		_FocusedGeneratorView.ShowView (true, false);
		var tween = _MainCameraTransform.DOLocalMove ((_FocusedGenerator.gameObject.transform.position + _ZoomViewCameraOffset), 0.5f).SetEase (Ease.InOutFlash);
		yield return tween.WaitForCompletion ();
		if (OnFocusGenerator != null) {
			OnFocusGenerator ();
		}
    }

    /// <summary>
    /// _FocusedGenerator is cleared only after the return tween, so clicks, drags and CheckEvents
    /// stay blocked until then. Generators that still have blitz entities keep their UI hidden.
    /// </summary>
    private IEnumerator ZoomToUnfocused(bool ghost = false)
	{

		var tween = _MainCameraTransform.DOLocalMove (GetScrollCameraPos(), 0.5f).SetEase(Ease.InCirc);
		yield return tween.WaitForCompletion ();
        _FocusedGenerator = null;
		foreach (var view in _SpawnedGenerators) {
            if (view.Data.BlitzEntities.Count <= 0)
            {
                view.ShowUI(true);
            }
            else
            {
                view.ShowUI(false);
            }
		}
        _Arrows.SetActive (true);
		_FocusedGeneratorView.gameObject.SetActive (false);
	}


	private void HandleFocusViewClosed()
    {
        StartCoroutine(ZoomToUnfocused(false));
    }
    /// <summary>
    /// Linear slide over 0.5 seconds. Example: from 0.2 to 0.6, the slide is 0.4 at 0.25 seconds.
    /// The final assignment snaps to the exact target because time overshoots. The target is not
    /// clamped, and the call does nothing while another move holds _MovingCamera.
    /// </summary>
    private IEnumerator MoveToNotification(float slide)
	{
	    if (!_MovingCamera)
	    {
	         _MovingCamera = true;
	         var startSlide = _CurrentCameraSlide;
	         var time = 0.0f;
	         var maxTime = 0.5f;
	         while (time < maxTime)
	         {
	             yield return null;
	             time += Time.deltaTime;
	             _CurrentCameraSlide = startSlide + (((slide-startSlide) * (time / maxTime)));
	             _MainCameraTransform.position = GetScrollCameraPos();
	         }
	         _CurrentCameraSlide = slide;
	         _MainCameraTransform.position = GetScrollCameraPos();
	         _MovingCamera = false;
	     }
	}
	/// <summary>
	/// Locks scrolling and advances the slide at 1 per second up to the current MaxScroll. It then
	/// waits for the prestige object's reveal, raises OnUFOAppeared and unlocks.
	/// </summary>
	private IEnumerator RevealPrestige()
	{
	    _MovingCamera = true;
        CanScroll = false;
	    var maxScroll = MaxScroll ();
	    while (_CurrentCameraSlide < maxScroll)
	    {
			_CurrentCameraSlide = Mathf.Min(_CurrentCameraSlide + (1.0f * Time.deltaTime),maxScroll);
	        _MainCameraTransform.position = GetScrollCameraPos();
	        yield return null;
	    }
	    yield return _PrestigeObject.Reveal();
		if (OnUFOAppeared != null) {
			OnUFOAppeared ();
		}
        CanScroll = true;
        _MovingCamera = false;
	}

	private void OnPrestigeExited()
	{
		if (CurrentScenario.HostDrag.Button != null) {
			CurrentScenario.HostDrag.Button.PrestigeExited (_PrestigeObject);
		}
	}
	private void OnPrestigeEntered()
	{
		if (CurrentScenario.HostDrag.Button != null) {
			CurrentScenario.HostDrag.Button.PrestigeEntered (_PrestigeObject);
		}
	}
	/// <summary>
	/// Credits the earnings to the scenario and the lifetime total, and saves before the sequence
	/// starts so Start can find EarnedPrestigeCurrency on the next load.
	/// </summary>
	private void HandlePrestige()
	{
		CurrentScenario.EarnedPrestigeCurrency = CurrentScenario.GetCurrentPrestigeEarnings ();
		CurrentScenario.ChangePrestigeCurrency (CurrentScenario.EarnedPrestigeCurrency);
        PrideRixSave.Instance.IncreaseLifetimePrestigeCurrency(CurrentScenario.EarnedPrestigeCurrency);
         if (UnityEngine.Social.localUser.authenticated && PrideRixSave.Instance.CurrentScenario.Data.ID == "StandardScenario")  {
            AchievementController.Instance.UpdatedAchievement("Prestige", 100);
        }
        CurrentScenario.SaveData ();
		StartCoroutine (HandlePrestigeInternal (CurrentScenario.EarnedPrestigeCurrency, true));

	}
    /// <summary>
    /// After the entry animation starts, the camera jumps to the slide of a point 8 units forward
    /// of the generator, clamped to 0..MaxScroll().
    /// </summary>
    private void HandleHostDropped(string id, GeneratorView generator)
    {
        PlayTubEntry(generator, id);
        _CurrentCameraSlide = Mathf.Clamp(GetSlideForPosition(generator.transform.position + (Vector3.forward * 8)), 0.0f, MaxScroll());
        _MainCameraTransform.position = GetScrollCameraPos();
        if(OnHostDropped != null)
        {
            OnHostDropped(id, generator);
        }
    }
    private void HandleHostCollected(string id, GeneratorView generator)
    {
        if(OnHostCollected != null)
        {
            OnHostCollected(id, generator);
        }
    }
    private bool _TweeningPPSMeter;
    /// <summary>
    /// Fills from 0 to the target over 1 second, capped at 1. The flag stops Update's meter code
    /// from overwriting the fill meanwhile.
    /// </summary>
    private IEnumerator TweenPrestigeMeter(double amount)
    {
        _TweeningPPSMeter = true;
        float target = (float)amount;
        float current = 0.0f;
        for (float time = 0.0f, maxTime = 1.0f; time < maxTime; time += Time.deltaTime)
        {
            _PPSFill.fillAmount = Mathf.Min(1, target * (time / maxTime));
            yield return null;
        }
        _PPSFill.fillAmount = Mathf.Min(1, target);
        _TweeningPPSMeter = false;
    }

    /// <summary>
    /// Needs CanPrestige and currency at least GetPrestigeCost for the current prestige currency.
    /// That same cost is deducted and BoughtPrestige is set.
    /// </summary>
    public void OnPrestigeBuyClicked()
    {
        if (PrideRixSave.Instance.CurrentScenario.CanPrestige)
        {
            if (CurrentScenario.Currency >= PrideRixSave.Instance.CurrentScenario.Data.GetPrestigeCost(PrideRixSave.Instance.CurrentScenario.PrestigeCurrency))
            {
                PrideRixSave.Instance.CurrentScenario.BoughtPrestige = true;
                PrideRixSave.Instance.CurrentScenario.ChangeCurrency(-PrideRixSave.Instance.CurrentScenario.Data.GetPrestigeCost(PrideRixSave.Instance.CurrentScenario.PrestigeCurrency));
                _PrestigeObject.Bought(false);
            }
        }
    }
    /// <summary>
    /// Clears the smoothed readout and meter flag so both restart after the reset. With animation,
    /// it waits 0.5 seconds after the abduction starts. It then waits for both the abduction
    /// coroutine and the cosmic store to finish before resetting the prestige object, returning the
    /// camera to slide 0 and playing the drop-off.
    /// </summary>
    private IEnumerator HandlePrestigeInternal(long earnings, bool showAnim)
	{
        PrideRixSave.Instance.CurrentScenario.AddPrestige();
        AnalyticsManager.Instance.TrackEvent("Prestige", new Dictionary<string, object>()
        {
            { "CosmicSuds", earnings },
            { "PrestigeCount", PrideRixSave.Instance.CurrentScenario.PrestigeCount }
        });
		_ClickPPSForFrame = 0;
		_PPSAmount = 0;
		_AllUnlocked = false;
		CurrentScenario.PrestigeReset ();
		foreach (var gen in _SpawnedGenerators) {
			gen.RefreshView (true);
		}
        if (showAnim)
        {
            _HostButton.HideHost();
            _PrestigeObject.PlayAbduct();
            PlayTubduction();
            yield return new WaitForSeconds(0.5f);
        }
		_CosmicStorePopup.OpenPopup(earnings);
        while(_PlayingAbduction)
        {
            yield return null;
        }
        while (_CosmicStorePopup.IsOpen())
        {
            yield return null;
        }
        CurrentScenario.PrestigeReset();
		_PrestigeObject.Reset ();

		_CurrentCameraSlide = 0.0f;
		_MainCameraTransform.position = GetScrollCameraPos();
		yield return _HostButton.PlayRoiDropOff ();
		if (OnRoiDropOff != null) {
			OnRoiDropOff ();
		}
	}

	/// <summary>
	/// The preview popup opens only after the prestige has been bought.
	/// </summary>
	private void OnPrestigeClicked()
	{
		if (PrideRixSave.Instance.CurrentScenario.BoughtPrestige) {
			var earnings = CurrentScenario.GetCurrentPrestigeEarnings ();
			_CosmicStorePreviewPopup.OpenPopup (earnings);
        }
    }

	/// <summary>
	/// Removing before adding keeps a single Complete handler on repeat plays. _PlayingAbduction
	/// tracks the host coroutine, not the Spine track.
	/// </summary>
	private void PlayTubduction()
	{
        _PlayingAbduction = true;
		_Tubduction.gameObject.SetActive (true);
		_Tubduction.Skeleton.SetBonesToSetupPose ();
		var anim = "Bath_Bombs_Away_Transition_Wipe";
		_Tubduction.AnimationState.SetAnimation (0, anim, false);
		_Tubduction.AnimationState.Complete -= TubductionComplete;
		_Tubduction.AnimationState.Complete += TubductionComplete;
        StartCoroutine(PlayTubductionInternal());
	}

	/// <summary>
	/// Unsubscribes itself and hides the graphic when any track on it completes.
	/// </summary>
	private void TubductionComplete(Spine.TrackEntry trackEntry)
	{
		_Tubduction.AnimationState.Complete -= TubductionComplete;
		_Tubduction.gameObject.SetActive (false);
	}
	private bool _PlayingAbduction;
	/// <summary>
	/// The host spine is reparented to the effect, keeping its world position, then placed at local
	/// y -2000. After 1.0 and 1.3 seconds of voice lines it rises to 3000 over 1.2 seconds. It is
	/// then restored to its parent and local position and hidden, about 3.5 seconds in total.
	/// </summary>
	private IEnumerator PlayTubductionInternal()
	{
		var roi = _HostButton.HostSpine;
		var original = roi.transform.localPosition;

		roi.transform.SetParent (_Tubduction.transform, true);
		roi.gameObject.SetActive (true);
		roi.transform.localPosition = new Vector3 (0, -2000, 0);
		roi.AnimationState.SetAnimation (0, "Abudction", true);
		roi.Skeleton.flipX = false;
		yield return new WaitForSeconds (1.0f);
		SFXController.Instance.PlayOneShot ("RoiVO", "Tubduction");
		yield return new WaitForSeconds (1.3f);
		roi.transform.DOLocalMoveY (3000, 1.2f);
		SFXController.Instance.PlayOneShot ("RoiVO", "Whoa");
		yield return new WaitForSeconds (1.2f);
		roi.transform.SetParent (_HostButton.HostParent, true);
		roi.transform.localPosition = original;
		roi.gameObject.SetActive (false);
        _PlayingAbduction = false;
    }

	/// <summary>
	/// Setting InMiniGame blocks generator clicks, ground drags and arrow presses during the entry.
	/// </summary>
	private void PlayTubEntry(GeneratorView view, string hostID)
	{
        PrideRixSave.Instance.CurrentScenario.InMiniGame = true;
		_EntryGraphic.gameObject.SetActive (true);
		_EntryGraphic.Skeleton.SetBonesToSetupPose ();
		var anim = "Tub_Drop_animation_ipad_no_characters";
		_EntryGraphic.AnimationState.SetAnimation (0, anim, false);
		_EntryGraphic.AnimationState.Complete -= EntryComplete;
		_EntryGraphic.AnimationState.Complete += EntryComplete;
		SFXController.Instance.PlayOneShot ("Common","DropSplashRoi");
		base.StartCoroutine (WaitAndPlaySplash ());
	}

	/// <summary>
	/// The bonus timer starts when the animation ends, not at the drop: expiry is the current time
	/// plus UseTime.
	/// </summary>
	private void EntryComplete(Spine.TrackEntry trackEntry)
	{
		_EntryGraphic.AnimationState.Complete -= EntryComplete;
		_EntryGraphic.gameObject.SetActive (false);
		SFXController.Instance.PlayOneShot ("Common", "Roi_Bubbles");
		PrideRixSave.Instance.CurrentScenario.HostDrag.ExpiryTime = PrideRixSave.Instance.CurrentTime + PrideRixSave.Instance.CurrentScenario.HostDrag.UseTime;
	}

	/// <summary>
	/// The host dives from local y 3000 to -2000 over 1.2 seconds. The bottom bar and flybys are
	/// cleared 0.9 seconds in, and at 1.5 seconds the host button shows as activated and the spine
	/// is restored unflipped.
	/// </summary>
	private IEnumerator WaitAndPlaySplash()
	{
		var roi = _HostButton.HostSpine;
		var original = roi.transform.localPosition;
        roi.transform.SetParent(_EntryGraphic.transform, true);
        roi.gameObject.SetActive(true);
        roi.transform.localPosition = new Vector3(0, 3000, 0);
        roi.AnimationState.SetAnimation(0, "Dive", true);
        roi.Skeleton.flipX = true;
        yield return new WaitForSeconds (0.3f);
		roi.transform.DOLocalMoveY (-2000,1.2f);
		yield return new WaitForSeconds (0.6f);
		HideBottomBar (true);
		ClearFlybys ();
        yield return new WaitForSeconds(0.6f);

        _HostButton.ShowActivated();
        roi.transform.SetParent(_HostButton.HostParent, true);
        roi.transform.localPosition = original;
        roi.gameObject.SetActive(false);
        roi.Skeleton.flipX = false;
        SFXController.Instance.PlaySFX(SFXController.SFXNames.TubDropSplash);
    }

	/// <summary>
	/// Set while a CheckEvents run is active; later runs wait on it, and Update checks it before
	/// starting another.
	/// </summary>
	private bool _CheckingEvents;
    public bool CheckingEvents { get { return _CheckingEvents; } }
	/// <summary>
	/// Runs one at a time and waits until no generator is focused. The ghost minigame takes
	/// priority and clears the return-bonus prompt, so both never happen in one run. The prompt
	/// repeats while ad failures set its flag again.
	/// </summary>
	private IEnumerator CheckEvents()
	{
        while (_CheckingEvents)
        {
            yield return null;
        }
		_CheckingEvents = true;
		while (_FocusedGenerator != null) {
			yield return null;
		}
        if(CurrentScenario.ShouldPlayGhostMinigame)
        {
            yield return PlayGhostMinigame();
            CurrentScenario.ShouldPromptForDoubleEarnings = false;
            CurrentScenario.ShouldPlayGhostMinigame = false;
        }
        else if (CurrentScenario.ShouldPromptForDoubleEarnings)
        {
            while (CurrentScenario.ShouldPromptForDoubleEarnings)
            {
                CurrentScenario.ShouldPromptForDoubleEarnings = false;
                _StartUpAdShowing = true;
                yield return PromptForDoubleMoney();
                while (_StartUpAdShowing)
                {
                    yield return null;
                }
            }
            yield return new WaitForSeconds(1.0f);
        }
		// Unowned generators silently record new shard levels; owned ones play ShowTubUpgrade one
		// after another.
		foreach (var view in _SpawnedGenerators) {
			var level = view.Data.Info.GetLevel (view.Data.Shards);
			if (view.Data.SeenShardLevel < level) {
				if (view.Data.Owned == 0) {
					view.Data.SeenShardLevel = level;
					CurrentScenario.SaveData ();
				} else {
					yield return ShowTubUpgrade (view, level);
				}
			}
		}
        // Same check as in Update. Here CanPrestige is set and saved before the camera reveal.
        if (_HaveAllGenerators && !CurrentScenario.CanPrestige && _FocusedGenerator == null)
        {
            Quad generatorsEarned = CurrentScenario.GetGeneratorsPPS(true,false);
            double comparisonPrestigeRequirement = CurrentScenario.Data.PrestigePPSRequirement;
            if (generatorsEarned >= comparisonPrestigeRequirement)
            {
                CurrentScenario.CanPrestige = true;
                CurrentScenario.SaveData();
                yield return RevealPrestige();
            }
        }
        // Shown at most once, only when nothing has been bought and the starter pack sale has run
        // longer than its duration.
        if (!PrideRixSave.Instance.HasMadePurchase && !PrideRixSave.Instance.HasSeenDuckBankSalePopup)
        {
            var bundle = _StorePopup.GetPurchaseData("StarterPack");
            bool show = false;
            if (bundle != null)
            {
                double timeSinceSaleStarted = PrideRixSave.Instance.CurrentScenario.GetTimeSinceBundleSaleStartTime(bundle.ID);
                if (timeSinceSaleStarted >= 0)
                {
                    // Duration is in days and is converted to seconds: 3 days gives 259200. A
                    // negative elapsed time skips the popup.
                    double durationTime = bundle.Duration * 24 * 60 * 60;
                    if (timeSinceSaleStarted > durationTime)
                    {
                        show = true;
                    }
                }
            }
            if (show)
            {
                _DuckyBankNotifications.ShowSalePopup();
                PrideRixSave.Instance.HasSeenDuckBankSalePopup = true;
                PrideRixSave.Instance.SaveData();
                while (_DuckyBankNotifications.IsPopupOpen())
                {
                    yield return null;
                }
            }
        }
        _CheckingEvents = false;
    }

    /// <summary>
    /// Marks the minigame so input handlers stand down and hides the extra buttons while it plays.
    /// Afterwards it restores them, clears both event flags and saves.
    /// </summary>
    private IEnumerator PlayGhostMinigame()
    {
        CurrentScenario.InMiniGame = true;
        _GhostMinigame.ShowMinigame(true);
        OnGhostAppear?.Invoke();
        ShowExtraButtons(false);
        yield return _GhostMinigame.PlayMinigame();
        _GhostMinigame.ShowMinigame(false);
        ShowExtraButtons(true);
        CurrentScenario.InMiniGame = false;
        CurrentScenario.ShouldPromptForDoubleEarnings = false;
        CurrentScenario.ShouldPlayGhostMinigame = false;
        CurrentScenario.SaveData();
    }

    /// <summary>
    /// For each level from SeenShardLevel + 1 to newLevel, any costume found is announced; seen 1
    /// and new 3 checks levels 2 and 3. Scrolling stays locked until the improve effect ends.
    /// </summary>
    private IEnumerator ShowTubUpgrade(GeneratorView view, int newLevel)
    {
        CanScroll = false;
        float newSlide = GetSlideForPosition(view.transform.position);
        yield return MoveToNotification(newSlide);
        view.PlayRankUpEffect();
        yield return new WaitForSeconds(0.25f);
        for (int i = view.Data.SeenShardLevel + 1; i <= newLevel; ++i) {
            var costume = view.Data.Info.GetCostumeForLevel (i);
            if (costume != null) {
                _CostumeBankNotifications.ShowNotification (costume);
            }
        }
        view.Data.SeenShardLevel = newLevel;
        view.SetSkin (newLevel);
        CurrentScenario.SaveData();
        while (view.ImproveEffectPlaying)
        {
            yield return null;
        }
        CanScroll = true;
    }
    /// <summary>
    /// Notifications are scheduled when the app pauses; resuming does nothing here.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            PrideRixSave.Instance.ScheduleAllNotifications();
        }
    }
}
