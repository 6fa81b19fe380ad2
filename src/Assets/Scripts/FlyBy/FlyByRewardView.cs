/*
 * Drives one floating reward bubble in a Unity UI. SetData must run first: it sets up motion,
 * rolls the loot, picks the skin, the animation prefix and the quantity text, and starts the idle
 * animation. The owner then calls RefreshView every frame. That call moves the bubble, asks
 * CheckReward whether it is still valid, and advances the clock. A pointer press only sets a flag;
 * the next RefreshView plays the pop animation. When the pop completes, a golden bubble shows an
 * ad prompt and any other bubble calls Finish. Finish replays the queued end tweens. CheckLoot
 * then grants the reward, raises NotifyReward and calls DestroyReward, which only flags the view
 * through MarkedForDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Spine;
using Spine.Unity;
using JalraTra.Core.Common;
using TMPro;

/// <summary>
/// Presses arrive through IPointerDownHandler, but OnPointerDown only records them; the pop and the
/// movement stop happen later in RefreshView.
/// </summary>
public class FlyByRewardView : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// RefreshView moves Burst bubbles along _Right with a speed that eases over time; any other
    /// type takes the sine-bob path.
    /// </summary>
    public enum BubbleType
    {
        Normal,
        Burst
    }

    /// <summary>
    /// Amplitude is a fraction of the camera's pixel height. For example, 0.05 on a 1080-pixel
    /// screen gives a bob of 54 units either side. Frequency multiplies the whole sine phase.
    /// </summary>
    private float _RelativeAmplitude = 1;
    private float _RelativeFrequency = 1;

    /// <summary>
    /// After SetData, this current speed starts at burstSpeed. Normal bubbles keep that value, and
    /// Burst bubbles lerp it toward _FinalSpeed.
    /// </summary>
    private float _FlyBySpeed = 10;
    private float _BurstSpeed = 10;
    private float _FinalSpeed = 10;
    private float _PhaseDuration = 0.5f;
    /// <summary>
    /// A random 0–1 phase offset, scaled by 10 in RefreshView, so bubbles spawned together do not
    /// bob in step.
    /// </summary>
    private float _RandomStart = 1.0f;
    private bool _IsClickable = true;

    public delegate void BasicDelegate(FlyByRewardView rewardView);
    /// <summary>
    /// Raised by DestroyReward.
    /// </summary>
    public event BasicDelegate NotifyDestroy;
    /// <summary>
    /// Raised by CheckLoot after the reward has been applied.
    /// </summary>
    public event BasicDelegate NotifyReward;
    /// <summary>
    /// Raised only when the player picks the right-hand button in the golden ad prompt.
    /// </summary>
    public event BasicDelegate TryShowAd;
    public delegate bool CheckDelegate(FlyByRewardView rewardView);
    /// <summary>
    /// Checked every frame by RefreshView. Until it first returns true the bubble has not entered;
    /// after that, a false result counts as a miss and destroys the bubble.
    /// </summary>
    public event CheckDelegate CheckReward;
    public delegate void CollectDelegate(double time);
    public event CollectDelegate OnCollected;

    [SerializeField] private EarnedCurrency _EarnedCurrencyPrefab;
    [SerializeField] private GameObject _PickupPrefab;
    [SerializeField] private Image _RaycastTarget;

    private FlybyDataObject _Data;
    public FlybyDataObject Data
    {
        get { return _Data; }
    }

    private FlybyDataObject.Loot _Loot;
    public FlybyDataObject.Loot Loot
    {
        get { return _Loot; }
    }

    /// <summary>
    /// End tweens grouped by name. The "default" name resolves to the loot's RewardID, so
    /// PushEndTween, PlayEndTween and HandlePause all share that key.
    /// </summary>
    private Dictionary<string, List<Tween>> _FinishTweens = new Dictionary<string, List<Tween>>();

    public bool Clickable
    {
        get { return _IsClickable; }
        private set { _IsClickable = value;  }
    }

    public BubbleType Type { get; private set; }

    private ScenarioView _Scenario;
    private Transform _SudsEarnedTarget;

    private float _BurstEaseTime;
    private float _TopPadding;
    private float _BottomPadding; 
    private Vector3 _Right;
    private Vector3 _Up;
    private float _Rotation;

    private Vector3 _StartPos;
    private RectTransform _Rect;
    private bool _MarkedForDestroy = false;
    private bool _Clicked = false;
    private float _TimeElapsed = 0;
    private bool _Paused = false;
    private bool _IsVisible = false;
    private bool _EnteredScreen = false;

    public void Start()
    {

    }

    /// <summary>
    /// Tints every slot whose data name equals slotName, leaving alpha untouched. It does nothing
    /// when the graphic or its skeleton is null.
    /// </summary>
    public void SetColor(SkeletonGraphic skel, Color color, string slotName)
    {
        if (skel != null && skel.Skeleton != null)
        {
            skel.Skeleton.Slots.ForEach(x =>
            {
                if (x.Data.Name == slotName)
                {
                    x.R = color.r;
                    x.G = color.g;
                    x.B = color.b;
                }
            });
        }
    }

    /// <summary>
    /// Call once, right after the bubble is placed. localPosition is captured as the origin of the
    /// Normal path, so the position must be final before this call.
    /// </summary>
    public void SetData(FlybyDataObject data, BubbleType type, ScenarioView scenario, bool isVisible,
        float amp, float frequency, float topPadding, float bottomPadding, CheckDelegate checkReward,
        float burstSpeed, float endSpeed, float phaseDuration, float rotation, float burstEaseTime = 0,
        Transform sudsEarnedTarget = null, double sudsMultiplier = 1)
    {
        _RelativeAmplitude = amp;
        _RelativeFrequency = frequency;
        _TopPadding = topPadding;
        _BottomPadding = bottomPadding;
        _FlyBySpeed = endSpeed;
        _PhaseDuration = phaseDuration;

        _Data = data;
        _SudsEarnedTarget = sudsEarnedTarget;
        _QuantityText.gameObject.SetActive(false);

        _RandomStart = Random.Range(0.0f, 1.0f);

        _StartPos = transform.localPosition;
        _Rect = GetComponent<RectTransform>();
        Type = type;

        // Adds the caller's check to the event. With several handlers, C# returns the last
        // handler's result.
        CheckReward += checkReward;

        if (_RaycastTarget != null)
            _RaycastTarget.raycastTarget = true;

        // Puts the bubble last among its siblings so it draws above them.
        transform.SetAsLastSibling();

        // Turns the local axes about Z by rotation degrees. For example, 90 makes _Right point
        // along the original up, so the bubble travels vertically.
        Quaternion rot = Quaternion.AngleAxis(rotation, Vector3.forward);
        _Right = rot * transform.right;
        _Up = rot * transform.up;

        _FlyBySpeed = _BurstSpeed = burstSpeed;
        _FinalSpeed = endSpeed;
        _BurstEaseTime = burstEaseTime;

        _Scenario = scenario;
        // The loot is rolled once here, and every later step reads this same _Loot.
        _Loot = Data.GetRandomLoot();

        Color varied = data.GetVariedColor();

        if (_SkeletalAnimation != null)
        {
            // Random.Range with int bounds excludes the maximum, so this picks Bubble1 to Bubble5.
            Singleton<SFXController>.Instance.PlayOneShot("Common", "Bubble" + Random.Range(1, 6));

            switch (data.ID)
            {
                case "golden":
                    _SkeletalAnimation.Skeleton.SetSkin("Reward_bubble_premium");
                    break;

                default:
                    _SkeletalAnimation.Skeleton.SetSkin("Reward_bubble_basic");
                    break;
            }

            
            // RewardID decides _CurrentAnimationIdentifier, which PlayAnimation uses as a prefix,
            // e.g. "Box_bubble_idle".
            if (Loot.RewardID != null)
            {
                switch (Loot.RewardID.ToLower())
                {
                    //Suds
                    case "suds":
                        _CurrentAnimationIdentifier = "Bubble";

                        if (Type == BubbleType.Burst)
                            SetColor(_SkeletalAnimation, varied, "Reward_Bubble_Premium");

                        // The suds amount is quantity × generator rate × multiplier. For example,
                        // 5 × 200 × 2 = 2000.
                        _LootAmount = Loot.Quantity * Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorsPPS(true) * sudsMultiplier;
                        
                        string sudsSymbol = null;
                        string sudsName = null;
                        _QuantityText.gameObject.SetActive(false);
                        // The text stays hidden; PlayAnimation shows it on pop, but only for suds
                        // and ducks.
                        _QuantityText.SetText(FormattingHelpers.SudCountToString(_LootAmount, out sudsSymbol, out sudsName, false) + sudsSymbol);
                        break;

                    //General Boxes
                    case "basicbox":
                    case "goodbox":
                    case "greatbox":
                    case "superbox":
                        _CurrentAnimationIdentifier = "Box";

                        _LootAmount = Loot.Quantity;
                        string boxSymbol = null;
                        string boxName = null;
                        _QuantityText.gameObject.SetActive(false);
                        _QuantityText.SetText(FormattingHelpers.SudCountToString(_LootAmount, out boxSymbol, out boxName, false) + boxSymbol);
                        break;

                    //Ducks
                    case "ducks":
                        _CurrentAnimationIdentifier = "Duck";

                        _LootAmount = Loot.Quantity;
                        string duckSymbol = null;
                        string duckName = null;
                        _QuantityText.SetText(FormattingHelpers.SudCountToString(_LootAmount, out duckSymbol, out duckName, false) + duckSymbol);
                        break;

                    //SugarBuddies
                    case "oogi":
                    case "snorkel":
                        _CurrentAnimationIdentifier = "Oogi";

                        // These rewards get no quantity text; CheckLoot grants a fixed 1 for them.
                        _LootAmount = Loot.Quantity;
                        _QuantityText.gameObject.SetActive(false);
                        break;

                    //Unknown...
                    default:
                        // Returns before the idle animation plays. The GameObject is only flagged
                        // through DestroyReward, not destroyed here.
                        Debug.LogWarning("Unknown reward: " + Loot.RewardID);

                        DestroyReward();
                        return;
                }
            }
            else
            {
                Debug.LogWarning("Got invalid loot for flyby " + Data.ID);
            }

            PlayAnimation("bubble_idle", 0, true);

            // A bubble spawned hidden pauses its animation and fades to 0. SetVisible(true)
            // toggles the pause back and fades it in.
            if (!isVisible)
            {
                _SkeletalAnimation.DOTogglePause();
                _SkeletalAnimation.DOFade(0, phaseDuration);
            }

            _IsVisible = isVisible;
        }
        else
        {
            Debug.Log("FlybyRewardView: Animation component not found on flyby reward.");
            // Without a skeleton the object is destroyed at once, and NotifyDestroy is not raised.
            GameObject.Destroy(gameObject);
        }
    }

    public void SetMinigameCounter(MiniGameCurrencyCounter counter)
    {
        // When a counter is set, suds pickups fly to it and credit it instead of the scenario; set
        // it before the pop.
        _MinigameCounter = counter;
    }

    public void PlayPopSFX(int pitch)
    {
        // pitch selects the clip by suffix. Playing the pop sound also ends the Popping state.
        Singleton<SFXController>.Instance.PlayOneShot("Common", "BubblePop" + pitch);
        Popping = false;
    }

    /// <summary>
    /// Pausing a tween that is already playing keeps it frozen until PlayEndTween restarts it.
    /// </summary>
    public void PushEndTween(Tween tween, string name = "default")
    {
        string targetName = name == "default" ? Loot.RewardID : name;

        if (!_FinishTweens.ContainsKey(targetName))
        {
            _FinishTweens.Add(targetName, new List<Tween>());
        }

        if (tween.IsPlaying())
        {
            tween.Pause();
        }

        _FinishTweens[targetName].Add(tween);
    }

    /// <summary>
    /// Restarts each queued tween from its start, skipping its delay. Only the last tween in the
    /// list gets OnComplete → CheckLoot, so the reward lands when the last-pushed tween ends, not
    /// when the longest one does. With nothing queued, CheckLoot runs immediately.
    /// </summary>
    public void PlayEndTween(string name = "default")
    {
        string targetName = name == "default" ? Loot.RewardID : name;

        if (_FinishTweens.ContainsKey(targetName))
        {
            for(int i = 0; i < _FinishTweens[targetName].Count; i++)
            {
                var currentTween = _FinishTweens[targetName][i];
                currentTween.Restart(false);

                if (i == _FinishTweens[targetName].Count -1)
                {
                    currentTween.OnComplete(() => { CheckLoot(); });
                }
            }

            // Lets HandlePause toggle these tweens from now on.
            _TweenStarted = true;
        }

        else
        {
            CheckLoot();
        }
    }

    /// <summary>
    /// Animates only on a change of state. Visible to hidden pauses and fades out; hidden to
    /// visible toggles the pause back and fades in. Because DOTogglePause toggles, the two calls
    /// must alternate.
    /// </summary>
    public void SetVisible(bool b)
    {
        if (_IsVisible && !b)
        {
            _SkeletalAnimation.DOTogglePause();
            _SkeletalAnimation.DOFade(0, _PhaseDuration);
        }

        else if (!_IsVisible)
        {
            if (b == true)
            {
                _SkeletalAnimation.DOTogglePause();
                _SkeletalAnimation.DOFade(1, _PhaseDuration);
            }
        }

        _IsVisible = b;

        // The raycast target follows visibility only while the bubble can still be clicked.
        if (_IsClickable)
        {
            _RaycastTarget.raycastTarget = b;
        }
    }

    /// <summary>
    /// Set once in SetData; later used to grant the reward, in analytics and in the ad prompt text.
    /// </summary>
    Quadruple.Quad _LootAmount;
    /// <summary>
    /// Per-frame update. The clicked branch runs once: it clears _Clicked and _IsClickable, so
    /// movement stops and the pop plays a single time.
    /// </summary>
    public void RefreshView()
    {
        if (_Clicked)
        {
            if (_Scenario == null)
            {
                Debug.Log("FlyByRewardView: CashReward: No ScenarioView linked.");
                DestroyReward();
                return;

            }
            Popping = false;
            _IsClickable = false;
            _Clicked = false;
            PlayAnimation("bubble_pop");
        }

        else if (_IsClickable)
        {
            var ease = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.FlybyData.BurstEaseType;
            switch (Type)
            {
                case BubbleType.Burst:
                    // Moves incrementally at the current speed, then eases the speed. For example,
                    // with burst 30, final 10 and ease time 2 s, the speed is 20 at 1 s.
                    // Mathf.Lerp clamps t, and an ease time of 0 gives the final speed at once.
                    transform.position += _Right * _FlyBySpeed * Time.deltaTime;
                    _FlyBySpeed = Mathf.Lerp(_BurstSpeed, _FinalSpeed, _BurstEaseTime > 0 ? _TimeElapsed / _BurstEaseTime : 1);

                    var scale = transform.localScale;
                    // Grows scale toward 1 by lerping from the current value each frame, so it
                    // approaches faster than linear. Any scale of 1 or more snaps to exactly 1.
                    scale.x = scale.y = scale.x < 1 ? Mathf.Lerp(scale.x, 1, _BurstEaseTime > 0 ? _TimeElapsed / _BurstEaseTime : 1) : (1);
                    transform.localScale = scale;
                    break;

                //Normal
                default:
                    // Position is rebuilt from _StartPos and _TimeElapsed rather than added per
                    // frame, so it stays frame-rate independent. The offset is sin((2πt +
                    // random×10)·frequency) × amplitude × screen height, applied along _Up in the
                    // XY plane only.
                    float yOff = Mathf.Sin((Mathf.PI * 2 * _TimeElapsed + _RandomStart * 10) * _RelativeFrequency) * (_RelativeAmplitude * Camera.main.pixelHeight);
                    transform.localPosition = _StartPos + _Right * _FlyBySpeed * _TimeElapsed + yOff * new Vector3(_Up.x, _Up.y, 0);
                    break;
            }
        }

        if (CheckReward != null)
        {
            // A miss counts only after the bubble has first passed the check.
            if (_EnteredScreen)
            {
                if (!CheckReward(this))
                {
                    Singleton<AnalyticsManager>.Instance.TrackEvent("FlyByRewardMissed", new Dictionary<string, object>()
                        {
                            { "Type", _Loot.RewardID },
                            { "Quantity", _LootAmount },
                            { "IsPremium", _Data.ID.ToLower() == "golden" ? true : false }
                        });

                    DestroyReward();
                }

            }
            else
            {
                _EnteredScreen = CheckReward(this);
            }
        }


        // The Normal path depends only on this clock, so pausing holds those bubbles still.
        if (!_Paused)
        {
            _TimeElapsed += Time.deltaTime;
        }
    }

    /// <summary>
    /// Can run more than once, raising NotifyDestroy each time. It also stops any further clicks.
    /// </summary>
    public void DestroyReward()
    {
        if (NotifyDestroy != null)
        {
            NotifyDestroy(this);
        }
            
        _MarkedForDestroy = true;
        _IsClickable = false;
    }

    private string _CurrentAnimationIdentifier;
    /// <summary>
    /// The animation name is prefix + "_" + name. Update(0) applies the first frame right away so
    /// the new pose shows this frame.
    /// </summary>
    public void PlayAnimation(string name, int track = 0, bool loop = false, bool clearTracks = true)
    {
        if (_SkeletalAnimation != null)
        {
            _SkeletalAnimation.gameObject.SetActive(true);
            _SkeletalAnimation.AnimationState.SetAnimation(track, _CurrentAnimationIdentifier + "_" + name, loop);
            _SkeletalAnimation.Update(0);

            switch (name.ToLower())
            {
                case "bubble_idle":
                    break;

                case "bubble_pop":
                    {
                        if (Loot.RewardID.ToLower().Contains("ducks") || Loot.RewardID.ToLower().Contains("suds"))
                        {
                            _QuantityText.gameObject.SetActive(true);
                        }
                        else if (Loot.RewardID.ToLower().Contains("box"))
                        {
                            Singleton<SFXController>.Instance.PlayOneShot("Common", "Host_WhatsInTheBox");
                        }

                        // The handler is attached on each pop and fires when a track entry
                        // completes.
                        _SkeletalAnimation.AnimationState.Complete += OnPopAnimComplete;
                    }
                    break;

                case "idle":
                    break;
            }
        }
    }
    /// <summary>
    /// Golden bubbles ask about an ad before granting; all others grant right away.
    /// </summary>
    private void OnPopAnimComplete(TrackEntry entry)
    {
        if (_Data.ID.ToLower() == "golden")
        {
            StartCoroutine(PromptForAd());
        }
        else
            Finish();
    }

    /// <summary>
    /// The analytics event is sent now, while CheckLoot only runs when the end tweens finish.
    /// </summary>
    public void Finish()
    {
        PlayEndTween();
        Singleton<AnalyticsManager>.Instance.TrackEvent("FlyByRewardGiven", new Dictionary<string, object>()
        {
            { "Type", _Loot.RewardID },
            { "Quantity", _LootAmount },
            { "IsPremium", _Data.ID.ToLower() == "golden" ? true : false }
        });
    }

    private MiniGameCurrencyCounter _MinigameCounter;

    private bool _TweenStarted = false;
    /// <summary>
    /// Applies the reward, then notifies listeners and flags the bubble for destruction. Keys are
    /// compared in lower case.
    /// </summary>
    private void CheckLoot()
    {
        switch (_Loot.RewardID.ToLower())
        {
            //Suds
            case "suds":
                // Suds have three destinations, checked in order: the minigame counter (which also
                // needs a pickup prefab), then the earned target, then a direct currency change.
                // In the pickup branches each pickup credits its own share on completion rather
                // than all at once.
                if (_MinigameCounter != null && _PickupPrefab != null)
                {
                    // Makes 3 to 6 pickups, each carrying an equal share. For example, 2000 split
                    // over 4 pickups gives 500 each.
                    int size = Random.Range(3, 7);
                    for (int i = 0; i < size; i++)
                    {
                        GameObject pickup = Instantiate(_PickupPrefab, transform.parent);
                        pickup.transform.localScale = Vector3.one;
                        pickup.transform.position = transform.position;
                        // Places each pickup just after the bubble in draw order.
                        pickup.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
                        BubblesPickup pickupComponent = pickup.GetComponent<BubblesPickup>();
                        if (pickupComponent)
                        {
                            pickupComponent.SetupPickup(_MinigameCounter.transform);
                            pickupComponent.GiveCurrencyOnFinish(_LootAmount / size);
                            pickupComponent.OnComplete += delegate (Quadruple.Quad amount)
                            {
                                if (amount > 0)
                                {
                                    _MinigameCounter.AddCurrency(amount);
                                }
                            };
                        }
                    }
                }
                else if (_SudsEarnedTarget != null)
                {
                    int size = Random.Range(3, 7);
                    for (int i = 0; i < size; i++)
                    {
                        GameObject pickup = Instantiate(_PickupPrefab, transform.parent);
                        pickup.transform.localScale = Vector3.one;
                        pickup.transform.position = transform.position;
                        pickup.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
                        BubblesPickup pickupComponent = pickup.GetComponent<BubblesPickup>();
                        if (pickupComponent)
                        {
                            pickupComponent.SetupPickup(_SudsEarnedTarget);
                            pickupComponent.GiveCurrencyOnFinish(_LootAmount / size);
                            pickupComponent.OnComplete += delegate (Quadruple.Quad amount)
                            {
                                if (amount > 0)
                                {
                                    Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeCurrency(amount);
                                }
                            };
                        }
                    }
                }
                else
                {
                    _Scenario.CurrentScenario.ChangeCurrency(_LootAmount);
                }
                break;

            //SugarBuddies
            case "oogi":
            case "snorkel":
                // Grants a fixed 1, whatever the loot quantity.
                _Scenario.CurrentScenario.ChangePremiumCurrency(1);
                break;

            //Ducks
            case "ducks":
                _Scenario.CurrentScenario.ChangePremiumCurrency((double)_LootAmount);
                break;

            //Time-Warp
            case "timewarps":
                _Scenario.CurrentScenario.ChangeInventory("TimeWarp", (int)_LootAmount);
                break;

            //General Boxes
            case "goodbox":
                _Scenario.CurrentScenario.ChangeInventory("GachaGoodBox", (int)_LootAmount);
                break;
            case "greatbox":
                _Scenario.CurrentScenario.ChangeInventory("GachaGreatBox", (int)_LootAmount);
                break;
            case "basicbox":
                _Scenario.CurrentScenario.ChangeInventory("GachaBasicBox", (int)_LootAmount);
                break;
            case "superbox":
                _Scenario.CurrentScenario.ChangeInventory("GachaSuperBox", (int)_LootAmount);
                break;

        }

        if (NotifyReward != null)
        {
            NotifyReward(this);
        }

        DestroyReward();
    }

    public bool MarkedForDestroy
    {
        get { return _MarkedForDestroy; }
    }

    /// <summary>
    /// Ignored while paused or once the bubble is no longer clickable. Turning the raycast off
    /// blocks a second press. Reparenting to the scenario and moving last keeps the pop drawn on
    /// top.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_Paused && _IsClickable)
        {
            if (_RaycastTarget != null)
            {
                _RaycastTarget.raycastTarget = false;
            }

            transform.SetParent(_Scenario.transform);
            transform.SetAsLastSibling();

            Popping = true;
            _Clicked = true;
        }
    }

    /// <summary>
    /// True from the press until RefreshView handles the click or PlayPopSFX runs.
    /// </summary>
    public bool Popping { get; private set; }

    [SerializeField]
    public SkeletonGraphic _SkeletalAnimation;
    [SerializeField]
    public TextMeshProUGUI _QuantityText;

    /// <summary>
    /// Also blocks input while paused. The end tweens are toggled, not set, so pause and resume
    /// calls must alternate.
    /// </summary>
    public void HandlePause(bool paused)
    {
        _Paused = paused;

        if (_RaycastTarget != null)
        {
            _RaycastTarget.raycastTarget = !paused;
        }

        if (_TweenStarted)
        {
            foreach (Tween tween in _FinishTweens[Loot.RewardID])
            {
                tween.TogglePause();
            }
        }
    }
    
    public IEnumerator DelayHaptic()
    {
        yield return new WaitForSeconds(0.35f);
    }

    /// <summary>
    /// Builds an inline TextMeshPro sprite tag for the reward and waits for the popup. Every box
    /// type shares one icon, and oogi or snorkel get none.
    /// </summary>
    private IEnumerator PromptForAd()
    {
        string symbol;
        string name;

        string iconString = string.Empty;
        switch (Loot.RewardID.ToLower())
        {
            case "suds":
                iconString = "<sprite name=\"Suds\">";
                break;

            case "ducks":
                iconString = "<sprite name=\"Ducks\">";
                break;

            case "basicbox":
            case "goodbox":
            case "greatbox":
            case "superbox":
                iconString = "<sprite name=\"SuperBox\">";
                break;
        }

            Quadruple.Quad amount = (double)Loot.Quantity * (Loot.RewardID == "suds" ? Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorsPPS(true) : 1);
        // Execution resumes here only after the popup closes.
        yield return Singleton<BasicAnswerPopup>.Instance.OpenLocalizedPopupAndWait("string_Flyby_Title",
            Singleton<StringLocalization>.Instance.GetStringWithStringReplacement("string_Flyby_Watch", "{reward}", iconString + " " 
            + FormattingHelpers.SudCountToString(_LootAmount, out symbol, out name, false) + symbol), "string_Flyby_Nevermind", "string_Flyby_Yes");

        // Accepting hands control to TryShowAd listeners, and the reward is not granted here.
        // Declining logs the event and destroys the bubble with no reward.
        if (Singleton<BasicAnswerPopup>.Instance.SelectedButton == AnswerPopup<BasicAnswerPopup>.Button.Right)
        {
            if (TryShowAd != null)
            {
                TryShowAd(this);
            }
        }

        else
        {
            Singleton<AnalyticsManager>.Instance.TrackEvent("FlyByDeclinedAd", new Dictionary<string, object>()
            {
                { "Type", _Loot.RewardID },
                { "Quantity", _LootAmount },
                { "IsPremium", true }
            });
            DestroyReward();
        }
    }
}
