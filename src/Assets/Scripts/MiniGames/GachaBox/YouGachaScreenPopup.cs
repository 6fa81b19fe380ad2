/*
 * Runs the gacha box opening sequence and then a summary of its rewards. RevealPopup hides the
 * tapped box and opens the main popup. It then starts a timed coroutine that flies a Spine box
 * animation into place, plays it, scales in the reward panel and rolls the first reward. Each
 * later tap on the reward view pops another reward until none are left; that closes the main
 * popup, restores the hidden box and builds a summary popup of totals. Closing the summary can,
 * for boxes that may be free, prompt for notifications or schedule the free box notification.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalraTra.Core;
using JalraTra.Core.Common;
using Quadruple;
using DG.Tweening;

public class YouGachaScreenPopup : MonoBehaviour
{
    [SerializeField] private Popup _PopupView;

    [SerializeField] private Popup _SummaryPopupView;

    [SerializeField] private Transform _PopupContainer;

    [SerializeField] private ScenarioView _ScenarioView;

	[SerializeField] private GachaRewardView _RewardView;

    [SerializeField] private Spine.Unity.SkeletonGraphic _GachaOpenSpine;

    [SerializeField] private GameObject _GachaSummaryItemPrefab;

    [SerializeField] private Transform _GachaSummaryItemContainer;

    [SerializeField] private GameObject _TapToContinue;

    private GachaDataObject _GachaInfo;

    private GachaBoxView _ShowingBox;

    /// <summary>
    /// The box object hidden while the popup is up; ShowHiddenBox reactivates it and clears this
    /// field, so the box is restored at most once per reveal.
    /// </summary>
    private Transform _OldGachaContainer;

    /// <summary>
    /// Set while the summary popup is up and blocks further reward rolls until
    /// HandleSummaryClosePressed or the next box-based RevealPopup clears it.
    /// </summary>
    private bool _ShowingSummary;

    /// <summary>
    /// Copied from the box at reveal time and read only when the summary closes, to decide whether
    /// notification handling runs.
    /// </summary>
    private bool _CanBeFree;

    #region Monobehaviours

    /// <summary>
    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods is called the first time.
    /// </summary>
    private void Start()
    {
        _RewardView.OnClicked += HandleRollReward;
        // A tap counts only when the reward view reports ready, rewards remain, and the main gacha
        // popup is the active popup, so taps made while another popup is on top are ignored.
        _RewardView.OnCondition += delegate() {
            if(!_RewardView.ReadyToContinue)
                return false;
            return _RewardView.RewardsLeft > 0 
                && Singleton<PopupManager>.Instance.ActivePopup == _PopupView;
        };
    }

    public void HandleRollReward(InteractableView view)
    {
        // A null view marks the call from the reveal coroutine, which skips the tap condition; a
        // showing summary blocks both kinds of call.
        if(_ShowingSummary || (!_RewardView.CheckCondition() && view != null))
            return;
        GachaDataObject.GachaRewardResult result = _RewardView.PopNextReward();
        // A None result means the rewards are used up, so the main popup closes, which restores
        // the hidden box, and the summary opens; any other result needs no action here.
        if(result.Type == GachaDataObject.RewardType.None)
        {
            this.ClosePopup();
            this.ShowSummaryPopup();
        }
    }

    public void HandleSweetClick()
    {
        // Adds one to the current scenario's ducky bank pool and closes the popup without going
        // through the summary.
        Singleton<PrideRixSave>.Instance.CurrentScenario.AddToDuckyBankPool(1);
        this.ClosePopup();
    }

    #endregion

    #region Public Methods

    public void RevealPopup(GachaBoxView box, Transform startTransform)
    {
        // Summary rows from an earlier opening are removed and the summary flag is reset, so rolls
        // are accepted again.
        ClearSpawnedSummaryItems();
        _ShowingSummary = false;
        _ShowingBox = box;
        _OldGachaContainer = startTransform;
        // The box stays hidden until ClosePopup calls ShowHiddenBox.
        _OldGachaContainer.gameObject.SetActive(false);
        _CanBeFree = box.CanBeFree;
        RevealPopup(box.BoxID, startTransform.position);
    }

    /// <summary>
    /// Can also be called directly with an ID and a world position; then no box is hidden by this
    /// call, and _CanBeFree keeps whatever value the last box-based reveal left.
    /// </summary>
    public void RevealPopup(string boxID, Vector3 spawnPosition)
    {
        _PopupView.OpenPopup();
        // The rewards must already be in _RewardView before the coroutine ends, since its last
        // step pops the first reward; RewardPlayer fills them.
        StartCoroutine(RevealPopupInternal(boxID, spawnPosition));
    }

    public void ClosePopup()
    {
        _PopupView.ClosePopup();
        ShowHiddenBox();
    }

    public void RewardPlayer(GachaDataObject info)
    {
        _RewardView.SetData(info);
        _GachaInfo = info;
    }

    public bool IsOpen()
    {
        return _PopupView.IsOpen;
    }

    public void RefreshView()
    {
    }

    public void HandleSummaryClosePressed()
    {
        _ShowingSummary = false;
        ClearSpawnedSummaryItems();
        _SummaryPopupView.ClosePopup();
        // When the check flag is unset and NotificationsStatus is not 2, the prompt coroutine
        // runs; in every other case the free box notification is set right away.
        if(_CanBeFree)
        {
            if(!Singleton<PrideRixSave>.Instance.CheckedNotificationsForFreeBox && Singleton<PrideRixSave>.Instance.NotificationsStatus != 2)
            {
                StartCoroutine(PromptForNotifications());
            }
            else
            {
                Singleton<PrideRixSave>.Instance.SetNotificationForFreeJuiceBox();
            }
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Timeline: a 0.5 s fly-in from the spawn position to the parent's centre, growing from half
    /// to full scale. Then the open sound plays and the animation runs, and 1.8 s later the reward
    /// panel scales up from 0.01 over 0.5 s. Tap-to-continue appears 0.5 s after that, and 0.3 s
    /// later the first reward rolls, about 3.1 s in all.
    /// </summary>
    private IEnumerator RevealPopupInternal(string boxID, Vector3 spawnPosition)
    {
        _PopupContainer.localScale = Vector3.one * 0.01f;
        _PopupContainer.gameObject.SetActive(false);
        _TapToContinue.SetActive(false);
        _GachaOpenSpine.gameObject.SetActive(true);
        _GachaOpenSpine.transform.localScale = Vector3.one * 0.5f;
        _GachaOpenSpine.transform.position = spawnPosition;
        // Fallback skin for any box ID not matched below; the chosen skin name is also used as the
        // animation name.
        string skinName = "Gacha_box_xcode";
        switch(boxID)
        {
            case "BasicBox":
                skinName = "Gacha_box_basic";
                break;
            case "GoodBox":
                skinName = "Gacha_box_good";
                break;
            case "GreatBox":
                skinName = "Gacha_box_great";
                break;
            case "SuperBox":
                skinName = "Gacha_box_super";
                break;
            
        }

        _GachaOpenSpine.Skeleton.SetSkin(skinName);
        _GachaOpenSpine.AnimationState.SetAnimation(0, skinName, false);
        // Updating once with zero time applies the animation's first frame, and the zero time
        // scale holds that pose during the fly-in until it is set back to 1.
        _GachaOpenSpine.Update(0);
        _GachaOpenSpine.AnimationState.TimeScale = 0;
        float time = 0.5f;
        _GachaOpenSpine.transform.DOLocalMove(Vector3.zero, time);
        _GachaOpenSpine.transform.DOScale(Vector3.one, time);
        yield return new WaitForSeconds(time);
        Singleton<SFXController>.Instance.PlayOneShot("Store", "GachaOpen");
        _GachaOpenSpine.AnimationState.TimeScale = 1;
        yield return new WaitForSeconds(1.8f);
        _PopupContainer.gameObject.SetActive(true);
        _PopupContainer.DOScale(1, time);
        yield return new WaitForSeconds(0.5f);
        _TapToContinue.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        HandleRollReward(null);
    }

    private void ShowHiddenBox()
    {
        if(_OldGachaContainer != null)
        {
            _OldGachaContainer.gameObject.SetActive(true);
            _OldGachaContainer = null;
        }
    }

    private void ShowSummaryPopup()
    {
        _ShowingSummary = true;
        double totalSuds = 0;
        double totalDucks = 0;
        double totalWarps = 0;
        Dictionary<string, double> shardSummary = new Dictionary<string, double>();

        // Sums quantities per reward type, and shards are grouped by their target: two shard
        // rewards for the same target with quantities 2 and 3 give one row labelled x5. Types not
        // listed in the switch are ignored.
        foreach(GachaDataObject.GachaRewardResult  reward in _RewardView.Rewards)
        {
            switch(reward.Type)
            {
                case GachaDataObject.RewardType.Currency:
                    totalSuds += reward.Quantity;
                    break;
                case GachaDataObject.RewardType.Shard:
                    if(shardSummary.ContainsKey(reward.Target))
                    {
                        shardSummary[reward.Target] += reward.Quantity;
                    }
                    else
                    {
                        shardSummary.Add(reward.Target, reward.Quantity);
                    }
                    break;
                case GachaDataObject.RewardType.TimeWarp:
                    totalWarps += reward.Quantity;
                    break;
                case GachaDataObject.RewardType.Ducks:
                    totalDucks += reward.Quantity;
                    break;
            }
        }
        // Rows are spawned in this order: one per shard target, then a single currency, ducks and
        // time warp row, each only when its total is positive.
        foreach(KeyValuePair<string, double> pair in shardSummary)
        {
            GameObject obj = GameObject.Instantiate(_GachaSummaryItemPrefab, _GachaSummaryItemContainer);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            GachaSummaryItem item = obj.GetComponent<GachaSummaryItem>();
            if(item != null)
            {
                item.SetShardData(pair.Key,"x" + pair.Value);
            }
        }
        if(totalSuds > 0)
        {
            // The currency total is multiplied by the value GetGeneratorsPPS(false, true) returns
            // before formatting, so the row shows that product rather than the raw count, followed
            // by the formatter's suffix.
            Quad total = Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorsPPS(false, true) * (Quad)totalSuds;
            string suffix = string.Empty;
            string name = string.Empty;
            string value = FormattingHelpers.SudCountToString(total, out suffix, out name); 
            GameObject obj = GameObject.Instantiate(_GachaSummaryItemPrefab, _GachaSummaryItemContainer);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            GachaSummaryItem item = obj.GetComponent<GachaSummaryItem>();
            if(item != null)
            {
                item.SetData(GachaDataObject.RewardType.Currency, value + suffix );
            }
        }
        if(totalDucks > 0)
        {
            GameObject obj = GameObject.Instantiate(_GachaSummaryItemPrefab, _GachaSummaryItemContainer);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            GachaSummaryItem item = obj.GetComponent<GachaSummaryItem>();
            if(item != null)
            {
                item.SetData(GachaDataObject.RewardType.Ducks, "x"+totalDucks.ToString());
            }
        }
        if(totalWarps > 0)
        {
            GameObject obj = GameObject.Instantiate(_GachaSummaryItemPrefab, _GachaSummaryItemContainer);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            GachaSummaryItem item = obj.GetComponent<GachaSummaryItem>();
            if(item != null)
            {
                item.SetData(GachaDataObject.RewardType.TimeWarp, "x"+totalWarps.ToString());
            }
        }
        _SummaryPopupView.OpenPopup();
    }

    private void ClearSpawnedSummaryItems()
    {
        // Destroy takes effect at the end of the frame, so the children stay in place during this
        // loop; walking backwards keeps each index valid either way.
        for(int i = _GachaSummaryItemContainer.childCount-1; i >= 0; i--)
        {
            Transform child = _GachaSummaryItemContainer.GetChild(i);
            Destroy(child.gameObject);
        }
    }

    private IEnumerator PromptForNotifications()
    {
        // If the notification popup cannot be shown, nothing is recorded, so the prompt is tried
        // again the next time the check runs.
        if(Singleton<NotificationsController>.Instance.TryToShowPopup(Singleton<StringLocalization>.Instance.GetString("string_Notification_AdTest")))
        {
            // Polls each frame until the popup is dismissed, then marks the check done, saves, and
            // schedules the free box notification.
            while(Singleton<NotificationsController>.Instance.IsPopupOpen())
                yield return null;
            Singleton<PrideRixSave>.Instance.CheckedNotificationsForFreeBox = true;
            Singleton<PrideRixSave>.Instance.SaveData();
            Singleton<PrideRixSave>.Instance.SetNotificationForFreeJuiceBox();
        }
    }

    #endregion
}
