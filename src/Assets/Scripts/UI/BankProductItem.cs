/*
 * Shop entry for a currency bank product that can swap its listed product for a sale product. A
 * first-purchase sale applies while the player has never made a purchase and the linked starter
 * bundle's timed sale is not running. Otherwise a separate app-store sale product is used, but
 * only when it is cheaper. TryAssignMarketProduct chooses the product when market data arrives,
 * and Update rechecks the sale each frame.
 */
using JalraTra.Core.Common;
using JalraTra.Core.Purchasing;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class BankProductItem : ProductItem
{
    #region Public Fields

    public TextMeshProUGUI SalePriceText;
    public GameObject SaleBanner;
    public BundleProductItem StarterItem;

    #endregion

    #region Protected Fields

    protected PurchasingManager.MarketProduct _AppStoreProduct;

    #endregion

    #region Public Properties

    public PurchasingManager.MarketProduct AppStoreProduct
    {
        get
        {
            return _AppStoreProduct;
        }
    }

    #endregion

    #region Public Events

    public bool Consumed { get; private set; }

    /// <summary>
    /// Marks this item consumed and records the purchase in the current scenario under the data's
    /// ID. With no data, only the flag is set.
    /// </summary>
    public void ConsumeBundle()
    {
        Consumed = true;

        if (_Data != null)
        {
            PrideRixSave.Instance.CurrentScenario.PurchaseBundle(_Data.ID);
        }
    }

    #endregion

    #region ProductItem Implementation

    /// <summary>
    /// Requires StarterItem to be assigned; the starter's remaining time is discarded.
    /// </summary>
    public bool IsOnSale()
    {
        double timeLeft;
        return (!PrideRixSave.Instance.HasMadePurchase && !StarterItem.IsOnSale(out timeLeft));
    }

    protected override void SetProduct(PurchasablesDataObject.PurchasableData data, PurchasingManager.MarketProduct product)
    {
        data.OnSale = IsOnSale();
        base.SetProduct(data, product);
    }

    public override void TryAssignMarketProduct(PurchasablesDataObject.PurchasableData pd, List<PurchasingManager.MarketProduct> marketProducts)
    {
        base.TryAssignMarketProduct(pd, marketProducts);

        pd.OnSale = IsOnSale();

        // During the first-purchase sale, the product matching SaleProductID replaces _Product and
        // its price is shown. If the market list lacks that product, the banner is hidden.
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
                SaleBanner.SetActive(false);
            }
            else
            {
                _Product = MarketProduct;

                SaleBanner.SetActive(true);

                if (SalePriceText != null)
                {
                    SalePriceText.text = MarketProduct.LocalizedPrice;
                }
            }
        }

        // The app-store sale product is looked up whenever its ID is set, even during the
        // first-purchase sale, so Update can switch to it later. _AppStoreProduct becomes null
        // when the market list lacks it.
        if (!string.IsNullOrEmpty(pd.AppStoreSaleProductID))
        {
            PurchasingManager.MarketProduct MarketProduct = null;
            foreach (var product in marketProducts)
            {
                if (product.ProductIdentifier == pd.AppStoreSaleProductID)
                {
                    MarketProduct = product;
                    break;
                }
            }

            _AppStoreProduct = MarketProduct;

            if (!pd.OnSale)
            {
                SetToAppStoreSale();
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

        bool wasOnSale = _Data.OnSale;
        _Data.OnSale = IsOnSale();

        if (_Data.OnSale)
        {
            SaleBanner.SetActive(true);
        }
        else
        {
            if (AppStoreProduct != null)
            {
                // wasOnSale limits the switch to the frame on which the first-purchase sale ends,
                // instead of every frame.
                if (wasOnSale)
                {
                    SetToAppStoreSale();
                }
                // This runs after SetToAppStoreSale, so the banner is shown whenever an app-store
                // product is assigned.
                SaleBanner.SetActive(true);
            }
            else
            {
                SaleBanner.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Switches only to a strictly cheaper app-store product. A current price of 4.99 against an
    /// app-store price of 2.99 switches and shows that price, while an equal or higher price hides
    /// the banner and keeps _Product.
    /// </summary>
    private void SetToAppStoreSale()
    {
        if (_AppStoreProduct == null || _Product.Price > _AppStoreProduct.Price)
        {
            if (_AppStoreProduct == null)
            {
                Debug.Log("[BundleProductItem] Could not get sale IAP product: " + ProductKey);
                SaleBanner.SetActive(false);
            }
            else
            {
                _Product = _AppStoreProduct;
                SaleBanner.SetActive(true);

                if (SalePriceText != null)
                {
                    SalePriceText.text = _AppStoreProduct.LocalizedPrice;
                }
            }
        }
        else
        {
            SaleBanner.SetActive(false);
        }
    }

    #endregion
}
