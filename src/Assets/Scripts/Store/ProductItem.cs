/*
 * Shows one store entry and reports clicks to listeners. TryAssignMarketProduct matches a
 * PurchasableData to a market product by ProductID and then calls SetProduct. SetProduct fills the
 * title and price labels, preferring the store's localized text and falling back to the data's
 * defaults. It also builds the reward label and keeps both objects for the Product and Data
 * properties. Entries marked HideUntilPurchase are shown only once the save records a purchase.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ProductItem : MonoBehaviour
{
    public bool VirtualProduct;
    public string ProductKey;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI PriceText;
    public TextMeshProUGUI RewardText;

    protected JalraTra.Core.Purchasing.PurchasingManager.MarketProduct _Product;
    protected PurchasablesDataObject.PurchasableData _Data;

    public JalraTra.Core.Purchasing.PurchasingManager.MarketProduct Product { get { return _Product; } }
    public PurchasablesDataObject.PurchasableData Data { get { return _Data; } }

    public delegate void OnClickDelegate(ProductItem item);
    public event OnClickDelegate OnClick;

    protected virtual void Start()
    {
    }

    public virtual void HandleClick()
    {
        // Raises OnClick with this item; nothing happens if no listener is attached.
        OnClick?.Invoke(this);
    }

    public virtual void TryAssignMarketProduct(PurchasablesDataObject.PurchasableData pd, List<JalraTra.Core.Purchasing.PurchasingManager.MarketProduct> marketProducts)
    {
        JalraTra.Core.Purchasing.PurchasingManager.MarketProduct foundProduct = null;
        foreach (var product in marketProducts)
        {
            // Only ProductID is compared, and the first matching product is kept.
            if (product.ProductIdentifier == pd.ProductID)
            {
                foundProduct = product;
                break;
            }
        }

        if (foundProduct == null)
        {
            Debug.Log("[ProductItem] Could not get IAP product: " + ProductKey);
        }
        
        // SetProduct runs even when no product was found, so the labels still show the data's
        // defaults.
        SetProduct(pd, foundProduct);
    }

    protected virtual void SetProduct(PurchasablesDataObject.PurchasableData data, JalraTra.Core.Purchasing.PurchasingManager.MarketProduct product)
    {
        if (TitleText != null)
        {
            TitleText.text = data.DisplayName;
            if (product != null)
            {
                TitleText.text = product.LocalizedTitle;
            }
        }
        if (PriceText != null)
        {
            PriceText.text = data.DefaultPrice.ToString();
            if (product != null)
            {
                PriceText.text = product.LocalizedPrice;
            }
        }
        if (RewardText != null && data.Rewards.Length > 0)
        {
            // Builds a TextMeshPro sprite tag from the first reward only. Example: type "ducks"
            // with quantity 50 gives <sprite name="Ducks">50.
            string rewardText = "<sprite name=\"";
            switch (data.Rewards[0].Type)
            {
                case "ducks":
                    rewardText += "Ducks\">";
                    break;
                case "suds":
                    rewardText += "Suds\">";
                    break;
            }
            rewardText += data.Rewards[0].Quantity.ToString();
            RewardText.text = rewardText;
        }

        _Product = product;
        _Data = data;

        // When HideUntilPurchase is false, the object's active state is left untouched.
        if (_Data != null && _Data.HideUntilPurchase)
        {
            if (!JalraTra.Core.Common.Singleton<PrideRixSave>.Instance.HasMadePurchase)
            {
                this.gameObject.SetActive(false);
            }
            else
            {
                this.gameObject.SetActive(true);
            }
        }
    }
}
