/*
 * Runs the floating reward bubbles over a scenario view: a timed loop spawns normal bubbles that
 * drift across the screen, and dropping a host onto a generator sets off a radial burst of reward
 * orbs as a mini game. Update starts SpawnDelayed whenever CanSpawn is true, while LateUpdate
 * advances the shared spawn timer; a host drop records a burst point that Update turns into
 * HandleBubbleBurst, and ResetBurst then plays the closing wipe and clears InMiniGame. Each
 * spawned view is tracked in _RewardViews, picks its reward by weighted chance, subscribes to
 * OnPaused and gets an end tween that depends on its reward ID. An AdDisplayer is wired to bubbles
 * that ask for a video.
 */
using JalraTra.Core.Common;
using DG.Tweening;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages all pop fly bys and their reward displays
/// </summary>
public class FlyByView : MonoBehaviour
{
	/// <summary>
	/// Backing field for Paused; Pause writes it directly so it can also raise OnPaused.
	/// </summary>
	private bool _Paused = false;
	/// <summary>
	/// Seconds counted by LateUpdate while a spawn is pending and the view is not paused;
	/// SpawnDelayed compares it with _SpawnDelay and resets both after each attempt.
	/// </summary>
	private float _ElapsedSpawnDelayTime = 0;
	private float _SpawnDelay = 0;
	/// <summary>
	/// Set true when Update starts a burst and false by ResetBurst once the burst duration has
	/// passed.
	/// </summary>
	private bool _IsBursting = false;
	/// <summary>
	/// Value of InMiniGame at the end of the last unpaused Update, so the switch from false to true
	/// is handled once.
	/// </summary>
	private bool _WasInMiniGame = false;

    public delegate void OnPauseDelegate(bool result);

    public event OnPauseDelegate OnPaused;

    [SerializeField]
	private ScenarioView _Scenario;
	[SerializeField]
	private RectTransform _Rect;
    [SerializeField]
    private GameObject _BubbleBurstPointGradientOverlay;
    [SerializeField]
    private Transform _EarnedCurrencyTrans;
    [SerializeField]
    private Transform _DuckDisplayTrans;
    [SerializeField]
    private Transform _InventoryDisplayTrans;
    [SerializeField]
    private Transform _GuestDisplayTrans;
    [SerializeField]
    private MiniGameCurrencyCounter _MinigameCounter;
    [SerializeField]
    private SkeletonGraphic _FullScreenEffect;
    [SerializeField]
    private AdDisplayer _AdDisplayer;

    /// <summary>
    /// Every live normal and burst bubble; Update refreshes and prunes it, and ResetBurst waits for
    /// it to empty.
    /// </summary>
    private List<FlyByRewardView> _RewardViews = new List<FlyByRewardView>();

	private int _BubbleBurstSFXCounter = 0;

    /// <summary>
    /// The bubble whose ad is currently being shown; only one is held, so a second request replaces
    /// the first.
    /// </summary>
    private FlyByRewardView _AdBubble;

	/// <summary>
	/// False means a host was dropped and a burst is waiting to start in Update.
	/// </summary>
	private bool _CanBurst = true;

	/// <summary>
	/// Screen point of the generator the host was dropped on, captured by HandleHostDropped.
	/// </summary>
	private Vector3 _BurstPosition = Vector3.zero;

	/// <summary>
	/// Bubbles are shown only while nothing is paused, no popup is open and no generator has focus.
	/// </summary>
	public bool CanSetVisible { get { return !Paused && PopupManager.Instance.ActivePopup == null && !_Scenario.GeneratorFocused; } }
	/// <summary>
	/// A MaximumOnScreen of zero or less means no cap.
	/// </summary>
	public bool NotAtMaxRewardsOnScreen { get { return _RewardViews.Count < CurrentScenario.Data.FlybyData.MaximumOnScreen || CurrentScenario.Data.FlybyData.MaximumOnScreen <= 0; } }
	/// <summary>
	/// True when no spawn is pending; Update starts SpawnDelayed on true, which sets it false until
	/// that spawn attempt ends.
	/// </summary>
	public bool CanSpawn { get; private set; }
	public bool Paused { get { return _Paused; } private set { _Paused = value; } }
    public bool FlybysEnabled { get { return CurrentScenario.FlybysEnabled; } }
	public bool BubbleBurstEnabled { get; private set; }
    public ScenarioInstance CurrentScenario { get { return PrideRixSave.Instance.CurrentScenario; } }

    public void Start()
	{
        // Bursts start enabled; EnableBubbleBurst can turn them off now or after a delay.
        BubbleBurstEnabled = true;

        if (_Scenario != null)
            _Scenario.OnHostDropped += HandleHostDropped;
        _AdDisplayer.OnAdFailedToDisplay += HandleAdFailedToDisplay;
        _AdDisplayer.OnAdWillClose += HandleAdWillClose;
        _AdDisplayer.OnRewardedAdComplete += HandleRewardedAdComplete;

        // Run only sets CanSpawn, so the first spawn starts on the next Update.
        Run();
	}

	public void Update()
	{
		if (!Paused)
		{
			// A recorded host drop waits here until bursts are enabled and the tub entry has
			// finished playing, then fires once because _CanBurst is set back to true.
			if (BubbleBurstEnabled && !_CanBurst && !_Scenario.IsPlayingTubEntry)
			{
				_CanBurst = true;
				_IsBursting = true;
				// The host drag stays active for UseTime from now; ResetBurst later replaces this
				// expiry with the cooldown.
				PrideRixSave.Instance.CurrentScenario.HostDrag.ExpiryTime = PrideRixSave.Instance.CurrentTime + PrideRixSave.Instance.CurrentScenario.HostDrag.UseTime;
                HandleBubbleBurst(_BurstPosition, PrideRixSave.Instance.CurrentScenario.Data.FlybyData, 0, 360, false, true, PrideRixSave.Instance.CurrentScenario.PermanentHostGeneratorMultiplier * PrideRixSave.Instance.CurrentScenario.HostDrag.UseMultiplier);
			}
			//Refresh the rewards, then remove completed or destroyed orbs from the list
			foreach (FlyByRewardView view in _RewardViews)
			{
				if (view != null)
				{
					view.SetVisible(CanSetVisible);
					view.RefreshView();
				}
			}

			// Drops views marked for destroy, and normal bubbles once flybys are turned off; burst
			// orbs stay while flybys are off.
			_RewardViews.RemoveAll(item => item.MarkedForDestroy || (!FlybysEnabled && item.Type == FlyByRewardView.BubbleType.Normal));

			//If we can spawn another reward, wait this is pretending to be an update loop
			if (CanSpawn && FlybysEnabled)
			{
				// SpawnDelayed clears CanSpawn straight away, so only one spawn coroutine runs at
				// a time.
				StartCoroutine(SpawnDelayed());
			}

            // Remove normal fly bys if in minigame
            if (!_WasInMiniGame && PrideRixSave.Instance.CurrentScenario.InMiniGame)
            {
                // Runs after any HandleBubbleBurst in this same Update, and each BurstDelayed
                // waits before adding its orb, so this clears the normal bubbles without touching
                // the new burst orbs.
                RemoveCurrentFlybys();
            }

            _WasInMiniGame = PrideRixSave.Instance.CurrentScenario.InMiniGame;
        }
	}

	public void LateUpdate()
	{
		// The spawn timer runs only while a spawn is pending and the view is not paused, so paused
		// time does not count toward the delay.
		if (!CanSpawn && !_Paused)//Ok a real update loop
		{
			_ElapsedSpawnDelayTime += UnityEngine.Time.deltaTime;
		}
	}

    /// <summary>
    /// With useDelay the change happens after delay seconds, cast to float; otherwise it takes
    /// effect at once.
    /// </summary>
    public void EnableBubbleBurst(bool enable, bool useDelay, double delay)
    {
        if (useDelay)
        {
            StartCoroutine(DelayEnableBubbleBurst(enable, delay));
        }
        else
        {
            BubbleBurstEnabled = enable;
        }
    }

    /// <summary>
    /// Starts the reward creation loop
    /// </summary>
    public void Run()
	{
		CanSpawn = true;
	}

	/// <summary>
	/// Stops the reward creation loop
	/// </summary>
	public void Stop()
	{
		// Stops spawn, burst and reset coroutines alike; if a spawn was waiting, CanSpawn stays
		// false and no new spawn starts until Run.
		StopAllCoroutines();
	}

	public void Pause(bool pause)
	{
		// Each subscribed bubble's HandlePause gets the new state through OnPaused.
		_Paused = pause;
		if (OnPaused != null)
		{
			OnPaused(pause);
		}
	}

	public void HandleHostDropped(string id, GeneratorView generator)
	{
		// The generator's world point is turned into a screen point here, because burst orbs are
		// placed by that position.
		_BurstPosition = Camera.main.WorldToScreenPoint(generator.BubbleBurstPoint);
		_CanBurst = false;
	}

	/// <summary>
	/// Spreads the orbs over the arc from minDeg to maxDeg in layers of equal width and staggers
	/// their start times evenly over TotalBurstDuration. Example: 20 orbs over 360 degrees give
	/// floor(log2 20) = 4 layers, 5 orbs per layer and 90 degrees per layer; an orb in layer 2 gets
	/// an angle of 180 plus a random 0 to 90, and with a 4 second duration orb k starts after 0.2 *
	/// k seconds.
	/// </summary>
	public void HandleBubbleBurst(Vector2 screenCoords, FlybyDataList flybyData, float minDeg = 0, float maxDeg = 360, bool allowScrolling = false, bool resetHost = true, double sudsMultiplier = 1)
	{
        // Marking the mini game here pauses normal spawning in SpawnDelayed and makes the next
        // Update clear existing normal bubbles.
        PrideRixSave.Instance.CurrentScenario.InMiniGame = true;
        _BubbleBurstPointGradientOverlay.SetActive(true);
		float lengthDeg = maxDeg - minDeg;
		int numberOfOrbs = flybyData.BurstNumberOfSpawns;
		float totalDuration = flybyData.TotalBurstDuration;

		float offset = UnityEngine.Random.Range(minDeg, maxDeg);

		 //Make floating lines of orbs
		int layers = Mathf.FloorToInt(Mathf.Log(numberOfOrbs, 2));
		// One orb gives log2 = 0 layers, so at least one layer is used.
		layers = layers <= 0 ? 1 : layers;
		// Integer division; orbs beyond layers * orbsPerLayer go on a later pass through the while
		// loop, where layers that are already full are used again for one orb each.
		int orbsPerLayer = numberOfOrbs / layers;
		float degreesPerLayer = lengthDeg / layers;
		Dictionary<int, int> layerCounter = new Dictionary<int, int>();
		List<int> shuffledLayers = new List<int>();
		for (int i = 0; i < layers; i++)
		{
			layerCounter.Add(i, 0);
		}

		int spawns = 0;

		_MinigameCounter.ShowCounter();
		while (spawns < numberOfOrbs)
		{
			// Each pass refills the candidate list with every layer, including ones already full.
			shuffledLayers.AddRange(layerCounter.Keys);

			//This makes sure layers look largely chaotic while still being evenly spread
			for (int i = 0; i < shuffledLayers.Count; i++)
			{
				int temp = shuffledLayers[i];
				// Fisher-Yates shuffle of the candidate layers for this pass.
				int randomIndex = UnityEngine.Random.Range(i, shuffledLayers.Count);
				shuffledLayers[i] = shuffledLayers[randomIndex];
				shuffledLayers[randomIndex] = temp;
			}

			for (int i = spawns; i < numberOfOrbs && shuffledLayers.Count > 0; i++)
			{
				// i starts at spawns, so the modulo picks the starting candidate on later passes.
				int currentLayer = shuffledLayers[i % shuffledLayers.Count];
				// The delay uses spawns before its increment, so the first orb has a delay of
				// zero.
				StartCoroutine(BurstDelayed(flybyData, screenCoords, (totalDuration / numberOfOrbs * spawns), minDeg + (currentLayer * degreesPerLayer) + UnityEngine.Random.Range(0, degreesPerLayer), sudsMultiplier));
				layerCounter[currentLayer]++;

				//Remove layer if max number on layer reached
				if (layerCounter[currentLayer] >= orbsPerLayer)
				{
					// A full layer leaves the candidate list; when the list empties the inner loop
					// ends and the while loop starts another pass.
					shuffledLayers.RemoveAt(i % shuffledLayers.Count);
				}

				spawns++;
			}
		}
		// ResetBurst closes the mini game after the whole stagger window has passed.
		StartCoroutine(ResetBurst(totalDuration, resetHost));
	}

	private IEnumerator DelayEnableBubbleBurst(bool enable, double delay)
	{
		yield return new WaitForSeconds((float)delay);
		BubbleBurstEnabled = enable;
	}

	private IEnumerator ResetBurst(float time, bool resetHost)
	{
		yield return new WaitForSeconds(time);
		_IsBursting = false;
		if (resetHost)
		{
			// When the burst came from a host drop, the drag goes onto cooldown counted from the
			// end of the burst.
			_Scenario.CurrentScenario.HostDrag.ExpiryTime = PrideRixSave.Instance.CurrentTime + _Scenario.CurrentScenario.GetDragBonusCooldownTime();
			_Scenario.CurrentScenario.HostDrag.Target = "cooldown";
		}

		//Allow scrolling
		_Scenario.CanScroll = true;

        //Disable background gradient
        _BubbleBurstPointGradientOverlay.SetActive(false);

        // The wipe waits until every bubble, burst orbs included, has left _RewardViews.
        while (_RewardViews.Count > 0) {
            yield return null;
        }

        _FullScreenEffect.gameObject.SetActive(true);
        // resetHost picks the wipe animation and, below, the matching voice line.
        var entry = _FullScreenEffect.AnimationState.SetAnimation(0, (resetHost) ? "Scrub_A_Dub_Transition_Wipe" : "Good_Boy_Transition_Wipe", false);
        // Updating with zero time applies the first frame of the new animation before it is shown.
        _FullScreenEffect.Update(0);
        yield return new WaitForSeconds(1f);

        SFXController.Instance.PlayOneShot("HostVO", (resetHost) ? "ScrubADub" : "GoodBoy");
        _Scenario.ShowBottomBar();
        yield return new WaitForSeconds(3.1f);

        // The counter grants its reward 4.1 seconds into the wipe, before the animation is waited
        // on to finish.
        _MinigameCounter.CloseCounterAndGrantReward();

        while (!entry.IsComplete) {
            yield return null;
        }
        _FullScreenEffect.gameObject.SetActive(false);
        // Clearing the flag lets SpawnDelayed resume its wait for the next normal bubble.
        PrideRixSave.Instance.CurrentScenario.InMiniGame = false;

    }

    private IEnumerator BurstDelayed(FlybyDataList flybyData, Vector3 screenCoords, float delay, float rotation, double sudsMultiplier)
	{
        yield return new WaitForSeconds(delay);

        #region tween initialization
        // Each orb is created only after its stagger delay, so orbs appear in sequence.
        FlyByRewardView reward = Instantiate(flybyData.RewardPrefab, _Rect.transform, false);
		reward.transform.SetAsLastSibling();

		float burstDelta = flybyData.BurstDelta;
		float startSpeed = burstDelta;
		float endSpeed = flybyData.BubbleBurstFinalSpeed;

		reward.transform.position = screenCoords;
		// Orbs start at quarter scale on the burst point.
		reward.transform.localScale = new Vector3(0.25f, 0.25f, 1);
		reward.transform.localRotation = Quaternion.identity;
		// An orb whose bounds miss the spawn rect is destroyed at once and never tracked.
		if (!RewardIsOnScreen(reward))
		{
			Destroy(reward.gameObject);
			yield break;
		}

		FlybyDataObject[] flybyTables = flybyData.BurstTables;
		// Stays as an empty object if no burst table is picked, for example when the table array
		// is empty.
		FlybyDataObject data = ScriptableObject.CreateInstance<FlybyDataObject>();

		float totalChance = 0;
		for (int i = 0; i < flybyTables.Length; i++)
		{
			totalChance += flybyTables[i].Chance;
		}

		// Weighted pick. Example: chances 2, 3 and 5 with a roll of 6 skip the first table
		// (running total 2), skip the second (total 5) and pick the third because 5 + 5 >= 6.
		float random = UnityEngine.Random.Range(0, totalChance);

		float currentChance = 0;
		for (int i = 0; i < flybyTables.Length; i++)
		{
			if (currentChance + flybyTables[i].Chance >= random)
			{
				data = flybyTables[i];
				break;
			}
			else
			{
				currentChance += flybyTables[i].Chance;
			}
		}

		// Speeds are percentages of the screen: a BurstDelta of 50 on a 1080 pixel wide screen
		// gives 540. Burst orbs get no vertical wave, so amplitude, frequency and padding are
		// zero.
		reward.SetData(data, FlyByRewardView.BubbleType.Burst,
		_Scenario, CanSetVisible, 0, 0, 0, 0, RewardIsOnScreen, Camera.main.pixelWidth * (startSpeed / 100),
		Camera.main.pixelHeight * (endSpeed / 100), CurrentScenario.Data.FlybyData.PhaseOffScreenDuration, rotation, flybyData.BurstEaseTime, _EarnedCurrencyTrans, sudsMultiplier);

		reward.NotifyReward += HandleCashRewardAdditional;
		reward.NotifyDestroy += HandlePopRewardAdditional;

        reward.SetMinigameCounter(_MinigameCounter);
		// Removed again in HandlePopRewardAdditional before the view is destroyed.
		OnPaused += reward.HandlePause;

		Sequence endTweenSequence = DOTween.Sequence();
		// The end tween depends on the reward ID, compared in lower case. Suds shrink away and
		// destroy themselves; other known rewards grow to 1.5, fade in their quantity and fly to
		// their display while shrinking; any other ID gets an empty sequence.
		switch (reward.Loot.RewardID.ToLower())
		{
			case "suds":
				endTweenSequence.Append(reward.transform.DOScale(0, flybyData.EndTweenDuration / 2).SetEase(Ease.OutBack)).
					OnComplete(() =>
					{
						reward.DestroyReward();
					});
				break;

            case "oogi":
            case "snorkel":
				endTweenSequence.Append(reward.transform.DOScale(1.5f, 0.5f).SetEase(Ease.OutElastic));
				endTweenSequence.Join(reward._QuantityText.DOFade(1.0f, 0.5f).SetEase(Ease.OutElastic));
				endTweenSequence.Append(reward.transform.DOMove(_GuestDisplayTrans.position, flybyData.EndTweenDuration / 2).SetEase(Ease.OutQuad));
				endTweenSequence.Join(reward.transform.DOScale(0, flybyData.EndTweenDuration / 2).SetEase(Ease.InCubic));
                break;

            case "ducks":
                endTweenSequence.Append(reward.transform.DOScale(1.5f, 0.5f).SetEase(Ease.OutElastic));
				endTweenSequence.Join(reward._QuantityText.DOFade(1.0f, 0.5f).SetEase(Ease.OutElastic));
				endTweenSequence.Append(reward.transform.DOMove(_DuckDisplayTrans.position, flybyData.EndTweenDuration / 2).SetEase(Ease.OutQuad));
				endTweenSequence.Join(reward.transform.DOScale(0, flybyData.EndTweenDuration / 2).SetEase(Ease.InCubic));
				break;

			case "superbox":
			case "goodbox":
			case "greatbox":
			case "basicbox":
                endTweenSequence.Append(reward.transform.DOScale(1.5f, 0.5f).SetEase(Ease.OutElastic));
				endTweenSequence.Join(reward._QuantityText.DOFade(1.0f, 0.5f).SetEase(Ease.OutElastic));
				endTweenSequence.Append(reward.transform.DOMove(_InventoryDisplayTrans.position, flybyData.EndTweenDuration / 2).SetEase(Ease.OutQuad));
				endTweenSequence.Join(reward.transform.DOScale(0, flybyData.EndTweenDuration / 2).SetEase(Ease.InCubic));
				break;
                
		}

		reward.PushEndTween(endTweenSequence, "default");
        #endregion tween init
        _RewardViews.Add(reward);
	}


	private IEnumerator SpawnDelayed()
	{
		// Blocks Update from starting another spawn until this attempt finishes.
		CanSpawn = false;

		FlybyDataList flybyData = CurrentScenario.Data.FlybyData;

		// Runs once, because CanSpawn is set true at the end of the body.
		while (!CanSpawn)
		{
			_SpawnDelay = UnityEngine.Random.Range(flybyData.MinSpawnTime, flybyData.MaxSpawnTime);
			// The timer only grows while LateUpdate sees a pending spawn and no pause, and the
			// wait goes on through any mini game.
			while (_ElapsedSpawnDelayTime < _SpawnDelay || CurrentScenario.InMiniGame)
				yield return null;

			// If the cap is reached or the view is paused when the delay ends, nothing spawns but
			// the timer still resets.
			if (NotAtMaxRewardsOnScreen && !Paused)
			{
                #region tween initialization
                FlyByRewardView reward = Instantiate(flybyData.RewardPrefab, _Rect, false);
                // A bubble that asks for an ad is routed to ShowAdForReward.
                reward.TryShowAd += ShowAdForReward;
                Rect bounds = RectTransformUtility.PixelAdjustRect((RectTransform)reward.transform, _Scenario.GetComponent<Canvas>());
                //This is the distance that the prefab must travel off screen
                float rewardHorizontalRadius = bounds.width / (100.0f);
                // Padding settings are percentages. Example: TopPadding 10 with a 200 pixel high
                // bubble gives 0.1 - 0.02 = 0.08, and BottomPadding 15 gives 0.15 + 0.02 = 0.17;
                // on a 1920 pixel high screen the start height is then random between 326.4 and
                // 1766.4.
                float rewardVerticalRadius = CurrentScenario.Data.FlybyData.TopPadding / 100.0f - ((bounds.height / 100.0f) / 100.0f);
                float rewardBottomPadding = CurrentScenario.Data.FlybyData.BottomPadding / 100.0f + ((bounds.height / 100.0f) / 100.0f);
                //This is the distance from one side and other side of the pop rect in world units
                float horizontalDistance = (_Rect.rect.size.x + (rewardHorizontalRadius * 2));
                //We want it to take the same amount of time to go from one side to other, so we're lerping at a speed based on width + reward width and height
                float horizontalLerpSpeed = horizontalDistance / flybyData.SecondsOnScreen;
                //We want the phase frequency to change depending on the second the reward reaches, so it looks consistent on any screen
                float verticalLerpSpeed = flybyData.FrequencyMultiplier / flybyData.SecondsOnScreen;
                float verticalAmplitude = flybyData.RelativeAmplitude;

                //We want to randomize which side reward spawns on
                int phase = UnityEngine.Random.Range(0, 2);
                float lowerLimit = rewardBottomPadding * UnityEngine.Camera.main.pixelHeight;
                float upperLimit = UnityEngine.Camera.main.pixelHeight - rewardVerticalRadius * UnityEngine.Camera.main.pixelHeight;
                // Phase 0 starts left of the rect, phase 1 right of it, offset by radius plus
                // width so the bubble begins fully outside; the right side also gets a rotation of
                // 180 below.
                float startHorizontalPosition = (phase <= 0) ? _Rect.rect.min.x - (rewardHorizontalRadius + bounds.width) : _Rect.rect.max.x + (rewardHorizontalRadius + bounds.width);
                float startVerticalPosition = UnityEngine.Random.Range(lowerLimit, upperLimit);
                reward.transform.position = new Vector3(startHorizontalPosition, startVerticalPosition, 0.0f);
                reward.transform.localScale = Vector3.one;
                reward.transform.localRotation = Quaternion.identity;

                FlybyDataObject[] flybyTables = flybyData.Tables;
                FlybyDataObject data = ScriptableObject.CreateInstance<FlybyDataObject>();

                float totalChance = 0;
                
                int numFlyBys = flybyTables.Length;
                // Without an available ad the last table is left out of both the total and the
                // pick.
                if (!_AdDisplayer.AdAvailable) {
                    numFlyBys--;
                }

                for (int i = 0; i < numFlyBys; i++) {
                    totalChance += flybyTables[i].Chance;
                }

                // Same weighted pick as BurstDelayed, over the first numFlyBys tables only.
                float random = UnityEngine.Random.Range(0, totalChance);

                float currentChance = 0;
                
                for (int i = 0; i < numFlyBys; i++)
                {
                    if (currentChance + flybyTables[i].Chance >= random)
                    {
                        data = flybyTables[i];
                        break;
                    }
                    else
                    {
                        currentChance += flybyTables[i].Chance;
                    }
                }

                // Normal bubbles use the same speed for start and end and no ease time, and their
                // multiplier is fixed at 1.
                reward.SetData(data, FlyByRewardView.BubbleType.Normal, 
                               _Scenario, CanSetVisible, verticalAmplitude, verticalLerpSpeed, 
                               rewardVerticalRadius, rewardBottomPadding, RewardIsOnScreen, horizontalLerpSpeed, horizontalLerpSpeed, CurrentScenario.Data.FlybyData.PhaseOffScreenDuration, (phase > 0) ? 180 : 0,
                               0, _EarnedCurrencyTrans, 1);

                //Notify the spawner when the reward is reached 
                reward.NotifyReward += HandleCashRewardAdditional;
                //Notify the spawner when the reward is popped or no longer on screen
                reward.NotifyDestroy += HandlePopRewardAdditional;

                OnPaused += reward.HandlePause;

                Sequence endTweenSequence = DOTween.Sequence();
                switch (reward.Loot.RewardID.ToLower())
                {
                    case "suds":
                        endTweenSequence.Append(reward.transform.DOScale(0, flybyData.EndTweenDuration / 2).SetEase(Ease.OutBack)).
                            OnComplete(() =>
                            {
                                reward.DestroyReward();
                            });
                        break;

                    case "oogi":
                    case "snorkel":
                        endTweenSequence.Append(reward.transform.DOScale(1.5f, 0.5f).SetEase(Ease.OutElastic));
                        endTweenSequence.Join(reward._QuantityText.DOFade(1.0f, 0.5f).SetEase(Ease.OutElastic));
                        endTweenSequence.Append(reward.transform.DOMove(_GuestDisplayTrans.position, flybyData.EndTweenDuration / 2).SetEase(Ease.OutQuad));
                        endTweenSequence.Join(reward.transform.DOScale(0, flybyData.EndTweenDuration / 2).SetEase(Ease.InCubic));
                        break;

                    case "ducks":
                        endTweenSequence.Append(reward.transform.DOScale(1.5f, 0.5f).SetEase(Ease.OutElastic));
                        endTweenSequence.Join(reward._QuantityText.DOFade(1.0f, 0.5f).SetEase(Ease.OutElastic));
                        endTweenSequence.Append(reward.transform.DOMove(_DuckDisplayTrans.position, flybyData.EndTweenDuration / 2).SetEase(Ease.OutQuad));
                        endTweenSequence.Join(reward.transform.DOScale(0, flybyData.EndTweenDuration / 2).SetEase(Ease.InCubic));
                        break;

                    case "superbox":
                    case "goodbox":
                    case "greatbox":
                    case "basicbox":
                        endTweenSequence.Append(reward.transform.DOScale(1.5f, 0.5f).SetEase(Ease.OutElastic));
                        endTweenSequence.Join(reward._QuantityText.DOFade(1.0f, 0.5f).SetEase(Ease.OutElastic));
                        endTweenSequence.Append(reward.transform.DOMove(_InventoryDisplayTrans.position, flybyData.EndTweenDuration / 2).SetEase(Ease.OutQuad));
                        endTweenSequence.Join(reward.transform.DOScale(0, flybyData.EndTweenDuration / 2).SetEase(Ease.InCubic));
                        break;
                }

                reward.PushEndTween(endTweenSequence, "default");
                #endregion tween init
                _RewardViews.Add(reward);
			}

			// Resetting the timer here means the next delay is counted from the end of this
			// attempt.
			_SpawnDelay = _ElapsedSpawnDelayTime = 0;

			// Update sees this and starts the next SpawnDelayed.
			CanSpawn = true;
		}
	}

	public void RemoveCurrentFlybys()
    {
		// Walks backward while destroying, then empties the list in one call below.
		for(int i = _RewardViews.Count - 1; i >= 0; i--)
        {
			FlyByRewardView view = _RewardViews[i];
			// Kills tweens whose target is the view's GameObject before destroying it.
			DG.Tweening.DOTween.Kill(view.gameObject);
			UnityEngine.GameObject.Destroy(view.gameObject);
        }

		//Erase entire list at once, will not refresh every loop
		_RewardViews.Clear();
    }

	/// <summary>
	/// Builds axis-aligned bounds in world space from the four corners of the bubble and of the
	/// spawn rect, with z at zero for both, and reports whether they overlap. Bubbles therefore
	/// count as on screen while any part of them touches the rect.
	/// </summary>
	private bool RewardIsOnScreen(FlyByRewardView view)
	{
		//Check if the flyby is on screen
		Vector3[] flybyCorners = new Vector3[4];
		view.GetComponent<RectTransform>().GetWorldCorners(flybyCorners);

		float maxY = Mathf.Max(flybyCorners[0].y, flybyCorners[1].y, flybyCorners[2].y, flybyCorners[3].y);
		float minY = Mathf.Min(flybyCorners[0].y, flybyCorners[1].y, flybyCorners[2].y, flybyCorners[3].y);
		float maxX = Mathf.Max(flybyCorners[0].x, flybyCorners[1].x, flybyCorners[2].x, flybyCorners[3].x);
		float minX = Mathf.Min(flybyCorners[0].x, flybyCorners[1].x, flybyCorners[2].x, flybyCorners[3].x);
		Bounds flybyBounds = new Bounds();
		flybyBounds.SetMinMax(new Vector3(minX, minY), new Vector3(maxX, maxY));

		//Now check the rect we use to spawn with
		_Rect.GetComponent<RectTransform>().GetWorldCorners(flybyCorners);

		maxY = Mathf.Max(flybyCorners[0].y, flybyCorners[1].y, flybyCorners[2].y, flybyCorners[3].y);
		minY = Mathf.Min(flybyCorners[0].y, flybyCorners[1].y, flybyCorners[2].y, flybyCorners[3].y);
		maxX = Mathf.Max(flybyCorners[0].x, flybyCorners[1].x, flybyCorners[2].x, flybyCorners[3].x);
		minX = Mathf.Min(flybyCorners[0].x, flybyCorners[1].x, flybyCorners[2].x, flybyCorners[3].x);
		Bounds rectBounds = new Bounds();
		rectBounds.SetMinMax(new Vector3(minX, minY), new Vector3(maxX, maxY));

		return rectBounds.Intersects(flybyBounds);
	}

	private void HandleCashRewardAdditional(FlyByRewardView reward)
	{
		if (reward != null)
		{
		}
	}


	private void HandlePopRewardAdditional(FlyByRewardView reward)
	{
		if (reward != null)
		{
			// Unsubscribing first keeps OnPaused from reaching a destroyed view.
			OnPaused -= reward.HandlePause;
			Destroy(reward.gameObject);
		}
	}

    private void ShowAdForReward(FlyByRewardView reward) {
        // Kept so the ad callbacks below know which bubble to finish or remove.
        _AdBubble = reward;
        _AdDisplayer.ShowVideo();
    }

    private void HandleAdFailedToDisplay(AdDisplayer displayer) {
        // If the video cannot be shown, the bubble that asked for it is removed.
        if (_AdBubble != null) {
            _AdBubble.DestroyReward();
            _AdBubble = null;
        }
    }

    private void HandleAdWillClose(AdDisplayer displayer) {
       
    }

    private void HandleRewardedAdComplete(AdDisplayer displayer, Dictionary<string, float> rewardedInfo) {
        // A completed rewarded video finishes the stored bubble; _AdBubble keeps referring to it
        // until another ad is requested.
        if (_AdBubble != null) {
            _AdBubble.Finish();
        }
    }
}
