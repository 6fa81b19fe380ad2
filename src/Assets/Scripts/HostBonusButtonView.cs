/*
 * A draggable host button pays currency for each tap, fills a meter and plays the host's Spine
 * idle, bubble, sleep and wake animations; a full meter opens a timed tapping minigame. Update
 * polls Data.Target to move between in-use, cooldown and idle looks, and while the minigame runs
 * it advances a round timer and drives a speedometer from a taps-per-second rate.
 * HandleButtonPressed changes behaviour with TapTimeState, which moves Filling → ReadyIntro →
 * Ready → PlayingIntro → Playing and back to Filling through coroutines for the reveal, intro and
 * outro. Host Complete callbacks are detached by ClearHostCallbacks before each new one is
 * attached, so only one animation chain drives the host at a time. A rewarded ad watched during
 * cooldown sets the host's expiry time to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalraTra.Core.Common;
using TMPro;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine.UI;

public class HostBonusButtonView : DragBonusButtonView
{
	/// <summary>
	/// Raised at the end of HandleButtonPressed with the amount paid for that tap, which is zero
	/// when the tap earned nothing. It is not raised for taps ignored while dragging or dropped by
	/// the minigame debounce.
	/// </summary>
	public delegate void ButtonPressed(Quadruple.Quad earned);
	public event ButtonPressed OnPressed;

	public enum TapTimeState
	{
		Filling,
		ReadyIntro,
		Ready,
		PlayingIntro,
		Playing
	}

	[SerializeField]
	protected GameObject _EarnedCurrencyPrefab;

	[SerializeField]
	protected Transform _ButtonEarnedContainer;

	[SerializeField]
	protected TextMeshProUGUI _TimerText;

	[SerializeField]
	protected GameObject _TimerButton;

	[SerializeField]
	private SkeletonGraphic _ButtonHostSkeleton;

	[SerializeField]
	private DraggedObjectView _DragHostSkeleton;

	[SerializeField]
	private SkeletonGraphic _UFOSkeleton;
	

	[SerializeField]
	private SkeletonGraphic _TapSpark;

	[SerializeField]
	private Transform _BubbleTarget;

    [SerializeField]
    private RoiOutfitSwitcher _OutfitSwitcher;

    [SerializeField]
	private TapTimeColorChange[] _TapTimeChanges;

	[SerializeField]
	private GameObject _TapTimeLiquidFill;

	[SerializeField]
	private TapTimeSpeedometer _Speedometer;

	[SerializeField]
	private TapTimeFill _FillMeter;

	[SerializeField]
	private SkeletonGraphic _LightSwirl;

	[SerializeField]
	private SkeletonGraphic _TapTimeFullScreenIntro;

	[SerializeField]
	private GameObject _TapTimeBG;

	[SerializeField]
	private GameObject _TapTimeTimerObject;

	[SerializeField]
	private GameObject _BathBombsPrefab;

	[SerializeField]
	private CameraAnimator _CameraAnimator;

	[SerializeField]
	private Color[] _TimerTweenColors;

	[SerializeField]
	private Image _TimerFillImage;

	[SerializeField]
	private RectTransform _TimerWaveImage;

	[SerializeField]
	private GameObject _CooldownTimerObject;

	[SerializeField]
	private Transform _NormalHostContainer;

	[SerializeField]
	private Transform _CooldownHostContainer;

	[SerializeField]
	private MiniGameCurrencyCounter _MinigameCounter;

	[SerializeField]
	private ScenarioView _ScenarioView;
	
	/// <summary>
	/// Idle loops left before an Interrupt animation plays; refilled with Random.Range(3, 10), so 3
	/// to 9.
	/// </summary>
	private int _IdlesUntilInterupt;
	/// <summary>
	/// Set while a bubble animation plays, so a second tap cannot start another one.
	/// </summary>
	private bool _MakingBubbles;
	/// <summary>
	/// Cleared by DropOffFinished; PlayRoiDropOff waits on it.
	/// </summary>
	private bool _DroppingOff;
	/// <summary>
	/// Set for the whole two-part wake-up, so taps cannot start a bubble animation mid-wake.
	/// </summary>
	private bool _WakingUp;

	private TapTimeState _TapTimeState;
	private float _TapTimeTapPerSecond;
	private float _TapTimeTimer;
	private float _TPSUpdateTime;
	private float _TPSAmount;
	private float _TapsPerFrame;
	private int _MaxTapTimeLevel;

	private AdDisplayer _AdDisplayer = null;

	/// <summary>
	/// Timer values of each accepted minigame tap, added in rising order so GetTapsPerSecond can
	/// scan back from the newest; cleared at the start of each round.
	/// </summary>
	private List<float> _TapTimePoints = new List<float>();
	/// <summary>
	/// Debounce countdown: -1 means inactive, and each accepted minigame tap sets it to 0.02s.
	/// Update counts it down while it is at least zero, and taps are dropped while it is above
	/// zero.
	/// </summary>
	private float _LastTapTimer = -1f;

    public SkeletonGraphic HostSpine
    {
        get { return _ButtonHostSkeleton; }
    }

    public Transform HostParent
    {
        get { return _Icon.transform; }
    }

    public void Start()
    {
        if(_OutfitSwitcher != null)
        {
            _OutfitSwitcher.OnChangedOutfit += OutfitChanged;
        }

		// The AdDisplayer is looked up on this same GameObject; the wake-up and cooldown code
		// below use it.
		_AdDisplayer = GetComponent<AdDisplayer>();
		if(_AdDisplayer != null)
		{
			Debug.Log("Setting AdDisplayer Delegates for " + _AdDisplayer.FuseZoneID);
			_AdDisplayer.OnAdFailedToDisplay += HandleAdFailedToDisplay;
			_AdDisplayer.OnAdWillClose += HandleAdWillClose;
			_AdDisplayer.OnRewardedAdComplete += HandleRewardedAdComplete;
        }
    }

    public override void Update()
    {
		if(_LastTapTimer >= 0f)
		{
			_LastTapTimer -= Time.deltaTime;
		}

        if (Data != null)
        {
            if (_State == State.InUse)
            {
                // Target is polled every frame; turning to "cooldown" while in use moves the
                // button into its cooldown look.
                if (Data.Target == "cooldown")
                {
                    SetToCooldown();
                }
            }
            else if (_State == State.Cooldown)
            {
                // Shows the time left until Data.ExpiryTime, and offers the wake-up button only
                // while an ad can be shown.
                _TimerText.text = FormattingHelpers.TimeToString(Data.ExpiryTime - Singleton<PrideRixSave>.Instance.CurrentTime, false);
				_TimerButton.SetActive(_AdDisplayer.AdAvailable);

				// During cooldown, a target of "idle" starts the two-part wake-up animation.
				if (Data.Target == "idle")
                {
                    WakeUp();
                }
            }
        }

		if(_TapTimeState == TapTimeState.Playing)
		{
			// The round ends on the first frame the elapsed time passes the scenario's maximum.
			_TapTimeTimer += Time.deltaTime;

			if(_TapTimeTimer > Singleton<PrideRixSave>.Instance.CurrentScenario.GetTapTimeMaxTime())
			{
				StopTapTime();
			}
			else
			{
				_TPSAmount = GetTapsPerSecond();

				// The timer bar drains from 1 to 0: with a 10s maximum, 2.5s elapsed gives a fill
				// of 0.75.
				SetTapTimeTimerFill(1f - (_TapTimeTimer / Singleton<PrideRixSave>.Instance.CurrentScenario.GetTapTimeMaxTime()));

				int tapTimeSection = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.TapTimeData.GetSectionIndex(_TPSAmount);
				_Speedometer.SetFill(Singleton<PrideRixSave>.Instance.CurrentScenario.Data.TapTimeData.Sections[tapTimeSection].Multiplier, 
					Singleton<PrideRixSave>.Instance.CurrentScenario.Data.TapTimeData.GetMeterPercent(_TPSAmount), 
					Singleton<PrideRixSave>.Instance.CurrentScenario.Data.TapTimeData.Sections[tapTimeSection].Color);

				// _MaxTapTimeLevel only rises within a round, so each level's sounds play once. A
				// jump from section 0 to 2 plays only the level 2 sounds.
				if(tapTimeSection > _MaxTapTimeLevel)
				{
					_MaxTapTimeLevel = tapTimeSection;
					StartCoroutine(PlaySoundsForTapTimeLevel(_MaxTapTimeLevel));
				}
			}
		}
		else if(_FillMeter)
		{
			_FillMeter.SetFillAmount(Singleton<PrideRixSave>.Instance.CurrentScenario.TapTimeMeterFillAmount);
		}
    }
    
    public void HandleButtonPressed()
    {
		// A release that ends a drag is not counted as a tap.
		if(IsDragging == true) { return; }
		Quadruple.Quad earned = 0L;

		switch(_TapTimeState)
		{
			case TapTimeState.Filling:
				if(!Singleton<PrideRixSave>.Instance.CurrentScenario.InMiniGame)
				{
					// Each tap outside a minigame adds one to the meter and pays the host tap
					// amount as a floating currency pop at the release point.
					Singleton<PrideRixSave>.Instance.CurrentScenario.IncreaseTapTimeMeterByTap(1);

					earned = Singleton<PrideRixSave>.Instance.CurrentScenario.GetHostTapAmount();
					GameObject sudsEarned = Instantiate(_EarnedCurrencyPrefab, Vector3.zero, Quaternion.identity, _ButtonEarnedContainer);
					if(sudsEarned != null)
					{
						sudsEarned.transform.position = _PointerUpPosition;

						EarnedCurrency earnedComponent = sudsEarned.GetComponent<EarnedCurrency>();
						earnedComponent.ShowSudsAndKill(earned, true, _BubbleTarget);
					}



					// A 20% chance per tap plays one of two bubble animations, only while idle and
					// not already bubbling or waking. Callbacks are cleared first so the idle
					// chain does not also fire when it completes.
					if(_State == State.Idle && _MakingBubbles == false && _WakingUp == false && Random.value < 0.2f)
					{
						_MakingBubbles = true;
						bool firstBubbleGen = Random.value < 0.5;
						_ButtonHostSkeleton.AnimationState.SetAnimation(0, firstBubbleGen ? "Bubble_Gen" : "Bubble_Gen2", false);
						ClearHostCallbacks();
						_ButtonHostSkeleton.AnimationState.Complete += CreateBubbleFinished;
					}

					// A new spark starts only after the last one has hidden itself. Removing the
					// handler before adding it keeps a single subscription.
					if(_TapSpark.gameObject.activeSelf == false)
					{
						_TapSpark.transform.rotation = Quaternion.Euler(Vector3.forward * Random.Range(0f, 360f));
						_TapSpark.transform.position = _PointerUpPosition;
						if(_TapSpark.AnimationState == null)
						{
							_TapSpark.Initialize(false);
						}
						_TapSpark.AnimationState.SetAnimation(0, "animation", false);
						_TapSpark.AnimationState.Complete -= OnSparkComplete;
						_TapSpark.AnimationState.Complete += OnSparkComplete;
						_TapSpark.gameObject.SetActive(true);
					}

					// A full meter starts the reveal. The state becomes ReadyIntro at once, and no
					// case handles it, so taps pay nothing until Ready.
					if(Singleton<PrideRixSave>.Instance.CurrentScenario.TapTimeMeterFillAmount >= 1f)
					{
						RevealingTapTime();
					}
				}
				break;
			case TapTimeState.Ready:
				if(!Singleton<PrideRixSave>.Instance.CurrentScenario.InMiniGame)
				{
					ShowTapTimeIntro();
				}
				break;
			case TapTimeState.Playing:
				// Taps within 20ms of the last accepted one are dropped, and the method returns
				// before OnPressed is raised.
				if(_LastTapTimer > 0f)
				{
					return;
				}

				_LastTapTimer = 0.02f;
				_TapTimePoints.Add(_TapTimeTimer);

				_TapsPerFrame++;

				Quadruple.Quad generatorsPerSecond = Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorsPPS(false, true);
				float tapTimeMultiplier = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.TapTimeData.GetMultiplier(_TPSAmount);
				// Pay per tap is a share of generator income, with a floor of 1: income 500 with
				// PercentOfPPSPerTap 0.02 gives 10.
				earned = generatorsPerSecond * Singleton<PrideRixSave>.Instance.CurrentScenario.Data.TapTimeData.PercentOfPPSPerTap;
				if(earned < 1L)
				{
					earned = 1;
				}

				GameObject bathBomb = Instantiate(_BathBombsPrefab, Vector3.zero, Quaternion.identity, _ButtonEarnedContainer);
				if(bathBomb != null)
				{
					bathBomb.transform.position = _PointerUpPosition;
					BathBombView view = bathBomb.GetComponent<BathBombView>();
					if(view != null)
					{
						// The cast binds before the multiply, so a multiplier of 2.5 passes 2 * 3
						// = 6.
						view.SetupBomb(earned / 3, (int)tapTimeMultiplier * 3, _MinigameCounter);
						view.OnExplode += BombExploded;
					}
				}

				// Random.Range with ints excludes the upper bound, so one of FireworkLaunch1 to
				// FireworkLaunch5 is picked.
				Singleton<SFXController>.Instance.PlayOneShot("TapTime", "FireworkLaunch" + Random.Range(1, 6).ToString());

				if(_TapSpark.gameObject.activeSelf == false)
				{
					_TapSpark.transform.rotation = Quaternion.Euler(Vector3.forward * Random.Range(0f, 360f));
					_TapSpark.transform.position = _PointerUpPosition;
					if(_TapSpark.AnimationState == null)
					{
						_TapSpark.Initialize(false);
					}
					_TapSpark.AnimationState.SetAnimation(0, "animation", false);
					_TapSpark.AnimationState.Complete -= OnSparkComplete;
					_TapSpark.AnimationState.Complete += OnSparkComplete;
					_TapSpark.gameObject.SetActive(true);
				}
				break;
        }

        if(OnPressed != null)
        {
            OnPressed(earned);
        }
    }

    public override void SetActiveGenerator(GeneratorView view)
    {
        base.SetActiveGenerator(view);
    }

    public override void SetToCooldown()
    {
        base.SetToCooldown();

        // The host icon moves under the cooldown container. It is re-shown only in Filling so it
        // stays hidden during a minigame.
        _Icon.transform.SetParent(_CooldownHostContainer);
		_Icon.transform.localPosition = Vector3.zero;
        _ButtonHostSkeleton.gameObject.SetActive(true);
		if(_TapTimeState == TapTimeState.Filling)
		{
			_Icon.SetActive(true);
		}
        ClearHostCallbacks();
        _ButtonHostSkeleton.AnimationState.SetAnimation(0, "Roi_Cool_Down_Sleep", true);
        // Update(0) applies the sleep pose this frame instead of on the next skeleton update.
        _ButtonHostSkeleton.Update(0);

        _CooldownTimerObject.gameObject.SetActive(true);
    }

    public override void SetToDragging()
    {
        base.SetToDragging();

        _Icon.SetActive(false);
        // Picks one of RoiDragOut1 to RoiDragOut4.
        Singleton<SFXController>.Instance.PlayOneShot("Common", "RoiDragOut" + Random.Range(1, 5));
    }

    public override void SetToIdle()
    {
        base.SetToIdle();
        _Icon.transform.SetParent(_NormalHostContainer);
		_Icon.transform.localPosition = Vector3.zero;

        _CooldownTimerObject.gameObject.SetActive(false);

        StartIdling();
    }

    /// <summary>
    /// Plays the UFO drop-off and the host's landing animation together, with the UFO sound 1.15s
    /// in. It waits for DropOffFinished to clear _DroppingOff before hiding the UFO and starting
    /// the idle loop.
    /// </summary>
    public IEnumerator PlayRoiDropOff()
    {
        _UFOSkeleton.gameObject.SetActive(true);
        // The skeleton is initialized on first use if it has no AnimationState yet.
        if(_UFOSkeleton.AnimationState == null)
        {
            _UFOSkeleton.Initialize(false);
        }
        _UFOSkeleton.AnimationState.SetAnimation(0, "Roi_Drop_Off", false);
        _UFOSkeleton.AnimationState.Complete -= DropOffFinished;
        _UFOSkeleton.AnimationState.Complete += DropOffFinished;
        _UFOSkeleton.Update(0);

        _Icon.SetActive(true);
        _ButtonHostSkeleton.gameObject.SetActive(true);
        _ButtonHostSkeleton.AnimationState.SetAnimation(0, "Roi_Dropped_Off", false);
        _ButtonHostSkeleton.Update(0);

        _DroppingOff = true;

        yield return new WaitForSeconds(1.15f);

        Singleton<SFXController>.Instance.PlayOneShot("Common", "UFODrop");

        while(_DroppingOff == true)
        {
            yield return null;
        }

        _UFOSkeleton.gameObject.SetActive(false);

        StartIdling();
    }

    public void HideHost()
    {
        _Icon.SetActive(false);
    }

    public void HandleWakeUpPressed()
    {
		
        // With an ad available, a confirm popup appears and only its Right button plays the video;
        // otherwise an error popup says no ads are available.
        if(_AdDisplayer.AdAvailable == true)
        {
            Singleton<BasicAnswerPopup>.Instance.OpenPopupWithAnswer(Singleton<StringLocalization>.Instance.GetString("string_Wakeup_Title"), 
				Singleton<StringLocalization>.Instance.GetString("string_Wakeup_Body"),
				(AnswerPopup<BasicAnswerPopup>.Button pressed) => {
					if(pressed == AnswerPopup<BasicAnswerPopup>.Button.Right && _AdDisplayer != null)
					{
						_AdDisplayer.ShowVideo();
					}
				},
				"No", "Yes");
        }
        else
        {
            Singleton<ErrorAnswerPopup>.Instance.OpenPopup(
                Singleton<StringLocalization>.Instance.GetString("string_Error_NoAdsAvailableTitle"), 
                Singleton<StringLocalization>.Instance.GetString("string_Error_NoAdsAvailable"),
                Singleton<StringLocalization>.Instance.GetString("string_Generic_OkButton"), null);
        }
    }

    /// <summary>
    /// Resets the bubble flag and restarts the host's idle chain, which IdleAnimationCompleted
    /// keeps looping.
    /// </summary>
    private void StartIdling()
    {
        _MakingBubbles = false;
        _ButtonHostSkeleton.gameObject.SetActive(true);
        ClearHostCallbacks();
        _ButtonHostSkeleton.AnimationState.Complete += IdleAnimationCompleted;
        _ButtonHostSkeleton.AnimationState.SetAnimation(0, "Idle", false);

        _IdlesUntilInterupt = Random.Range(3, 10);
    }

    void OnSparkComplete(TrackEntry trackEntry)
    {
        _TapSpark.AnimationState.Complete -= OnSparkComplete;
        _TapSpark.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each completed Idle counts down. At zero, one of Interrupt_1 to Interrupt_7 plays and the
    /// counter is refilled to 3 to 9.
    /// </summary>
    void IdleAnimationCompleted(TrackEntry trackEntry)
    {
        _IdlesUntilInterupt--;
        ClearHostCallbacks();

        if(_IdlesUntilInterupt <= 0)
        {
            _ButtonHostSkeleton.AnimationState.SetAnimation(0, "Interrupt_" + Random.Range(1, 8), false);
            _ButtonHostSkeleton.AnimationState.Complete += IdleAnimationCompleted;

            _IdlesUntilInterupt = Random.Range(3, 10);
        }
        else
        {
            _ButtonHostSkeleton.AnimationState.SetAnimation(0, "Idle", false);
            _ButtonHostSkeleton.AnimationState.Complete += IdleAnimationCompleted;
        }
    }

    /// <summary>
    /// First wake half done: the icon goes back under the normal container before the second half
    /// plays.
    /// </summary>
    void WakeAnimationCompleted(TrackEntry trackEntry)
    {

        ClearHostCallbacks();

        _Icon.transform.SetParent(_NormalHostContainer);
		_Icon.transform.localPosition = Vector3.zero;

        _ButtonHostSkeleton.AnimationState.SetAnimation(0, "Roi_Cool_Down_Wake_Up_Half_2", false);
        _ButtonHostSkeleton.Update(0);
        _ButtonHostSkeleton.AnimationState.Complete += WakeAnimation2Completed;
    }

    /// <summary>
    /// Second wake half done: waking ends and the idle loop resumes.
    /// </summary>
    void WakeAnimation2Completed(TrackEntry trackEntry)
    {
        _WakingUp = false;

        ClearHostCallbacks();

        StartIdling();
    }

    void CreateBubbleFinished(TrackEntry trackEntry)
    {
        _MakingBubbles = false;
        _ButtonHostSkeleton.AnimationState.Complete -= CreateBubbleFinished;
        StartIdling();
    }

    protected override void ChangeState(State newState)
    {
        base.ChangeState(newState);
    }

    /// <summary>
    /// Ends the wait loop in PlayRoiDropOff and detaches itself from the UFO skeleton.
    /// </summary>
    void DropOffFinished(TrackEntry trackEntry)
    {
        _DroppingOff = false;
        _UFOSkeleton.AnimationState.Complete -= DropOffFinished;
    }

	private void RevealingTapTime()
	{
		_TapTimeState = TapTimeState.ReadyIntro;

		StartCoroutine(RevealingTapTimeInternal());
	}

	/// <summary>
	/// The light swirl grows from 0.01 to 1.5 and settles at 0.6 scale over 1s in total; only then
	/// do taps start the intro.
	/// </summary>
	private IEnumerator RevealingTapTimeInternal()
	{
		_FillMeter.SetReadyToActivate(true);
		_LightSwirl.gameObject.SetActive(true);
		_LightSwirl.transform.localScale = Vector3.one * 0.01f;
		Tweener tween = _LightSwirl.transform.DOScale(1.5f, 0.5f).SetEase(Ease.Linear);
		yield return tween.WaitForCompletion();
		tween = _LightSwirl.transform.DOScale(0.6f, 0.5f).SetEase(Ease.Linear);
		yield return tween.WaitForCompletion();

		_TapTimeState = TapTimeState.Ready;
	}

	private void ShowTapTimeIntro()
	{
		_TapTimeState = TapTimeState.PlayingIntro;

		StartCoroutine(ShowTapTimeIntroInternal());
	}

	/// <summary>
	/// InMiniGame blocks meter taps and dragging for the whole intro and round. At 3.1s into the
	/// wipe the normal UI is swapped for the minigame UI, and the round starts only once the wipe
	/// completes.
	/// </summary>
	private IEnumerator ShowTapTimeIntroInternal()
	{
		_TapTimeFullScreenIntro.gameObject.SetActive(true);
		Singleton<PrideRixSave>.Instance.CurrentScenario.InMiniGame = true;

		_DragContainer.CanDrag = false;

		TrackEntry entry = _TapTimeFullScreenIntro.AnimationState.SetAnimation(0, "Bath_Bombs_Away_Transition_Wipe", false);
		_TapTimeFullScreenIntro.Update(0f);

		yield return new WaitForSeconds(1f);
		Singleton<SFXController>.Instance.PlayOneShot("RoiVO", "BathBombsAway");
		yield return new WaitForSeconds(2.1f);

		_Speedometer.ShowMeter(true);
		_Speedometer.SetFill(Singleton<PrideRixSave>.Instance.CurrentScenario.Data.TapTimeData.Sections[0].Multiplier, 
			0f, 
			Singleton<PrideRixSave>.Instance.CurrentScenario.Data.TapTimeData.Sections[0].Color);
		SetTapTimeTimerFill(1f);

		_FillMeter.EnableShaking(false);
		_LightSwirl.gameObject.SetActive(false);

		_Icon.SetActive(false);
		_CooldownTimerObject.SetActive(false);
		_TapTimeBG.SetActive(true);
		_TapTimeTimerObject.SetActive(true);

		_MinigameCounter.ShowCounter();

		_ScenarioView.ShowExtraButtons(false);
		_ScenarioView.ClearFlybys();

		ChangeButtonColors(true);

		_TapTimeLiquidFill.SetActive(true);

		while(!entry.IsComplete)
		{
			yield return null;
		}

		_TapTimeFullScreenIntro.gameObject.SetActive(false);
		StartTapTime();
	}

	private void StartTapTime()
	{
		// Multi-touch is turned on so several fingers can tap at once; StopTapTime turns it off
		// again.
		Input.multiTouchEnabled = true;

		_TapTimeState = TapTimeState.Playing;
		_TapTimeTimer = 0f;
		_TPSUpdateTime = 0.1f;
		_TPSAmount = 0f;
		_TapsPerFrame = 0f;
		_TapTimePoints.Clear();
		_MaxTapTimeLevel = 0;
	}

	private void StopTapTime()
	{
		// The meter resets and the state is Filling at once, but InMiniGame stays true until the
		// outro ends, so taps still pay nothing until then.
		Singleton<PrideRixSave>.Instance.CurrentScenario.ResetTapTimeMeter();
		_TapTimeState = TapTimeState.Filling;
		Input.multiTouchEnabled = false;
		StartCoroutine(ShowTapTimeOutroInternal());
	}

	/// <summary>
	/// At 0.6s the minigame UI is swapped back and the icon is shown unless the host is in use. The
	/// voice plays at 1.0s and the counter grants its reward at 4.1s. After the wipe, dragging is
	/// re-enabled only when idle, and the minigame flag is cleared.
	/// </summary>
	private IEnumerator ShowTapTimeOutroInternal()
	{
		_TapTimeFullScreenIntro.gameObject.SetActive(true);

		TrackEntry entry = _TapTimeFullScreenIntro.AnimationState.SetAnimation(0, "Guav_Tastic_Transition_Wipe", false);
		_TapTimeFullScreenIntro.Update(0f);

		yield return new WaitForSeconds(0.6f);

		_Speedometer.ShowMeter(false);

		_FillMeter.EnableShaking(true);

		_TapTimeBG.SetActive(false);
		_TapTimeTimerObject.SetActive(false);
		_FillMeter.SetReadyToActivate(false);

		_Icon.SetActive(_State != State.InUse);
		_CooldownTimerObject.SetActive(_State == State.Cooldown);

		ChangeButtonColors(false);

		_TapTimeLiquidFill.SetActive(false);

		_ScenarioView.ShowExtraButtons(true);

		yield return new WaitForSeconds(0.4f);

		Singleton<SFXController>.Instance.PlayOneShot("RoiVO", "Guavatastic");
		yield return new WaitForSeconds(3.1f);

		_MinigameCounter.CloseCounterAndGrantReward();

		while(!entry.IsComplete)
		{
			yield return null;
		}

		_TapTimeFullScreenIntro.gameObject.SetActive(false);

		_DragContainer.CanDrag = _State == State.Idle;
		Singleton<PrideRixSave>.Instance.CurrentScenario.InMiniGame = false;
	}

	/// <summary>
	/// The first second returns the raw tap count: 3 taps by 0.5s gives 3. Up to 3s it gives the
	/// average over elapsed time. After that it counts taps in the last 3s from the newest one
	/// back: at 5s, 12 taps at or after 2s gives 4.
	/// </summary>
	private float GetTapsPerSecond()
	{
		if(_TapTimeTimer < 1f)
		{
			return _TapTimePoints.Count;
		}
		else if(_TapTimeTimer < 3f)
		{
			return _TapTimePoints.Count / _TapTimeTimer;
		}
		else
		{
			float startTime = _TapTimeTimer - 3f;
			float taps = 0;
			for(int i = _TapTimePoints.Count - 1; i >= 0; i--)
			{
				if(_TapTimePoints[i] < startTime)
				{
					break;
				}
				taps++;
			}
			return taps / 3f;
		}
	}

	private void BombExploded(BathBombView bathbomb)
	{
		// Each bomb's handler is removed after it fires, then the camera shakes once per
		// explosion.
		bathbomb.OnExplode -= BombExploded;
		_CameraAnimator.ShakeCamera();
	}

	private IEnumerator PlaySoundsForTapTimeLevel(int index)
	{
		// Plays Multiplier{index} and then Encouragement{index} 0.3s later.
		Singleton<SFXController>.Instance.PlayOneShot("TapTime", "Multiplier" + index.ToString());
		yield return new WaitForSeconds(0.3f);
		Singleton<SFXController>.Instance.PlayOneShot("TapTime", "Encouragement" + index.ToString());
	}

    private void WakeUp()
    {
        _WakingUp = true;

        // This calls the base SetToIdle, not this class's override, so the icon stays put and the
        // idle loop waits until both wake halves finish.
        base.SetToIdle();
        _CooldownTimerObject.gameObject.SetActive(false);

        ClearHostCallbacks();

        _ButtonHostSkeleton.AnimationState.SetAnimation(0, "Roi_Cool_Down_Wake_Up_Half_1", false);
        _ButtonHostSkeleton.Update(0);

        _ButtonHostSkeleton.AnimationState.Complete += WakeAnimationCompleted;
    }

    /// <summary>
    /// Removes all four host Complete handlers; removing one that is not attached does nothing.
    /// </summary>
    private void ClearHostCallbacks()
    {
        _ButtonHostSkeleton.AnimationState.Complete -= CreateBubbleFinished;
        _ButtonHostSkeleton.AnimationState.Complete -= IdleAnimationCompleted;
        _ButtonHostSkeleton.AnimationState.Complete -= WakeAnimationCompleted;
        _ButtonHostSkeleton.AnimationState.Complete -= WakeAnimation2Completed;
    }

    private IEnumerator PlayBubbleCollectSound(bool first)
    {
        // The first sound waits 1s and the second waits 0.4s.
        yield return new WaitForSeconds(first ? 1f : 0.4f);
        Singleton<SFXController>.Instance.PlayOneShot("Common", first ? "BubbleGenerationInterupt1" : "BubbleGenerationInterupt2");
    }

    /// <summary>
    /// Reapplies the idle or cooldown setup after an outfit change so the host shows the matching
    /// animation again.
    /// </summary>
    void OutfitChanged()
    {
        if (Data != null)
        {
            if (_State == State.Idle)
            {
                SetToIdle();
            }
            else if (_State == State.Cooldown)
            {
                SetToCooldown();
            }
        }
    }

    private void HandleRewardedAdComplete(AdDisplayer displayer, Dictionary<string, float> rewardedInfo)
	{
        // Watching the ad during cooldown sets the host's expiry time to zero.
        if(Singleton<PrideRixSave>.Instance.CurrentScenario.HostDrag.Target == "cooldown")
        {
            Singleton<PrideRixSave>.Instance.CurrentScenario.HostDrag.ExpiryTime = 0;
        }
	}
	private void HandleAdWillClose(AdDisplayer displayer)
	{

	}
	private void HandleAdFailedToDisplay(AdDisplayer displayer)
	{

	}

	/// <summary>
	/// Puts the wave image at the fill edge and blends the fill colour across _TimerTweenColors,
	/// which needs at least two entries. With 3 colours the segment is 0.5: fill 0.75 gives index 2
	/// and a 0.5 blend of colours 1 and 2. Fill 0 is clamped to index 1 and gives colour 0.
	/// </summary>
	private void SetTapTimeTimerFill(float fillAmount)
	{
		RectTransform fillRect = _TimerFillImage.rectTransform;
		Vector2 pos = _TimerWaveImage.anchoredPosition;
		pos.x = fillRect.rect.width * fillAmount;
		_TimerWaveImage.anchoredPosition = pos;

		_TimerFillImage.fillAmount = fillAmount;

		float steps = _TimerTweenColors.Length - 1;
		float segment = 1f / steps;

		int index = Mathf.CeilToInt(fillAmount / segment);
		if(index == 0) { index = 1; }
		else if(index >= _TimerTweenColors.Length) { index = _TimerTweenColors.Length - 1; }

		Color current = _TimerTweenColors[index - 1];
		Color next = _TimerTweenColors[index];

		float lerpV = (fillAmount - ((index - 1) * segment)) / segment;

		Color fillColor = new Color(current.r + ((next.r - current.r) * lerpV),
									current.g + ((next.g - current.g) * lerpV),
									current.b + ((next.b - current.b) * lerpV),
									1f);

		_TimerFillImage.color = fillColor;
	}

	private void ChangeButtonColors(bool tapTime)
	{
		for(int i = 0; i < _TapTimeChanges.Length; i++)
		{
			// Switches each listed image between its normal and minigame colour.
			_TapTimeChanges[i].Sprite.color = tapTime ? _TapTimeChanges[i].TapTimeColor : _TapTimeChanges[i].NormalColor;
		}
	}

	[System.Serializable]
	private class TapTimeColorChange
	{
		public Image Sprite;
		public Color NormalColor = Color.white;
		public Color TapTimeColor = Color.white;
	}
}
