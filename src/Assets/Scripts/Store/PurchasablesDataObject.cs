/*
 * Lists the store's purchasable items and finds them by internal ID or by any of their store
 * product IDs. Each item carries display defaults for when store data is unavailable, its rewards,
 * and sale and visibility flags.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class PurchasablesDataObject : ScriptableObject
{
    [Serializable]
    public class Reward
    {
        /// <summary>
        /// A free-form reward kind; ProductItem recognises "ducks" and "suds" when building its
        /// reward label.
        /// </summary>
        public string Type;
        public int Quantity;
    }

    [Serializable]
    public class PurchasableData
    {
        public enum PurchasableType
        {
            IAP,
            Virtual
        }

        public string ID;
        [Tooltip("Name to display when in editor or when the IAP data cannot be reached.")]
        public string DisplayName;
        [Tooltip("Description to show when in editor or when the IAP data cannot be reached.")]
        [TextArea]
        public string DefaultDescription;
        public string ProductID;
        [Tooltip("The product ID to use in the event that the product is on sale.")]
        public string SaleProductID;
        [Tooltip("The product ID to see if product is on sale through app store")]
        public string AppStoreSaleProductID;
        public double DefaultPrice;
        [Tooltip("The icon sprite to display for this purchaseable (used in bundles)")]
        public Sprite Icon;
        public Reward[] Rewards;
        [Tooltip("Whether or not this product is currently on sale.")]
        public bool OnSale;
        [Tooltip("Whether or not this product is currently on sale via Appstore.")]
        public bool OnAppStoreSale;
        [Tooltip("Whether or not this product is a virtual good.")]
        public bool VirtualGood;
        [Tooltip("Whether this product doesn't appear until you've made a purchase")]
        public bool HideUntilPurchase;

        [Tooltip("Default duration of sale in days (bundle only)")]
        public int Duration = 3;
    }

    public PurchasableData[] Items;

    public PurchasableData FindPurchasableData(string ID)
    {
        // Linear search that returns the first item whose ID matches, or null.
        for (int i = 0; i < Items.Length; i++)
        {
            if (Items[i].ID == ID)
            {
                return Items[i];
            }
        }

        return null;
    }
    
    public PurchasableData FindDataForProductID(string ProductID)
    {
        for (int i = 0; i < Items.Length; i++)
        {
            // An item matches on its regular, sale or App Store sale product ID, so one lookup
            // serves any of them. If two items share an ID, the earlier one in Items wins.
            if (Items[i].ProductID == ProductID || Items[i].SaleProductID == ProductID || Items[i].AppStoreSaleProductID == ProductID)
            {
                return Items[i];
            }
        }

        return null;
    }

}
