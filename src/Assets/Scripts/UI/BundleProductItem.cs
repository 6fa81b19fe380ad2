/*
 * Shop entry for a bundle offered for a limited time after its sale start. IsOnSale compares the
 * time since the scenario recorded that start against the data's Duration in days.
 * TryAssignMarketProduct swaps in the sale product, and Update refreshes the banner and countdown
 * each frame. Once the scenario records the bundle as bought, the entry hides itself, and
 * BankProductItem reads IsOnSale to decide its own sale.
 */
using JalraTra.Core.Common;
using JalraTra.Core.Purchasing;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BundleProductItem : ProductItem
{
    #region Public Fields

    public TextMeshProUGUI DescriptionText;
    public TextMeshProUGUI SalePriceText;
    public TextMeshProUGUI TimeRemainingText;
    public GameObject LimitedTimeBanner;
    public Image IconImage;

    /// <summary>
    /// Seconds left in the sale as of the last Update, or -1 when the bundle is not on sale.
    /// </summary>
    public double TimeLeft { get; private set; }

    #endregion

    #region Public Events

    public bool Consumed { get; private set; }

    public void ConsumeBundle()
    {
        Consumed = true;

        if (_Data != null)
        {
            PrideRixSave.Instance.CurrentScenario.PurchaseBundle(_Data.ID);
        }

        // Hiding the GameObject also stops its Update, so the countdown no longer refreshes.
        gameObject.SetActive(false);
    }

    #endregion

    #region ProductItem Implementation

    /// <summary>
    /// A negative elapsed time counts as not on sale. Duration is in days, so Duration 2 gives
    /// 172800 seconds and an elapsed time of 100000 leaves 72800 and returns true. Once the elapsed
    /// time reaches the limit, timeLeft falls through to -1.
    /// </summary>
    public bool IsOnSale(out double timeLeft)
    {
        if (_Data != null)
        {
            double time = PrideRixSave.Instance.CurrentScenario.GetTimeSinceBundleSaleStartTime(_Data.ID);
            if (time >= 0)
            {
                double timeToSale = _Data.Duration * 24 * 60 * 60;
                timeLeft = timeToSale - time;

                if (time < timeToSale)
                {
                    return true;
                }
            }
        }

        timeLeft = -1;
        return false;
    }

    protected override void SetProduct(PurchasablesDataObject.PurchasableData data, PurchasingManager.MarketProduct product)
    {
        // An already bought bundle is consumed and hidden before base.SetProduct runs.
        if (PrideRixSave.Instance.CurrentScenario.HasPurchasedBundle(data.ID))
        {
            ConsumeBundle();
            return;
        }

        double timeLeft = 0;
        data.OnSale = IsOnSale(out timeLeft);

        base.SetProduct(data, product);

        if (DescriptionText != null)
        {
            DescriptionText.text = data.DefaultDescription;
        }

        if (IconImage != null)
        {
            IconImage.sprite = data.Icon;
        }

    }

    public override void TryAssignMarketProduct(PurchasablesDataObject.PurchasableData pd, List<PurchasingManager.MarketProduct> marketProducts)
    {
        base.TryAssignMarketProduct(pd, marketProducts);

        // The banner starts hidden and is shown only when the sale product is found.
        LimitedTimeBanner.SetActive(false);

        double timeLeft = 0;
        pd.OnSale = IsOnSale(out timeLeft);

        if (pd.OnSale)
        {
            PurchasingManager.MarketProduct MarketProduct = null;
            foreach (var product in marketProducts)
            {
                if (product.ProductIdentifier == pd.SaleProductID)
                {
                    MarketProduct = product;
                    break;
                }
            }

            if (MarketProduct == null)
            {
                Debug.Log("[BundleProductItem] Could not get sale IAP product: " + ProductKey);
                LimitedTimeBanner.SetActive(false);
            }
            else
            {
                _Product = MarketProduct;

                TimeRemainingText.text = FormattingHelpers.TimeToString(timeLeft, false);

                LimitedTimeBanner.SetActive(true);

                if (SalePriceText != null)
                {
                    SalePriceText.text = MarketProduct.LocalizedPrice;
                }
            }
        }
    }

    #endregion

    #region Unity Methods

    private void Update()
    {
        if (_Data == null)
        {
            return;
        }

        double timeLeft = 0;
        _Data.OnSale = IsOnSale(out timeLeft);

        TimeLeft = timeLeft;

        if (_Data.OnSale)
        {
            LimitedTimeBanner.SetActive(true);

            // The countdown text is rebuilt every frame while the sale runs.
            TimeRemainingText.text = FormattingHelpers.TimeToString(timeLeft, false);
        }
        else
        {
            LimitedTimeBanner.SetActive(false);
        }
    }

    #endregion
}
