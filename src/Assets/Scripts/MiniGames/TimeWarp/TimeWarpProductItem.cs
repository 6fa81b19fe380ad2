/*
 * Store item for time warps, priced by its default price in Ducks with no market product. Every
 * frame, Update recomputes the reward as eight HourLength units of generator PPS and refreshes the
 * reward text and the owned-count display. UseTimeWarp removes one "TimeWarp" inventory entry and
 * starts a coroutine. The coroutine plays the animation and sound, adds the reward to the currency
 * counter after 1.75 s, waits for the animation's completion event, then waits 0.25 s more and
 * grants the reward.
 */
using UnityEngine;
using JalraTra.Core.Common;
using JalraTra.Core.Purchasing;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class TimeWarpProductItem : ProductItem
{
    public GameObject InventoryParent;
    public TextMeshProUGUI InventoryCountText;
    public TextMeshProUGUI SudCountText;
    public GameObject UseButton;
    public MiniGameCurrencyCounter CurrencyCounter;

    /// <summary>
    /// Written every frame by Update. The coroutine adds whatever value it holds at that moment.
    /// </summary>
    private Quadruple.Quad _RewardSudsQuad;
    private string _RewardSuds = string.Empty;
    private OneHitSpineAnimation _Animation;
    private bool _UseAnimationOver;

    public string RewardSuds { get { return _RewardSuds; } }
    public bool HasInventory { get { return Singleton<PrideRixSave>.Instance.CurrentScenario.GetInventoryAmount("TimeWarp") > 0; } }

    public bool UseTimeWarp(OneHitSpineAnimation animation)
    {
        int inventoryCount = Singleton<PrideRixSave>.Instance.CurrentScenario.GetInventoryAmount("TimeWarp");

        // When nothing is owned, the method returns false and changes nothing.
        if (inventoryCount > 0)
        {
            // The inventory entry is removed before the coroutine starts.
            Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeInventory("TimeWarp", -1);
            StartCoroutine(UseTimeWarpCoroutine(animation));

            return true;
        }

        return false;
    }

    void OnTimeWarpAnimationComplete()
    {
        // Unsubscribes so the handler runs once per use and does not stay attached to a reused
        // animation.
        _Animation.OnAnimationComplete -= OnTimeWarpAnimationComplete;
        _UseAnimationOver = true;
    }

    IEnumerator UseTimeWarpCoroutine(OneHitSpineAnimation animation)
    {
        if (animation == null)
        {
            yield break;
        }

        _UseAnimationOver = false;
        // Subscribed before ShowAnimation so the completion event cannot fire before the handler
        // is attached.
        animation.OnAnimationComplete += OnTimeWarpAnimationComplete;
        animation.ShowAnimation(false);

        Singleton<SFXController>.Instance.PlayOneShot("Store", "TimeWarp");

        yield return new WaitForSeconds(1.75f);

        if (CurrencyCounter != null)
        {
            CurrencyCounter.ShowCounter();
            CurrencyCounter.AddCurrency(_RewardSudsQuad);
        }

        // Stored so the completion handler can unsubscribe from this animation.
        _Animation = animation;

        // Polls once per frame until the completion handler sets the flag.
        while (!_UseAnimationOver)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.25f);

        if (CurrencyCounter != null)
        {
            CurrencyCounter.CloseCounterAndGrantReward();
        }
    }

    protected override void SetProduct(PurchasablesDataObject.PurchasableData data, PurchasingManager.MarketProduct product)
    {
        _Data = data;
        // The price text always uses the data's default price with a Ducks sprite tag.
        PriceText.text = "<sprite name=\"Ducks\">" + data.DefaultPrice.ToString();
    }

    public override void TryAssignMarketProduct(PurchasablesDataObject.PurchasableData pd, List<PurchasingManager.MarketProduct> marketProducts)
    {
        // The market products are ignored and SetProduct gets a null product.
        SetProduct(pd, null);
    }

    protected override void Start()
    {
        base.Start();
    }

    private void Update()
    {
        // Reward = PPS × HourLength × 8. With a PPS of 10 and an HourLength of h, the reward is
        // 80·h.
        _RewardSudsQuad = Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorsPPS(true, true) * (Quadruple.Quad)Constants.HourLength * (Quadruple.Quad)8L;

        string symbol;
        string name;
        string sudCount = FormattingHelpers.SudCountToString(_RewardSudsQuad, out symbol, out name);
        _RewardSuds = string.Concat("<sprite name=\"Suds\">", sudCount, symbol);

        SudCountText.text = _RewardSuds;

        // The owned count and the use button appear only while at least one time warp is owned.
        if (HasInventory)
        {
            InventoryParent.SetActive(true);
            InventoryCountText.text = Singleton<PrideRixSave>.Instance.CurrentScenario.GetInventoryAmount("TimeWarp").ToString();
            UseButton.SetActive(true);
        }
        else
        {
            InventoryParent.SetActive(false);
            UseButton.SetActive(false);
        }
    }
}
