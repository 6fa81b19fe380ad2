/*
 * Runs a ghost minigame over the scenario's generators. It keeps one BlitzInfo per associated
 * generator and spawns ghost entity views onto randomly chosen eligible generators whenever the
 * saved spawn time comes due. When a ghost is alarmed, the ghost moves onto a full-screen tap view
 * with a countdown and a tap meter, and its death pays out the currency stored by every ghost on
 * that generator. Update polls input and the spawn schedule. RefreshViews prunes candidates and
 * drives the timer and meter, and the entity events switch _SelectedController on and off.
 * AssociateGenerator must be called for a generator, and Init must run, before Update refreshes or
 * spawns anything.
 */
using DG.Tweening;
using JalraTra.Core.Common;
using Quadruple;
using Spine.Unity;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BlitzView : MonoBehaviour
{
    /// <summary>
    /// Raised after a dead ghost's generator has been cleared of ghosts and the scenario saved.
    /// </summary>
    public event BasicDelegate OnViewExit;
    /// <summary>
    /// Raised once an alarmed ghost has been moved onto the tap screen, before the countdown state
    /// is reset.
    /// </summary>
    public event BlitzDelegate OnViewEnter;
    public event BlitzDelegate OnGhostAppear;
    /// <summary>
    /// Raised last in HandleEntityDeath, after the reward is paid and the selection cleared.
    /// </summary>
    public event BlitzDelegate OnGhostDeath;

    /// <summary>
    /// Every path built by GenerateEntityPath has exactly this many points.
    /// </summary>
    private const int MaxMovementPathPoints = 10;

    [SerializeField]
    private ScenarioView _ScenarioView;
    [SerializeField]
    private BlitzEntityView _EntityPrefab;
    [SerializeField]
    public RectTransform BlitzScreenView;
    [SerializeField]
    private GameObject _SlideElements;

    [Header("Blitz View")]
    [SerializeField]
    private TextMeshProUGUI[] _TimerText;
    [SerializeField]
    private TextMeshProUGUI _TitleText;
    [SerializeField]
    private TextMeshProUGUI _CurrentTapCounterBracketText;
    [SerializeField]
    private TextMeshProUGUI _NextTapCounterBracketText;
    [SerializeField]
    private SkeletonGraphic _TapSpark;
    /// <summary>
    /// fillAmount is copied from _MeterFill every focused frame, in the range 0 to 1.
    /// </summary>
    [SerializeField]
    private Image _FillMeter;
    [SerializeField]
    private Mask _FillMeterMask;
    [SerializeField]
    private SkeletonGraphic _StarBurst;
    [SerializeField]
    private GameObject _SecondStar;

    /// <summary>
    /// Keyed by the generator's info ID from scenario data; AssociateGenerator adds each generator
    /// at most once.
    /// </summary>
    private Dictionary<string, BlitzInfo> _BlitzControllerLookup = new Dictionary<string, BlitzInfo>();
    /// <summary>
    /// Set while a ghost is alarmed and cleared on its death; FocusedGenerator and the tap handling
    /// read it.
    /// </summary>
    private BlitzInfo _SelectedController;

    /// <summary>
    /// Candidate generators for a random spawn: refilled by Init and SpawnEntity, pruned each frame
    /// by RefreshViews.
    /// </summary>
    private List<BlitzInfo> _AvailableControllers = new List<BlitzInfo>();
    /// <summary>
    /// Holds the same keys as the lookup; only its count is read, as the number of associated
    /// generators.
    /// </summary>
    private List<string> _BlitzKeys = new List<string>();

    /// <summary>
    /// Whole seconds left at the last intensity pulse; compared against the countdown to pulse once
    /// per second crossed.
    /// </summary>
    private int _LastSecondSinceIntensityPulse;
    private double _TimeLeft;
    private float _MeterFill;
    /// <summary>
    /// _PreviousRequiredTapCount and _RequiredTapCount bound the current bracket; the meter shows
    /// progress between them.
    /// </summary>
    private int _PreviousRequiredTapCount;
    private int _RequiredTapCount;
    private int _CurrentTapBracket;
    private bool _Initialized;

    #region Properties
    /// <summary>
    /// Read from the saved scenario on every access, so a change to BlitzEnabled takes effect on
    /// the next frame.
    /// </summary>
    public BlitzModeStatus BlitzStatus
    {
        get
        {
            return Singleton<PrideRixSave>.Instance.CurrentScenario.BlitzEnabled ? BlitzModeStatus.Active : BlitzModeStatus.Disabled;
        }
    }
    public bool HasGhost { get; private set; }
    public bool GeneratorFocused { get; private set; }
    public GeneratorView FocusedGenerator
    {
        get
        {
            return _SelectedController == null ? null : _SelectedController.Generator;
        }
    }
    #endregion Properties

    private void Start()
    {
        HasGhost = GeneratorFocused = false;
        if (_StarBurst != null)
        {
            // Lets the starburst hide itself each time its animation completes.
            _StarBurst.AnimationState.Complete += OnEndAnimationStarburst;
            _StarBurst.gameObject.SetActive(false);
        }
        if(_TitleText != null)
        {
            _TitleText.SetText(Singleton<StringLocalization>.Instance.GetString("string_Generic_GhostTitle"));
        }
        if (_ScenarioView == null)
        {
            Destroy(this);
            Debug.Log("ScenarioView not referenced in script.");
        }
        // Starts hidden by placing the slide elements one screen height down, without a tween.
        ShowView(false,true);
    }

    private void Update()
    {
        // A mouse click is forwarded even with no ghost selected; HandleClick does nothing in that
        // case.
        if (Input.GetMouseButtonDown(0) && BlitzStatus == BlitzModeStatus.Active)
        {
            HandleClick();
        }
        if (BlitzStatus == BlitzModeStatus.Active)
        {
            if(_SelectedController != null)
            {
                // Touches count only while a ghost is selected, and the loop stops at the first
                // tap, so one frame forwards at most one touch click.
                foreach(Touch touch in Input.touches)
                {
                    if(touch.tapCount > 0)
                    {
                        HandleClick();
                        break;
                    }
                }
            }
            // Until Init has run, nothing is refreshed or spawned.
            if (_Initialized)
            {
                RefreshViews();
                int narrativeCheckpoint = (int)Singleton<PrideRixSave>.Instance.CurrentScenario.GetTutorialCheckpoint("NarrativeCheckpoint");
                // A negative NextGhostSpawnTime means no spawn is scheduled; a scheduled one fires
                // once CurrentTime reaches it.
                if (Singleton<PrideRixSave>.Instance.CurrentScenario.NextGhostSpawnTime > -1 && Singleton<PrideRixSave>.Instance.CurrentTime >= Singleton<PrideRixSave>.Instance.CurrentScenario.NextGhostSpawnTime)
                {
                    HandleEntityAppear();
                }
                else if(narrativeCheckpoint >= 300 && Singleton<PrideRixSave>.Instance.CurrentScenario.NextGhostSpawnTime < 0)
                {
                    Singleton<PrideRixSave>.Instance.CurrentScenario.NextGhostSpawnTime = Singleton<PrideRixSave>.Instance.CurrentTime + UnityEngine.Random.Range(
                    Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.SpawnRateMinSeconds,
                    Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.SpawnRateMaxSeconds);
                    Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
                }
            }
        }
    }

    /// <summary>
    /// Counts saved ghost entries across all generators, not live views. When the generator view
    /// has no Data yet, it falls back to the scenario's lookup by ID.
    /// </summary>
    private int SumTotalGhosts()
    {
        int totalGhosts = 0;
        foreach (BlitzInfo info in _BlitzControllerLookup.Values)
        {
            GeneratorInstance genData = info.Generator.Data != null ? info.Generator.Data : _ScenarioView.CurrentScenario.GetGeneratorData(info.Generator.DataObject.ID);
            totalGhosts += genData.BlitzEntities.Count; 
        }
        return totalGhosts;
    }

    /// <summary>
    /// Runs once. It seeds the candidates with generators that have no host entry time, are owned,
    /// are not visible in the world scroll view and are below the per-generator ghost cap. Later
    /// calls do nothing.
    /// </summary>
    public void Init()
    {
        if(!_Initialized)
        {
            foreach(BlitzInfo info in _BlitzControllerLookup.Values)
            {
                if (info.Generator != null)
                {
                    GeneratorInstance genData = _ScenarioView.CurrentScenario.GetGeneratorData(info.Generator.DataObject.ID);
                    if (genData.HostEnterTime < 0 && genData.Owned > 0 && !info.Generator.VisibleInWorldScrollView && genData.BlitzEntities.Count < _ScenarioView.CurrentScenario.Data.BlitzData.MaxEntitiesPerGenerator && !_AvailableControllers.Contains(info))
                    {
                        _AvailableControllers.Add(info);
                    }
                }
            }
            _Initialized = true;
        }
    }

    public void RefreshViews()
    {
        // Drops candidates that gained a host, reached the per-generator cap or became visible in
        // the scroll view, so the next random spawn skips them.
        _AvailableControllers.RemoveAll(item => item.Generator.Data.HostEnterTime >= 0 || item.Count >= _ScenarioView.CurrentScenario.Data.BlitzData.MaxEntitiesPerGenerator || item.Generator.VisibleInWorldScrollView);
        foreach (BlitzInfo info in _BlitzControllerLookup.Values)
        {
            // Destroyed entities are removed before the refresh loop, so only live views are
            // refreshed.
            info.Entities.RemoveAll(item => item.EntityStatus == BlitzEntityView.BlitzEntityStatus.Destroyed);
            foreach (BlitzEntityView entityView in info.Entities)
            {
                entityView.RefreshView();
            }
        }
        // The countdown and meter update only while an alarmed ghost holds focus.
        if(GeneratorFocused)
        {
            foreach(TextMeshProUGUI textMesh in _TimerText) { textMesh.SetText(_TimeLeft.ToString("0#.#0")); }
            // Unscaled delta time keeps the countdown independent of Time.timeScale.
            _TimeLeft -= Time.unscaledDeltaTime;
            int sec = Mathf.FloorToInt((float)_TimeLeft);
            // Example: with SecondsToClick 10, the marker starts at 10. When _TimeLeft drops to
            // 9.98, the floor is 9, so the generator pulses and the marker becomes 9.
            if(sec < _LastSecondSinceIntensityPulse)
            {
                _LastSecondSinceIntensityPulse = sec;
                _SelectedController.Generator.GhostView.PulseIntensity();

            }
            // Clamped at zero with the marker at 0, so floor(0) is never below it and pulses stop;
            // the session itself ends only through the entity's death event.
            if (_TimeLeft <= 0f)
            {
                _TimeLeft = 0;
                _LastSecondSinceIntensityPulse = 0;
            }
            // Labels show the current multiplier and the next one, e.g. x2 and x3.
            _CurrentTapCounterBracketText.SetText("x" + _CurrentTapBracket);
            _NextTapCounterBracketText.SetText("x" + (_CurrentTapBracket + 1));
            _FillMeter.fillAmount = _MeterFill;
            // The mask graphic is shown only once the meter is full.
            _FillMeterMask.showMaskGraphic = _FillMeter.fillAmount >= 1f;
        }
    }

    /// <summary>
    /// With data, restores a saved ghost on the generator named by data.GeneratorID, which must
    /// already be associated because the indexer is used directly. Without data, it picks a random
    /// candidate. Both paths do nothing when no generator is associated or the scenario-wide cap of
    /// saved ghosts is reached.
    /// </summary>
    public void SpawnEntity(BlitzEntityView.BlitzEntitySaveData data = null)
    {
        if(BlitzStatus == BlitzModeStatus.Disabled)
        {
            Debug.Log("Blitz entity spawn is currently disabled.");
            return;
        }
        ScenarioInstance scenario = _ScenarioView.CurrentScenario;
        if (_BlitzKeys.Count > 0 && SumTotalGhosts() < scenario.Data.BlitzData.MaxEntitiesPerScenario)
        {
            // Refills candidates only when there are fewer than associated generators, using the
            // same eligibility test as Init.
            if (_AvailableControllers.Count < _BlitzKeys.Count)
            {
                foreach (BlitzInfo info in _BlitzControllerLookup.Values)
                {
                    if (info.Generator.Data.HostEnterTime < 0 && info.GeneratorOwned && !info.Generator.VisibleInWorldScrollView && info.Count < scenario.Data.BlitzData.MaxEntitiesPerGenerator && !_AvailableControllers.Contains(info))
                    {
                        _AvailableControllers.Add(info);
                    }
                }
            }
            // -1 marks an empty candidate list. Unity's integer Random.Range excludes the maximum,
            // so with 3 candidates the index is 0, 1 or 2.
            int randomKey = _AvailableControllers.Count <= 0 ? -1 : Random.Range(0, _AvailableControllers.Count);
            BlitzInfo controller = data != null ? _BlitzControllerLookup[data.GeneratorID] : randomKey < 0 ? null :  _AvailableControllers[randomKey];
            if (controller != null)
            {
                float worldSpeed = scenario.Data.BlitzData.WorldSpeed;
                float alertSpeed = scenario.Data.BlitzData.AlertSpeed;
                // Every spawn starts in World status, with timing, speeds and multipliers taken
                // from the scenario's blitz data.
                BlitzEntityView.BlitzEntityParams entityParams = new BlitzEntityView.BlitzEntityParams
                {
                    WorldTarget = controller.Generator.transform,
                    CollectionMultiplier = scenario.Data.BlitzData.RevenueSyphonPerc,
                    BonusMultiplier = scenario.Data.BlitzData.TapRevenueBonusMultiplier,
                    SecondsToClick = scenario.Data.BlitzData.SecondsToClick,
                    AlertMovementSpeed = alertSpeed,
                    WorldMovementSpeed = worldSpeed,
                    PathResolution = scenario.Data.BlitzData.PathResolution,
                    BeginStatus = BlitzEntityView.BlitzEntityStatus.World
                };
                {
                    // Parented under the generator's ghost area and zeroed locally, so the ghost
                    // starts at that area's origin.
                    BlitzEntityView ghostEntity = Instantiate(
                        _EntityPrefab,
                        Vector3.zero,
                        Quaternion.identity,
                        controller.Generator.GhostWorldScreenArea.transform
                        );
                    ghostEntity.transform.localPosition = Vector3.zero;
                    ghostEntity.transform.localRotation = Quaternion.identity;
                    if (data == null)
                    {
                        ghostEntity.SetData(this, controller, entityParams);
                    }
                    else
                    {
                        ghostEntity.SetData(this, controller, entityParams, data);
                    }

                    ghostEntity.OnDeath += HandleEntityDeath;
                    ghostEntity.OnAlarmed += HandleEntityAlarmed;
                    ghostEntity.OnTap += HandleEntityTap;
                    // The path is built from the entity's status, so a World ghost wanders inside
                    // its generator's ghost area.
                    GenerateEntityPath(ghostEntity);
                    controller.Entities.Add(ghostEntity);
                    // StoreGhostData skips save data already in the generator's list, so restoring
                    // a saved ghost does not duplicate it before the save.
                    controller.StoreGhostData(ghostEntity);
                    Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
                    HasGhost = true;
                    OnGhostAppear?.Invoke(ghostEntity);
                }
            }
        }
    }

    /// <summary>
    /// Shown position is 0 and hidden is minus the screen view's height. The instant path skips the
    /// 0.5 s OutQuad tween, and both paths then call DisplayIntensity(true) on the selected
    /// generator, if any.
    /// </summary>
    public void ShowView(bool show, bool instant)
    {
        RectTransform view = (RectTransform)BlitzScreenView.transform;
        if (instant)
        {
            _SlideElements.transform.localPosition = new Vector3(0f, !show ? -view.rect.height : 0f, 0f);
            _SelectedController?.Generator.GhostView.DisplayIntensity(true);
            return;
        }
        _SlideElements.transform.DOLocalMoveY(!show ? -view.rect.height : 0f, 0.5f, false).SetEase(Ease.OutQuad).OnComplete(delegate
        {
            _SelectedController?.Generator.GhostView.DisplayIntensity(true);
        });
    }

    /// <summary>
    /// Toggles only the screen view object, independently of the slide position set by ShowView.
    /// </summary>
    public void ShowScreen(bool b)
    {
        BlitzScreenView.gameObject.SetActive(b);
    }

    /// <summary>
    /// Null generators and already associated IDs are ignored, so repeated calls are harmless.
    /// </summary>
    public void AssociateGenerator(GeneratorView generator)
    {
        if (generator != null)
        {
            string key = _ScenarioView.CurrentScenario.GetGeneratorData(generator.DataObject.ID).Info.ID;
            if (!_BlitzControllerLookup.ContainsKey(key))
            {
                BlitzInfo blitzController = new BlitzInfo(generator);
                _BlitzControllerLookup.Add(key, blitzController);
                _BlitzKeys.Add(key);
            }
        }
    }

    /// <summary>
    /// Returns null for an ID never passed through AssociateGenerator.
    /// </summary>
    public BlitzInfo GetBlitz(string generatorID)
    {
        if (!_BlitzControllerLookup.ContainsKey(generatorID)) { return null; }
        return _BlitzControllerLookup[generatorID];
    }

    public void GenerateEntityPath(BlitzEntityView entity)
    {
        if(entity != null)
        {
            // Killing the transform's tweens stops movement along any previous path before the new
            // one is set.
            entity.transform.DOKill();
            int pathPoints = MaxMovementPathPoints;
            Vector3[] movementPath = new Vector3[pathPoints];
            var status = entity.EntityStatus;
            // Statuses other than Alarmed and World leave the path as ten zero vectors.
            switch (status)
            {
                case BlitzEntityView.BlitzEntityStatus.Alarmed:
                    Rect screenRect = BlitzScreenView.rect;
                    for (int i = 0; i < movementPath.Length; i++)
                    {
                        float width = screenRect.width / 2;
                        float height = screenRect.height / 2;
                        // GhostAreaNormalized is a percentage of the half size around the rect's
                        // centre. For example, a rect from -400 to 400 with 50 gives minArea
                        // -400+400-200 = -200 and maxArea 400-400+200 = 200, the middle half of
                        // the screen.
                        float minArea = screenRect.xMin + width - (width * (Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.GhostAreaNormalized / 100f));
                        float minVertArea = screenRect.yMin + height - (height * (Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.GhostAreaNormalized / 100f));
                        float maxArea = screenRect.xMax - width + (width * (Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.GhostAreaNormalized / 100f));
                        float maxVertArea = screenRect.yMax - height + (height * (Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.GhostAreaNormalized / 100f));
                        float x = Random.Range(minArea, maxArea);
                        float y = Random.Range(minVertArea, maxVertArea);
                        movementPath[i] = new Vector3(x, y, 0);
                    }
                    break;
                case BlitzEntityView.BlitzEntityStatus.World:
                    for (int i = 0; i < movementPath.Length; i++)
                    {
                        GeneratorView generator = entity.Info.Generator;
                        // Points are in the generator ghost area's local rect, the space the ghost
                        // was parented into at spawn.
                        Rect areaRect = ((RectTransform)generator.GhostWorldScreenArea.transform).rect;
                        float x = Random.Range(areaRect.xMin, areaRect.xMax);
                        float y = Random.Range(areaRect.yMin, areaRect.yMax);
                        movementPath[i] = new Vector3(x, y, 0);
                    }
                    break;
                default:
                    break;
            }
            entity.SetPath(movementPath);
        }
    }

    /// <summary>
    /// Removes every ghost view and its saved entry from every generator.
    /// </summary>
    public void HandlePrestige()
    {
        foreach (BlitzInfo info in _BlitzControllerLookup.Values)
        {
            foreach (BlitzEntityView entity in info.Entities)
            {
                info.DestroyGhostData(entity);
                Destroy(entity.gameObject);
            }
            info.Entities.Clear();
        }
        HasGhost = false;
    }

    /// <summary>
    /// Shows again the ghosts on every generator that the alarm hid. It then collects the stored
    /// currency of every ghost on the dead ghost's generator, deletes those ghosts and pays out.
    /// Example: 1000 stored, bracket 3 and BonusMultiplier 0.5 give 1000 × (1 + 1.5) = 2500. It
    /// relies on _SelectedController having been set by HandleEntityAlarmed.
    /// </summary>
    private void HandleEntityDeath(BlitzEntityView entity)
    {
        foreach (BlitzInfo info in _BlitzControllerLookup.Values)
        {
            info.ShowGhosts(true);
        }
        Quad totalGhostCurrency = Quad.Zero;
        BlitzInfo entityInfo = _BlitzControllerLookup[entity.Info.Generator.Data.Info.ID];
        // Hides the parent of the tap screen that HandleEntityAlarmed activated.
        BlitzScreenView.transform.parent.gameObject.SetActive(false);
        foreach (BlitzEntityView entityView in entityInfo.Entities)
        {
            totalGhostCurrency += entityView.SaveData.StoredCurrency;
            entityInfo.DestroyGhostData(entityView);
            Destroy(entityView.gameObject);
        }
        entityInfo.Entities.Clear();
        Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();

        OnViewExit?.Invoke();

        // Recounted after the clear, so only saved ghosts on other generators keep HasGhost true.
        HasGhost = SumTotalGhosts() > 0;

        Quad reward = totalGhostCurrency * (Quad)(1d + (_CurrentTapBracket * entity.BonusMultiplier));
        Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeCurrency(reward);
        string amount = FormattingHelpers.SudCountToString(reward, out string symbol, out string name, false);
        Debug.Log($"{amount}{symbol}");

        GeneratorFocused = false;
        _SelectedController.Generator.GhostView.DisplayIntensity(false);
        _SelectedController.SelectEntity(null);
        _SelectedController = null;
        OnGhostDeath?.Invoke(entity);
    }
    /// <summary>
    /// Brackets double in size. With InitialTapCountBracket 5, thresholds go 5, 15, 35, 75 as
    /// 5·2^(b+1) is added after bracket b. Crossing a threshold kills the running meter tween so it
    /// cannot overwrite the reset fill, then plays the starburst. Otherwise the fill is progress
    /// within the bracket: with 10 taps between 5 and 15 it is (10-5)/10 = 0.5, tweened over 0.5 s.
    /// </summary>
    private void HandleEntityTap(BlitzEntityView entity)
    {
        int initialTapMultiplier = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.InitialTapCountBracket;
        if (entity.TapCount >= _RequiredTapCount)
        {
            DOTween.Kill("MeterFill");
            _PreviousRequiredTapCount = _RequiredTapCount;
            _RequiredTapCount += initialTapMultiplier * (int)Mathf.Pow(2f, _CurrentTapBracket + 1);
            _CurrentTapBracket += 1;
            _MeterFill = 0;
            _StarBurst.gameObject.SetActive(true);
            _StarBurst.AnimationState.SetAnimation(0, "light_swirl_loop_fx", false);
            if(_SecondStar != null)
            {
                _SecondStar.transform.DOScale(2f, 0.25f).OnComplete(() =>
                {
                    _SecondStar.transform.DOScale(1f, 0.25f);
                });
            }
            
            return;
        }
        float fillCalculation = Mathf.Clamp01((float)(_SelectedController.SelectedEntity.TapCount - _PreviousRequiredTapCount) / (float)(_RequiredTapCount - _PreviousRequiredTapCount));
        DOTween.To(() => { return _MeterFill; }, val => { _MeterFill = val; }, fillCalculation, 0.5f).SetId("MeterFill");
    }
    
    /// <summary>
    /// Hides the starburst each time its animation completes.
    /// </summary>
    private void OnEndAnimationStarburst(Spine.TrackEntry track)
    {
        _StarBurst.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the tap spark each time its animation completes.
    /// </summary>
    private void OnEndAnimationTapSpark(Spine.TrackEntry track)
    {
        _TapSpark.gameObject.SetActive(false);
    }

    #region Click
    /// <summary>
    /// Forwards the click to every ghost of the selected generator. Only a ghost containing the
    /// pointer triggers the spark, which is placed at the pointer's screen position with a random
    /// turn of up to 270 degrees.
    /// </summary>
    private void HandleClick()
    {
        if (_SelectedController != null)
        {
            foreach (BlitzEntityView entityView in _SelectedController.Entities)
            {
                entityView.HandleClick();
                if (entityView.ViewGhostContainsPoint(Input.mousePosition) && _TapSpark != null)
                {
                    _TapSpark.transform.SetAsLastSibling();
                    _TapSpark.transform.position = Input.mousePosition;
                    _TapSpark.transform.DORotate(Vector3.forward * Random.Range(0f, 270f), 0.125f);
                    _TapSpark.gameObject.SetActive(true);
                    _TapSpark.AnimationState.SetAnimation(0, "animation", false);
                    // Removing before adding keeps exactly one completion handler however many
                    // taps occur.
                    _TapSpark.AnimationState.Complete -= OnEndAnimationTapSpark;
                    _TapSpark.AnimationState.Complete += OnEndAnimationTapSpark;
                }
            }
        }
    }
    #endregion Click

    #region Event Handling
    /// <summary>
    /// Hides all ghosts everywhere first, so that re-activating this one leaves it as the only
    /// visible ghost. The ghost is reparented to the screen view before its path is rebuilt within
    /// the screen bounds.
    /// </summary>
    private void HandleEntityAlarmed(BlitzEntityView entity)
    {
        foreach (BlitzInfo controller in _BlitzControllerLookup.Values)
        {
            controller.ShowGhosts(false);
        }
        _SelectedController = entity.Info;
        _SelectedController.SelectEntity(entity);
        BlitzScreenView.transform.parent.gameObject.SetActive(true);
        entity.gameObject.SetActive(true);
        entity.transform.SetParent(BlitzScreenView);
        GenerateEntityPath(entity);
        OnViewEnter?.Invoke(entity);

        // Resets the countdown and bracket state for this session; the pulse marker starts at the
        // whole seconds so the first pulse comes at the first second crossed.
        _TimeLeft = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.SecondsToClick;
        _LastSecondSinceIntensityPulse = (int)_TimeLeft;
        _RequiredTapCount = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.InitialTapCountBracket;
        GeneratorFocused = true;
        _CurrentTapBracket = 0;
        _MeterFill = 0;
        _PreviousRequiredTapCount = 0;
    }

    /// <summary>
    /// The next spawn is scheduled and saved even when SpawnEntity placed nothing, for example at
    /// the scenario cap.
    /// </summary>
    private void HandleEntityAppear()
    {
        SpawnEntity();
        Singleton<PrideRixSave>.Instance.CurrentScenario.NextGhostSpawnTime = Singleton<PrideRixSave>.Instance.CurrentTime + Random.Range(
                    Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.SpawnRateMinSeconds,
                    Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BlitzData.SpawnRateMaxSeconds);
        Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
    }

    #endregion Event Handling

    #region Helper Classes

    public delegate void BasicDelegate();
    public delegate void BlitzDelegate(BlitzEntityView entity);
    /// <summary>
    /// Per-generator record of live ghost views. Count reads the generator's saved ghost entries,
    /// not Entities.
    /// </summary>
    public class BlitzInfo
    {
        public BlitzInfo(GeneratorView generator)
        {
            Generator = generator;
            Entities = new List<BlitzEntityView>();
        }
        public GeneratorView Generator { get; private set; }
        public bool GeneratorOwned
        {
            get
            {
                return Generator != null && Generator.Data.Owned > 0;
            }
        }
        public List<BlitzEntityView> Entities { get; private set; }
        /// <summary>
        /// Selects only an alarmed ghost from this generator's list; null clears the selection, and
        /// any other argument leaves it unchanged.
        /// </summary>
        public void SelectEntity(BlitzEntityView entity)
        {
            if(entity != null && Entities.Contains(entity) && entity.EntityStatus == BlitzEntityView.BlitzEntityStatus.Alarmed)
            {
                SelectedEntity = entity;
            }
            else if(entity == null)
            {
                SelectedEntity = null;
            }
        }
        public void ShowGhosts(bool b)
        {
            foreach (BlitzEntityView entity in Entities)
            {
                entity.gameObject.SetActive(b);
            }
        }
        public void StoreGhostData(BlitzEntityView entity)
        {
            if (!Generator.Data.BlitzEntities.Contains(entity.SaveData))
            {
                Generator.Data.BlitzEntities.Add(entity.SaveData);
            }
        }

        /// <summary>
        /// Splits the amount evenly by the saved ghost count; e.g. 300 over 3 ghosts adds 100 to
        /// each ghost's stored currency.
        /// </summary>
        public void UpdateGhostData(Quad amount)
        {
            foreach (BlitzEntityView entity in Entities)
            {
                entity.SaveData.StoredCurrency += amount / (Quad)(long)Count;
            }
        }

        public void DestroyGhostData(BlitzEntityView entity)
        {
            // Removes every saved entry equal to this ghost's save data.
            Generator.Data.BlitzEntities.RemoveAll(item => entity.SaveData == item);
        }

        /// <summary>
        /// Null when no generator is attached.
        /// </summary>
        public string GeneratorID { get { return Generator != null ? Generator.Data.Info.ID : null; } }
        public int Count { get { return Generator.Data.BlitzEntities.Count; } }
        public BlitzEntityView SelectedEntity { get; private set; }
    }

    /// <summary>
    /// Derived from the scenario's BlitzEnabled flag by BlitzStatus.
    /// </summary>
    public enum BlitzModeStatus
    {
        Disabled,
        Active
    }
    #endregion Helper Classes
}
