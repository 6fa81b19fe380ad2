/*
 * Shows and uses one gacha box in the store. SetData supplies the box's data and store, and the
 * properties read free time, inventory and price from the current scenario save. RefreshView
 * switches between the free, stocked and paid panels. A click opens the store's preview popup.
 * PurchaseBox either hands the box to the store's UseBox or opens a popup explaining why it can't
 * be used, and restarts the free cooldown when the box reads as free.
 */
using UnityEngine;
using JalraTra.Core.Common;
using JalraTra.Core;
using TMPro;

public class GachaBoxView : MonoBehaviour {

    /// <summary>
    /// Inventory is stored under "Gacha" plus this ID, which is separate from the data object's ID
    /// used for free times.
    /// </summary>
    public string BoxID;

    public Transform JuiceboxIcon;

    private GachaDataObject _GachaInfo;

    [SerializeField] private GameObject _FreePanel;
    [SerializeField] private GameObject _FreeText;
    [SerializeField] private TextMeshProUGUI _FreeTimer;
    [SerializeField] private GameObject _CostPanel;
    [SerializeField] private TextMeshProUGUI _CostText;
    [SerializeField] private GameObject _UsePanel;
    [SerializeField] private GameObject _InventoryPanel;
    [SerializeField] private TextMeshProUGUI _InventoryText;
    [SerializeField] private GachaStoreView _StoreView;

    public GachaDataObject GachaInfo { get { return _GachaInfo; } }

    /// <summary>
    /// A free time below zero means the cooldown is over; TimeUntilFree reads the same value for
    /// the countdown text.
    /// </summary>
    public bool IsFree { get { return CanBeFree && Singleton<PrideRixSave>.Instance.CurrentScenario.GetBoxFreeTime(_GachaInfo.ID) < 0; } }
	public bool CanBeFree { get { return _GachaInfo.CanBeFree; } }
    public double TimeUntilFree { get { return Singleton<PrideRixSave>.Instance.CurrentScenario.GetBoxFreeTime(_GachaInfo.ID); } }
    public int Inventory { get { return Singleton<PrideRixSave>.Instance.CurrentScenario.GetInventoryAmount("Gacha" + BoxID); } }
	public int Price { get { return _GachaInfo.Price; } }

	public void HandleOnClick()
    {
        if(!_StoreView.StoreActive)
        {
            return;
        }
        _StoreView.GachaPreviewPopup.ShowPopup(this);
    }

    private void UpdateFreeTimer()
    {
        if (CanBeFree)
        {
            // The next free time is the current time plus FreeTimeInHours in Constants.HourLength
            // units, so a four-hour box stores CurrentTime + 4 * HourLength, and the save is
            // written at once.
            Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeBoxFreeTime(Singleton<PrideRixSave>.Instance.CurrentTime + (_GachaInfo.FreeTimeInHours * Constants.HourLength), _GachaInfo.ID);
            Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
        }
    }

    public void PurchaseBox()
    {
        // A paid-only box is usable with inventory or enough premium currency; a box that can be
        // free is usable when free or with inventory. The else branch covers exactly the opposite
        // cases.
        if ((!CanBeFree && (Inventory > 0 || Singleton<PrideRixSave>.Instance.CurrentScenario.PremiumCurrency >= _GachaInfo.Price)) 
            || (CanBeFree && (IsFree || Inventory > 0)))
        {
            _StoreView.UseBox(this);
        }
        else if((!CanBeFree && (Inventory <= 0 && Singleton<PrideRixSave>.Instance.CurrentScenario.PremiumCurrency < _GachaInfo.Price))
            || (CanBeFree && !IsFree && Inventory <= 0))
        {
            // For a box that can be free, the popup shows the remaining wait; otherwise it shows
            // the shortfall, so a price of 50 with 30 premium currency reports 20.
            Singleton<BasicAnswerPopup>.Instance.OpenPopup(CanBeFree ? Singleton<StringLocalization>.Instance.GetString("string_Store_FreeTitle") : Singleton<StringLocalization>.Instance.GetString("string_Gacha_NotEnoughResources_Title"),
                                                CanBeFree ? Singleton<StringLocalization>.Instance.GetStringWithStringReplacement("string_Store_FreeText", "{time}", FormattingHelpers.TimeToString(TimeUntilFree, false)) : Singleton<StringLocalization>.Instance.GetStringWithIntReplacement("string_Gacha_NotEnoughResources_Body", "{amount}", (int)(Price - Singleton<PrideRixSave>.Instance.CurrentScenario.PremiumCurrency)),
                                                 Singleton<StringLocalization>.Instance.GetString("string_Generic_OkButton"), null);
        }

		// This check runs after UseBox, so the cooldown restarts whenever the box still reads as
		// free, even if inventory was also available.
		if(IsFree)
		{
			UpdateFreeTimer();
		}
    }

    public void SetData(GachaDataObject gachaInfo, GachaStoreView store)
    {
        _GachaInfo = gachaInfo;
        _StoreView = store;
    }

    public void ChangeInventory(int amount)
    {
        Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeInventory("Gacha" + BoxID, amount);
    }

    public void RefreshView()
	{

		// Inventory takes priority: a free-capable box with stock shows the use panel, and the
		// price panel appears only for a box with no stock that can't be free.
		if (CanBeFree && Inventory <= 0)
		{
			_FreePanel.SetActive(true);
			_CostPanel.SetActive(false);
			_UsePanel.SetActive(false);
			_InventoryPanel.SetActive(false);

            _FreeText.SetActive(IsFree);
			_FreeTimer.gameObject.SetActive(!IsFree);
			_FreeTimer.SetText(FormattingHelpers.TimeToString(TimeUntilFree, false));
		}
		else if(Inventory > 0)
        {
			_FreePanel.SetActive(false);
			_CostPanel.SetActive(false);
			_UsePanel.SetActive(true);
			_InventoryPanel.SetActive(true);
			_InventoryText.SetText(Inventory.ToString());
		}
        else
        {
            _CostText.SetText("<sprite name=\"Ducks\"> " + _GachaInfo.Price.ToString());
            _FreePanel.SetActive(false);
            _CostPanel.SetActive(true);
            _UsePanel.SetActive(false);
            _InventoryPanel.SetActive(false);
        }
	}
}
