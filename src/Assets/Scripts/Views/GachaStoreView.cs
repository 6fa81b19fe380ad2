/*
 * Runs the store screen's gacha boxes and premium store items, spending box inventory or premium
 * currency from the current scenario in the PrideRixSave singleton. SetData binds each box to its
 * saved gacha data and hands this view to the box. UseBox spends on a box, rewards the player
 * through the reveal popup and, for boxes that can be free, either asks once for notification
 * permission or schedules the free-box notification. Store items are wired to the click handler as
 * they are added. The TimeWarp product confirms through the shared answer popup before it charges
 * the player and grants currency.
 */
using System.Collections;
using System.Collections.Generic;
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.UI;
using Quadruple;

public class GachaStoreView : MonoBehaviour
{
    #region Variables

    [SerializeField] StoreScreenPopup _StoreScreenPopup;
    [SerializeField] YouGachaScreenPopup _YouGachaPopup;
    [SerializeField] GachaCodePopup _CodePopup;
    [SerializeField] GachaPreviewView _GachaPreviewPopup;

    [SerializeField]
    GachaBoxView[] _Boxes;
    /// <summary>
    /// Grows by one entry on each AddStoreItem call.
    /// </summary>
    [SerializeField] List<StoreItemView> _StoreItems = new List<StoreItemView>();

    #endregion

    #region Complex Properties

    public bool StoreActive
    {
        get
        {
            return _StoreScreenPopup.PopupOpen;
        }
    }
    public GachaPreviewView GachaPreviewPopup
    {
        get
        {
            return _GachaPreviewPopup;
        }
    }

    #endregion

    #region Methods

    public void SetData()
    {
        // Null slots in the array are skipped, so they get no data.
        foreach (GachaBoxView box in _Boxes)
        {
            if (box != null)
            {
                var dataObject = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.GetGachaData(box.BoxID);
                box.SetData(dataObject, this);
            }
        }
    }

    public void RefreshView()
    {
        foreach (GachaBoxView box in _Boxes)
        {
            box.RefreshView();
        }
    }

    public void AddStoreItem(StoreItemView item)
    {
        // The handler is subscribed before SetData runs; adding the same item twice subscribes it
        // twice and lists it twice.
        item.OnClick += HandlePremiumPurchaseItemClicked;
        item.SetData();
        _StoreItems.Add(item);
    }

    public void UseBox(GachaBoxView box)
    {
        if (box != null)
        {
            bool spendSuccessful = false;
            // Stored inventory is spent before any currency. A box with inventory costs one unit
            // and no currency.
            if (box.Inventory > 0)
            {
                box.ChangeInventory(-1);
                spendSuccessful = true;
            }
            else if (box.IsFree || (!box.CanBeFree && Singleton<PrideRixSave>.Instance.CurrentScenario.PremiumCurrency >= box.Price))
            {
                // Boxes that can be free cost nothing. Otherwise the full price is taken: with
                // Price 50 and 80 currency, 30 is left.
                int cost = box.CanBeFree ? 0 : box.Price;
                Singleton<PrideRixSave>.Instance.CurrentScenario.ChangePremiumCurrency(-cost);
                spendSuccessful = true;
            }

            if (spendSuccessful)
            {
                _YouGachaPopup.RewardPlayer(box.GachaInfo);
                _YouGachaPopup.RevealPopup(box, box.JuiceboxIcon.transform);


                // The notification step runs only after a successful spend.
                if (box.CanBeFree)
                {
                    // The permission prompt is tried only until it has been checked once and only
                    // while notifications are available; after that the notification is scheduled
                    // directly.
                    if (!Singleton<PrideRixSave>.Instance.CheckedNotificationsForFreeBox && Singleton<PrideRixSave>.Instance.NotificationsStatus != NotificationsStatus.Unavailable)
                        StartCoroutine(PromptForNotifications());
                    else
                        Singleton<PrideRixSave>.Instance.SetNotificationForFreeJuiceBox();
                }
            }
        }
    }

    public void HandleCodeInputClick()
    {
    }

    public void HandlePremiumPurchaseItemClicked(StoreItemView item)
    {
        string product = item.Product;
        switch (product)
        {
            case "TimeWarp":

                // The grant is one hour of current generator output per unit bought: production
                // per second × HourLength × Quantity.
                Quad amount = Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorsPPS() * Constants.HourLength * item.Quantity;

                string name = null;
                string symbol = null;
                // The symbol is written into the localized body after the formatted amount; the
                // name output is not used here.
                string sudCount = FormattingHelpers.SudCountToString(amount, out symbol, out name);
                string desc = Singleton<StringLocalization>.Instance.GetStringWithStringReplacement("string_Store_TimeWarpBody", "{sudsAmount}", sudCount + " " + symbol);

                StartCoroutine(PromptForTimewarpPurchase(item, amount, "Do the Timewarp", desc, "Yes", "Cancel"));
                break;


            default:
                break;

        }
    }

    public bool GachaAvailable()
    {
        // Returns true at the first box that is free or has inventory. An empty array gives false.
        for (int i = 0; i < this._Boxes.Length; i++)
        {
            if (this._Boxes[i].IsFree || this._Boxes[i].Inventory > 0)
                return true;
        }
        return false;
    }

#endregion

#region Coroutines

IEnumerator PromptForTimewarpPurchase(StoreItemView item, Quad amount, string title, string desc, params string[] buttons)
    {
        int quantity = item.Quantity;
        int cost = item.Cost;
        // The purchase fails only when there is no stored TimeWarp inventory and too little
        // currency.
        if (item.StoredInventory <= 0 && Singleton<PrideRixSave>.Instance.CurrentScenario.PremiumCurrency < cost)
        {
            // The body shows the shortfall: with a cost of 100 and 40 currency, it shows 60.
            Singleton<BasicAnswerPopup>.Instance.OpenPopup(Singleton<StringLocalization>.Instance.GetString("string_Store_TimeWarpFailedTitle"), 
                Singleton<StringLocalization>.Instance.GetStringWithIntReplacement("string_Store_TimeWarpFailedBody", "{ducksAmount}", (cost - (int)Singleton<PrideRixSave>.Instance.CurrentScenario.PremiumCurrency)),
                Singleton<StringLocalization>.Instance.GetString("string_Generic_OkButton"), null);

            yield return null;
        }
        else
        {
            yield return Singleton<BasicAnswerPopup>.Instance.OpenPopupAndWait(
                Singleton<StringLocalization>.Instance.GetString("string_Store_TimeWarpTitle"),
                desc,
                Singleton<StringLocalization>.Instance.GetString("string_Generic_YesButton"),
                Singleton<StringLocalization>.Instance.GetString("string_Generic_CancelButton")
            );
            // The left button is the localized Yes button, so Cancel charges and grants nothing.
            if (Singleton<BasicAnswerPopup>.Instance.SelectedButton == BasicAnswerPopup.Button.Left)
            {
                // Stored inventory is used before currency, removing Quantity units.
                if (item.StoredInventory > 0)
                    Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeInventory("TimeWarp", -quantity);
                else if (Singleton<PrideRixSave>.Instance.CurrentScenario.PremiumCurrency >= cost)
                    Singleton<PrideRixSave>.Instance.CurrentScenario.ChangePremiumCurrency(-cost);

                Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeCurrency(amount);

                // Waits for the popup to close so the coroutine does not end while it is still
                // showing.
                while (!Singleton<BasicAnswerPopup>.Instance.IsClosed())
                {
                    yield return null;
                }
            }
        }
    }

    IEnumerator PromptForNotifications()
    {
        // If the popup cannot be shown, nothing is marked or saved, so the prompt is tried again
        // on the next free box.
        if(Singleton<NotificationsController>.Instance.TryToShowPopup(Singleton<StringLocalization>.Instance.GetString("string_Notification_AdTest")))
        {
            while(Singleton<NotificationsController>.Instance.IsPopupOpen())
            {
                yield return null;
            }
            // The flag is saved before scheduling, so the prompt is not shown again.
            Singleton<PrideRixSave>.Instance.CheckedNotificationsForFreeBox = true;
            Singleton<PrideRixSave>.Instance.SaveData();

            Singleton<PrideRixSave>.Instance.SetNotificationForFreeJuiceBox();
        }
    }

    #endregion


}
