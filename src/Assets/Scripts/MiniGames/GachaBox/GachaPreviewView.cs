/*
 * Drives the popup that previews a gacha box and lets the player open it. ShowPopup stores the
 * selected box, shows its name, spawns its icon and one GachaPreviewItem per preview.
 * HandleClosePressed destroys those spawned objects before closing. While the popup is open,
 * Update calls RefreshView every frame to keep the button's sprite, colour and text current.
 * HandleBuyPressed checks owned copies, premium currency and the free timer, and spends the
 * matching resource. BoughtBox then rewards the player through the reveal popup and, for a free
 * box, restarts its free timer and saves.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using JalraTra.Core.Common;

public class GachaPreviewView : MonoBehaviour
{

    [SerializeField]
    AnimatedPopupView _Popup;
    [SerializeField]
    Transform _IconContainer;
    [SerializeField]
    GameObject _ItemPrefab;
    [SerializeField]
    Transform _ItemContainer;
    [SerializeField]
    TextMeshProUGUI _GachaName;
    [SerializeField]
    TextMeshProUGUI _PriceText;
    [SerializeField]
    YouGachaScreenPopup _YouGachaPopup;
    [SerializeField]
    Image _ButtonBG;
    [SerializeField]
    Sprite _NormalBG;
    [SerializeField]
    Sprite _OpenBG;

    /// <summary>
    /// Set by ShowPopup. RefreshView and HandleBuyPressed dereference it, so they depend on
    /// ShowPopup having run first.
    /// </summary>
    GachaBoxView _SelectedGacha;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The countdown and owned-count text change over time, so the button is refreshed every
        // frame while the popup is open.
        if (_Popup.IsOpen)
            RefreshView();
    }

    public void ShowPopup(GachaBoxView gachaView)
    {
        // Stored before the popup opens, so the Update-driven RefreshView already sees the new
        // box.
        _SelectedGacha = gachaView;
        _Popup.OpenPopup();
        _GachaName.text = Singleton<StringLocalization>.Instance.GetString(gachaView.GachaInfo.Name);
        // The icon is parented under _IconContainer so that DestroySpawned removes it on close. It
        // also becomes the container handed to the reveal popup.
        GameObject icon = Instantiate(gachaView.GachaInfo.IconPrefab, _IconContainer);
        icon.transform.localPosition = Vector3.zero;
        icon.transform.localScale = Vector3.one;
        // Called once here so the button is correct on the first frame, before Update takes over.
        RefreshView();
        for (int i = 0; i < gachaView.GachaInfo.Previews.Length; i++)
        {
            // Rows are only added here and never reused. Without DestroySpawned on close, a second
            // ShowPopup would stack new rows on top of the old ones.
            GameObject item = Instantiate(_ItemPrefab, _ItemContainer);
            item.transform.localPosition = Vector3.zero;
            item.transform.localScale = Vector3.one;
            GachaPreviewItem previewItem = item.GetComponent<GachaPreviewItem>();
            if (previewItem != null)
                previewItem.SetData(gachaView.GachaInfo.Previews [i]);
        }

    }

    public void HandleBuyPressed()
    {
        // Owned copies are stored under "Gacha" plus the box ID, so box ID 3 reads the "Gacha3"
        // entry.
        int amount = Singleton<PrideRixSave>.Instance.CurrentScenario.GetInventoryAmount("Gacha" + _SelectedGacha.BoxID);
        // True when at least one copy is owned or premium currency covers the price.
        bool hasResources = amount > 0 || Singleton<PrideRixSave>.Instance.CurrentScenario.PremiumCurrency >= _SelectedGacha.Price;

        // Stays 0 for boxes that cannot be free, because the timer is only read for free-able
        // boxes.
        double timeUntilFree = 0;

        if (_SelectedGacha.CanBeFree)
            timeUntilFree = Singleton<PrideRixSave>.Instance.CurrentScenario.GetBoxFreeTime(_SelectedGacha.BoxID);

        // A paid box proceeds when it has resources. A free-able box proceeds when its timer is
        // below zero or a copy is owned. For a free-able box, currency is never considered.
        if ((!_SelectedGacha.CanBeFree && hasResources) || (_SelectedGacha.CanBeFree && (timeUntilFree < 0 || amount > 0)))
        {
            bool bought = false;
            // Owned copies are spent before any currency.
            if (_SelectedGacha.Inventory > 0)
            {
                _SelectedGacha.ChangeInventory(-1);
                bought = true;
            }
            else if (_SelectedGacha.IsFree || (!_SelectedGacha.CanBeFree && Singleton<PrideRixSave>.Instance.CurrentScenario.PremiumCurrency >= _SelectedGacha.Price))
            {
                // Free-able boxes cost 0, so the currency change below leaves the balance alone. A
                // paid box with price 50 deducts 50.
                int cost = !_SelectedGacha.CanBeFree ? _SelectedGacha.Price : 0;
                Singleton<PrideRixSave>.Instance.CurrentScenario.ChangePremiumCurrency(-cost);
                bought = true;
            }
            // The reward is granted only when a copy or currency was actually spent.
            if (bought == true)
            {
                BoughtBox();
            }

        }
        else if ((!_SelectedGacha.CanBeFree && !hasResources) || (_SelectedGacha.CanBeFree && timeUntilFree > 0 && amount <= 0))
        {
            // A free box that is still waiting shows its remaining time. Otherwise the popup shows
            // the shortfall, price minus currency, so a price of 50 with 20 held shows 30.
            Singleton<BasicAnswerPopup>.Instance.OpenPopup(
                _SelectedGacha.CanBeFree ? Singleton<StringLocalization>.Instance.GetString("string_Store_FreeTitle") : Singleton<StringLocalization>.Instance.GetString("string_Gacha_NotEnoughResources_Title"),
                _SelectedGacha.CanBeFree ? Singleton<StringLocalization>.Instance.GetStringWithStringReplacement("string_Store_FreeText", "{time}", FormattingHelpers.TimeToString(timeUntilFree)) : Singleton<StringLocalization>.Instance.GetStringWithIntReplacement("string_Gacha_NotEnoughResources_Body", "{amount}", (int)(_SelectedGacha.Price - Singleton<PrideRixSave>.Instance.CurrentScenario.PremiumCurrency)),
                Singleton<StringLocalization>.Instance.GetString("string_Generic_OkButton"));
        }
    }

    public void HandleClosePressed()
    {
        // Spawned rows and the icon are cleared before closing, so the next ShowPopup starts from
        // empty containers.
        DestroySpawned();
        _Popup.ClosePopup();
    }

    public void RefreshView()
    {
        // Picks one of three button states: a free box's countdown or "free" text, a paid box's
        // owned count, or its price.
        if (_SelectedGacha.CanBeFree)
        {
            if (Singleton<PrideRixSave>.Instance.CurrentScenario.GetBoxFreeTime(_SelectedGacha.BoxID) > 0)
            {
                // The sprite and colour are assigned only when the sprite differs, so per-frame
                // refreshes do not reassign them.
                if (_ButtonBG.sprite != _OpenBG)
                {
                    _ButtonBG.sprite = _OpenBG;
                    _PriceText.color = new Color(0.55f, 0.4f, 0.0f);
                }
                _PriceText.text = Singleton<StringLocalization>.Instance.GetStringWithStringReplacement("string_GachaUse_FreeIn", "{value}", FormattingHelpers.TimeToString(Singleton<PrideRixSave>.Instance.CurrentScenario.GetBoxFreeTime(_SelectedGacha.GachaInfo.ID)));
            }
            else
            {
                if (_ButtonBG.sprite != _OpenBG)
                {
                    _ButtonBG.sprite = _OpenBG;
                    _PriceText.color = new Color(0.55f, 0.4f, 0.0f);
                }
                _PriceText.text = Singleton<StringLocalization>.Instance.GetString("string_GachaUse_Free");
            }
        }
        else
        {
            int amount = Singleton<PrideRixSave>.Instance.CurrentScenario.GetInventoryAmount("Gacha" + _SelectedGacha.BoxID);
            if (amount > 0)
            {
                if (_ButtonBG.sprite != _OpenBG)
                {
                    _ButtonBG.sprite = _OpenBG;
                    _PriceText.color = new Color(0.55f, 0.4f, 0.0f);
                }
                _PriceText.text = Singleton<StringLocalization>.Instance.GetStringWithIntReplacement("string_GachaUse_Own", "{value}", amount);
            }
            else
            {
                // Only the price state uses the normal sprite and white text. Every other state
                // uses the open sprite and a gold colour.
                if (_ButtonBG.sprite != _NormalBG)
                {
                    _ButtonBG.sprite = _NormalBG;
                    _PriceText.color = Color.white;
                }
                // The price is prefixed with an inline Ducks sprite tag for TextMeshPro.
                _PriceText.text = "<sprite name=\"Ducks\">" + _SelectedGacha.Price;
            }
        }
    }

    void DestroySpawned()
    {
        // Every child of both containers is destroyed, counting down from the last index.
        for (int i = _ItemContainer.childCount - 1; i >= 0; i--)
        {
            Transform child = _ItemContainer.GetChild(i);
            Destroy(child.gameObject);
        }
        for (int i = _IconContainer.childCount - 1; i >= 0; i--)
        {
            Transform child = _IconContainer.GetChild(i);
            Destroy(child.gameObject);
        }
    }

    void BoughtBox()
    {
        // The reward is granted before the reveal popup is shown for the same box and icon
        // container.
        _YouGachaPopup.RewardPlayer(_SelectedGacha.GachaInfo);
        _YouGachaPopup.RevealPopup(_SelectedGacha, _IconContainer);
        if (_SelectedGacha.IsFree)
        {
            // The next free time is CurrentTime plus FreeTimeInHours × Constants.HourLength, so 4
            // hours gives CurrentTime + 4 × HourLength. It is saved straight away so the timer
            // persists.
            Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeBoxFreeTime(Singleton<PrideRixSave>.Instance.CurrentTime + (_SelectedGacha.GachaInfo.FreeTimeInHours * Constants.HourLength), _SelectedGacha.GachaInfo.ID);

            Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
        }
    }

    IEnumerator PromptForNotifications()
    {
        if (Singleton<NotificationsController>.Instance.TryToShowPopup(Singleton<StringLocalization>.Instance.GetString("string_Notification_AdTest")))
        {
            while (Singleton<NotificationsController>.Instance.IsPopupOpen())
            {
                yield return null;
            }

            Singleton<PrideRixSave>.Instance.CheckedNotificationsForFreeBox = true;
            Singleton<PrideRixSave>.Instance.SaveData();

            Singleton<PrideRixSave>.Instance.SetNotificationForFreeJuiceBox();
        }
    }
}
