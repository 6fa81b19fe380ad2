/*
 * Runs the in-game store popup. Start builds a name lookup for the inspector tabs, hides the
 * products and areas that depend on store data, and subscribes to the purchasing manager's success
 * and failure events. Each opening starts UpdateProducts, which either activates every product
 * item with market data or, on error, keeps only the virtual ones and shows an error popup; in
 * both cases each remaining item's click is routed to InitiatePurchase. A purchase stores the item
 * and its data in two fields shared across calls: virtual items are paid from premium currency at
 * once, while real items go to the purchasing manager and finish in one of four event handlers,
 * which either clear those fields or hand out rewards through OnPurchase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalraTra.Core.Common;
using JalraTra.Core.Purchasing;
using System;
using TMPro;
using DG.Tweening;

public class StoreScreenPopup : MonoBehaviour
{
	#region Inspector

	/// <summary>
	/// Inspector pair of a tab name and a prefab; only the name is exposed for reading.
	/// </summary>
	[Serializable]
	public class StoreContent
	{
		[SerializeField] private string _TabName;
		[SerializeField] private GameObject _Prefab;

		public string TabName { get { return _TabName; } }
	}

	[Header("Tabs")]
	[SerializeField] private StoreTabView[] _Tabs;
	/// <summary>
	/// Start selects the tab whose TabName equals this value, and RefreshView refreshes the gacha
	/// view only while the selected tab has this name.
	/// </summary>
	[SerializeField] private string _DefaultTabName = "duck";
	/// <summary>
	/// Shown or hidden together every frame from ShouldShowNotification, including while the store
	/// is closed.
	/// </summary>
	[SerializeField] private GameObject[] _Notifications;

	[SerializeField] private Popup _PopupView;
	[SerializeField] private GameObject _StoreOpenButton;
	[SerializeField] private GameObject _StoreCloseButton;

	[SerializeField] private GachaStoreView _GachaStoreView;
	[SerializeField] private CosmicStoreTabView _CosmicStoreView;
	[SerializeField] private CostumeTabView _CostumeTabView;

	[SerializeField] private RectTransform _Content;
	[SerializeField] private RectTransform _GachaArea;
    [SerializeField] private RectTransform _DucksArea;
	[SerializeField] private RectTransform _SpecialsHeader;
	[SerializeField] private RectTransform _SpecialsArea;

	[SerializeField] private PurchasablesDataObject _PurchaseData;
	/// <summary>
	/// Data and object of the purchase in progress. Set in PromptUserForPurchase, cleared on a
	/// currency shortage or any failure event, and read by OnPurchaseSuccessful when verification
	/// succeeds.
	/// </summary>
	private PurchasablesDataObject.PurchasableData _PurchasingItem;
	private ProductItem _PurchasingItemObject;
	private bool _ProductsFailed;

    [Header("Purchasables")]
    public ProductItem[] Products;

	//new special bundle stuff 
	[SerializeField] private TextMeshProUGUI _DuckyBankLabel;

	#endregion

	#region Events

	public delegate void OnStoreBasicDelegate();
	public event OnStoreBasicDelegate OnStoreOpen;
	public event OnStoreBasicDelegate OnStoreClose;

	#endregion
	#region Properties

	/// <summary>
	/// True only while this popup is the PopupManager's active popup; PopupOpen reports the view's
	/// own open state instead.
	/// </summary>
	public bool PopupActive { get { return PopupManager.Instance.ActivePopup == _PopupView; } }

	public bool PopupOpen { get { return _PopupView.IsOpen; } }

	#endregion
	#region Init

	private StoreTabView _SelectedTab;
	/// <summary>
	/// Filled once in SetupTabs. Dictionary.Add throws on a repeated key, so each tab needs a
	/// distinct TabName.
	/// </summary>
	private Dictionary<string, StoreTabView> _TabLookup = new Dictionary<string, StoreTabView>();

	/// <summary>
	/// SetupTabs has to run before the selection loop so the lookup exists. Select returns the tab
	/// itself, which lets the loop test IsSelected inline; _SelectedTab ends up as the last tab
	/// that reports itself selected.
	/// </summary>
	private void Start()
	{
		//product items that aren't virtual can't be purchased with premium currency,
		//they need to be purchased with a regular later on.
		_SpecialsArea.gameObject.SetActive(false);
		_SpecialsHeader.gameObject.SetActive(false);
		_DucksArea.gameObject.SetActive(false);
		foreach (ProductItem item in Products)
		{
			if(!item.VirtualProduct)
			{
				item.gameObject.SetActive(false);
			}
		}

		SetupTabs();
		SetupViews();

		foreach(StoreTabView tab in _Tabs)
		{
			if (tab.Select(tab.TabName == _DefaultTabName).IsSelected) _SelectedTab = tab;
		}

		// OnDestroy removes these same four handlers, skipping the removal when the manager
		// instance is null.
		PurchasingManager.Instance.OnVerificationSucceeded += OnPurchaseSuccessful;
		PurchasingManager.Instance.OnTransactionFailed += OnPurchaseFailed;
		PurchasingManager.Instance.OnVerificationError += OnVerficationError;
		PurchasingManager.Instance.OnVerificationFailed += OnVerificationFailed;
	}

	protected void OnDestroy()
	{
        if(PurchasingManager.Instance != null)
        {
            PurchasingManager.Instance.OnVerificationSucceeded -= OnPurchaseSuccessful;
            PurchasingManager.Instance.OnTransactionFailed -= OnPurchaseFailed;
            PurchasingManager.Instance.OnVerificationError -= OnVerficationError;
            PurchasingManager.Instance.OnVerificationFailed -= OnVerificationFailed;
        }
	}

	/// <summary>
	/// RefreshView runs every frame while open, so the specials section follows bundle activity
	/// without needing events. Notifications are compared with activeSelf first, so SetActive is
	/// only called when the state changes.
	/// </summary>
	private void Update()
	{
		if (this.PopupOpen)
		{
			RefreshView();
		}

		bool showNotification = ShouldShowNotification();
		for(int i = 0; i < _Notifications.Length; i++)
		{
			if(_Notifications[i].activeSelf != showNotification)
			{
				_Notifications[i].SetActive(showNotification);
			}
		}
	}

	/// <summary>
	/// SetData hands each tab a reference to this popup. Only the three known names get a localized
	/// label; tabs with any other name keep their existing text.
	/// </summary>
	private void SetupTabs()
	{
		//hook up the events for switching between tabs
		foreach (StoreTabView tab in _Tabs)
			{
				tab.SetData(this);
				_TabLookup.Add(tab.TabName, tab);

				switch (tab.TabName)
				{
					case "duck":
                tab.SetDisplayText(StringLocalization.Instance.GetString("string_Store_DuckStoreTab"));
                tab.OnRefreshView += () =>
                {

                };
						break;
					case "costume":
						tab.SetDisplayText(StringLocalization.Instance.GetString("string_Store_CostumesTab"));
						tab.OnRefreshView += () =>
						{

						};
						break;
					case "cosmic":
						tab.SetDisplayText(StringLocalization.Instance.GetString("string_Store_CosmicTab"));
						tab.OnRefreshView += () =>
						{

						};
						break;
				}
			}
	}

	/// <summary>
	/// Each view is optional. Removing HandleStoreClose before adding it keeps a single
	/// subscription even if this runs more than once.
	/// </summary>
	private void SetupViews()
	{
		//setup all the static datas for views
		if (_GachaStoreView != null)
		{
			_GachaStoreView.SetData();
		}

		if(_CostumeTabView != null)
		{
			_CostumeTabView.Init();
			OnStoreClose -= _CostumeTabView.HandleStoreClose;
			OnStoreClose += _CostumeTabView.HandleStoreClose;
		}
		if(_CosmicStoreView != null)
		{
			_CosmicStoreView.Init();
		}
	}

	#endregion

	/// <summary>
	/// The coroutine runs synchronously up to request.Send, so the product request starts before
	/// the popup view opens. The cosmic tab is shown only when the current scenario has prestige
	/// perks, and OnStoreOpen is raised last.
	/// </summary>
	public void OpenPopup()
	{
		StartCoroutine(UpdateProducts(false));

		_PopupView.OpenPopup();
		UpdateDuckyBankLabel();

		for(int i = 0; i < _Tabs.Length; i++)
		{
			if(_Tabs[i].TabName == "cosmic")
			{
				_Tabs[i].TabObject.SetActive(PrideRixSave.Instance.CurrentScenario.HasPrestigePerks);
			}
		}

		if (OnStoreOpen != null)
		{
			OnStoreOpen();
		}
	}

	/// <summary>
	/// After the clicks are unwired, products ignore taps until the next UpdateProducts rewires
	/// them. OnStoreClose also reaches the costume view's close handler subscribed in SetupViews.
	/// </summary>
	public void ClosePopup()
	{
		_PopupView.ClosePopup();

		for(int i = 0; i < Products.Length; i++)
		{
			Products[i].OnClick -= this.InitiatePurchase;
		}
		if (OnStoreClose != null)
		{
			OnStoreClose();
		}
	}

	#region Lifecycle

	/// <summary>
	/// Every tab refreshes first, and the gacha view refreshes only on the default tab.
	/// </summary>
	public void RefreshView()
	{
		foreach(StoreTabView tab in _Tabs)
		{
			tab.RefreshView();
		}

		if (_SelectedTab.TabName == _DefaultTabName)
		{
			_GachaStoreView.RefreshView();
		}

        {
            // The specials header and area are shown exactly when at least one active
            // BundleProductItem exists. For example, one active bundle among five products shows
            // both, and none hides both.
            bool activeBundles = false;
            for (int i = 0; i < Products.Length; i++)
            {
                if (Products[i] is BundleProductItem && Products[i].gameObject.activeSelf)
                {
                    activeBundles = true;
                }
            }
            if (_SpecialsHeader.gameObject.activeSelf != activeBundles)
            {
                _SpecialsHeader.gameObject.SetActive(activeBundles);
            }
            if (_SpecialsArea.gameObject.activeSelf != activeBundles)
            {
                _SpecialsArea.gameObject.SetActive(activeBundles);
            }
        }
	}
	#endregion

	/// <summary>
	/// An unknown name or the already selected tab changes nothing. Otherwise the old tab is
	/// deselected before the new one is selected, and Select's return value becomes _SelectedTab.
	/// </summary>
	public void HandleSelectTab(string name)
	{
		StoreTabView tab = this.GetTab(name);
		if (tab != null && tab != _SelectedTab)
		{
			if (_SelectedTab != null)
			{
				_SelectedTab.Select(false);
			}
			_SelectedTab = tab.Select(true);
		}
	}

	/// <summary>
	/// Returns null for a name that isn't registered. A null name throws ArgumentNullException from
	/// the dictionary.
	/// </summary>
	public StoreTabView GetTab(string name)
	{
		StoreTabView tab = null;
		bool success = _TabLookup.TryGetValue(name, out tab);
		return success ? tab : null;
	}

	public bool ShouldShowNotification()
	{
		// A badge is shown when a gacha is available and the player is not in a mini-game.
		return _GachaStoreView.GachaAvailable() && !PrideRixSave.Instance.CurrentScenario.InMiniGame;
	}

    /// <summary>
    /// Linear search that returns the first entry whose ID matches, or null when none does.
    /// </summary>
    public PurchasablesDataObject.PurchasableData GetPurchaseData(string id)
    {
        for(int i = 0; i < _PurchaseData.Items.Length; i++)
        {
            if(_PurchaseData.Items[i].ID == id)
            {
                return _PurchaseData.Items[i];
            }
        }
        return null;
    }

	#region Button Events

	/// <summary>
	/// Ignored during a mini-game. The store always switches to the duck tab with its content
	/// scrolled to the top; if it is already open, only the tab and scroll change.
	/// </summary>
	public void HandleOpenClick()
	{
		if (PrideRixSave.Instance.CurrentScenario.InMiniGame)
		{
			return;
		}

		this.HandleSelectTab("duck");
		_Content.anchoredPosition = Vector2.zero;

		if (!this.PopupOpen)
		{
			StartCoroutine(this.DelayOpenOrClose(true));
		}
	}

	public void OpenToBottom()
	{
		if (PrideRixSave.Instance.CurrentScenario.InMiniGame)
		{
			return;
		}

		this.HandleSelectTab("duck");
		RectTransform mask = _Content.parent as RectTransform;
		// Scrolls to the end: the y offset is the content height minus the viewport (parent)
		// height. For example, content 3000 and viewport 1200 give y 1800. _Content's parent must
		// be a RectTransform.
		_Content.anchoredPosition = new Vector2(0, _Content.rect.height - mask.rect.height);

		if(!this.PopupOpen)
		{
			StartCoroutine(this.DelayOpenOrClose(true));
		}
	}

    public void OpenToDucks()
    {
        if (PrideRixSave.Instance.CurrentScenario.InMiniGame)
        {
            return;
        }

        this.HandleSelectTab("duck");
        RectTransform mask = _Content.parent as RectTransform;
		// Negating the area's y brings that area to the top of the viewport; a ducks area at y
		// -900 gives a content offset of 900.
		_Content.anchoredPosition = new Vector2(0, -(_DucksArea.anchoredPosition.y));

		if (!this.PopupOpen)
		{
			StartCoroutine(this.DelayOpenOrClose(true));
		}
    }

    public void OpenToGachas()
    {
        if (PrideRixSave.Instance.CurrentScenario.InMiniGame)
        {
            return;
        }

        this.HandleSelectTab("duck");
        RectTransform mask = _Content.parent as RectTransform;
        // Same scroll rule as OpenToDucks, applied to the gacha area's y position.
        _Content.anchoredPosition = new Vector2(0, -(_GachaArea.anchoredPosition.y));

        if (!this.PopupOpen)
        {
            StartCoroutine(this.DelayOpenOrClose(true));
        }
    }

	/// <summary>
	/// An empty or null id resets the scroll to the top; any other id is handed to the costume view
	/// as the costume to focus, and the scroll is left as it was.
	/// </summary>
	public void OpenToCostumes(string id)
	{
		if(PrideRixSave.Instance.CurrentScenario.InMiniGame)
		{
			return;
		}

		if(string.IsNullOrEmpty(id))
		{
			_Content.anchoredPosition = Vector2.zero;
		}
		else
		{
			_CostumeTabView.FocusCostume = id;
		}
		this.HandleSelectTab("costume");

		if (!this.PopupOpen)
		{
			StartCoroutine(this.DelayOpenOrClose(true));
		}
	}

	public void HandleCloseClick()
	{
		if (this.PopupOpen)
		{
			StartCoroutine(this.DelayOpenOrClose(false));
		}
	}

	[SerializeField] private float _OpenCloseDelay = 0.125f;

	/// <summary>
	/// StartCoroutine runs a coroutine up to its first yield immediately, so the open or close
	/// happens inside the StartCoroutine call.
	/// </summary>
	private IEnumerator DelayOpenOrClose(bool isOpen)
	{
		if (isOpen)
		{
			OpenPopup();
		}
		else
		{
			ClosePopup();
		}

		yield break;
	}
	#endregion

	#region Purchasing

    /// <summary>
    /// A time warp already in inventory is used at once without payment. Any other item needs Data
    /// to be purchased; an item without it is only logged.
    /// </summary>
    public void InitiatePurchase(ProductItem item)
    {
        if(item is TimeWarpProductItem && (item as TimeWarpProductItem).HasInventory)
        {
            (item as TimeWarpProductItem).UseTimeWarp(TimeWarpAnimation);
        }
        else if(item.Data != null)
        {
            StartCoroutine(PromptUserForPurchase(item));
        }
        else
        {
            Debug.Log("Trying to purchase item with no data:" + item.ProductKey);
        }
    }

    public OneHitSpineAnimation TimeWarpAnimation;
	/// <summary>
	/// The in-progress fields are set before either path runs, so the event handlers can find the
	/// item later.
	/// </summary>
	private IEnumerator PromptUserForPurchase(ProductItem item)
	{
		_PurchasingItem = item.Data;
		_PurchasingItemObject = item;
		
		if(item.VirtualProduct)
		{
			//if virtual check if user has enough premium currency
			if(PrideRixSave.Instance.CurrentScenario.PremiumCurrency >= item.Data.DefaultPrice)
			{
				PrideRixSave.Instance.CurrentScenario.ChangePremiumCurrency(-item.Data.DefaultPrice);
				OnVirtualItemPurchase(item);
			}
			else
			{
                yield return BasicAnswerPopup.Instance.OpenLocalizedPopupAndWait("string_Gacha_NotEnoughResources_Title", StringLocalization.Instance.GetStringWithIntReplacement("string_Gacha_NotEnoughResources_Body", "{amount}", (int)(item.Data.DefaultPrice - PrideRixSave.Instance.CurrentScenario.PremiumCurrency)), "string_Generic_OkButton");
				_PurchasingItem = null;
				_PurchasingItemObject = null;
			}
			
		}
		else
		{
			//if real instant open purchase window
            if(item.Product != null)
            {
                // The result arrives later through the purchasing manager's events, and each of
                // those handlers hides the spinner again. If Product is null, nothing happens.
                PurchasingManager.Instance.PurchaseProduct(item.Product.ProductIdentifier);
                Spinner.Instance.SetActive(true);
            }
		}
	}

	/// <summary>
	/// Only time warps get a reward here: one is added to inventory and then used immediately.
	/// Other virtual items are only paid for.
	/// </summary>
	private void OnVirtualItemPurchase(ProductItem item)
	{
        if(item is TimeWarpProductItem)
        {
            PrideRixSave.Instance.CurrentScenario.ChangeInventory("TimeWarp", 1);
            (item as TimeWarpProductItem).UseTimeWarp(TimeWarpAnimation);
        }
	}

	/// <summary>
	/// Builds the analytics parameters and then applies every reward of the purchasable data. The
	/// item can be null when the data was looked up by product id; `is` is false for null, so the
	/// bundle branch is skipped.
	/// </summary>
	private void OnPurchase(ProductItem item, PurchasablesDataObject.PurchasableData pd)
	{
        Dictionary<string, object> eventParamList = new Dictionary<string, object>();

        // Tracking what was purchased
        Debug.Log("[StoreScreenPopup] OnPurchase : 577");
        eventParamList.Add("ID", pd.ID);
        Debug.Log("[StoreScreenPopup] OnPurchase : 579");
        if (pd.VirtualGood)
        {
            eventParamList.Add("VirtualGood", true);
            eventParamList.Add("PremiumCurrencySpent", pd.DefaultPrice);
        }
        else
        {
            eventParamList.Add("VirtualGood", false);
        }
        Debug.Log("[StoreScreenPopup] OnPurchase : 589");
        if (item is BundleProductItem)
        {
            (item as BundleProductItem).ConsumeBundle();

            eventParamList.Add("Bundle", true);
            eventParamList.Add("BundleOnSale", pd.OnSale);
            if (pd.OnSale)
            {
                eventParamList.Add("BundleTimeLeft", (item as BundleProductItem).TimeLeft);
            }
        }

        Debug.Log("[StoreScreenPopup] OnPurchase : 604");

        // Additional play state info as to how the purchase influenced progression/engagement
        string symbol = string.Empty, name = string.Empty;

        // Play time is divided by 60, and the sud rate is sent as a formatted string.
        eventParamList.Add("Playtime", PrideRixSave.Instance.TotalPlayTime / 60d);
        eventParamList.Add("SudsPerSeconds", FormattingHelpers.SudCountToString(PrideRixSave.Instance.CurrentScenario.GetGeneratorsPPS(true, false), out symbol, out name, true));

 		//hand out rewards
        foreach(PurchasablesDataObject.Reward reward in pd.Rewards)
        {
            switch(reward.Type)
            {
                case "duckybank":
                    {
                        // Reads the bank amount once, subtracts that same amount from the bank,
                        // and credits it as premium currency; the popup shows it truncated to an
                        // int.
                        double amount = PrideRixSave.Instance.CurrentScenario.DuckyBankReward;
                        BasicAnswerPopup.Instance.OpenPopup(StringLocalization.Instance.GetString("string_DuckyBank_Purchased_Title"), StringLocalization.Instance.GetStringWithIntReplacement("string_DuckyBank_Purchased_Body", "{amount}", (int)amount), StringLocalization.Instance.GetString("string_Generic_OkButton"));
                        PrideRixSave.Instance.CurrentScenario.AddToDuckyBank(-PrideRixSave.Instance.CurrentScenario.DuckyBankReward);
                        PrideRixSave.Instance.CurrentScenario.ChangePremiumCurrency(amount);
                        UpdateDuckyBankLabel();

                        // Tracking the reward
                        eventParamList.Add("Reward:DuckyBank", amount);
                    	TenjinManager.Instance.SendEvent("reward_ducky_bank", amount);
						}
                        break;
                case "ducks":
                        PrideRixSave.Instance.CurrentScenario.ChangePremiumCurrency(reward.Quantity);

                        // Tracking the reward
                        eventParamList.Add("Reward:Ducks", reward.Quantity);
                    	TenjinManager.Instance.SendEvent("reward_ducks", reward.Quantity);
                        break;
                case "SuperBox":
                        PrideRixSave.Instance.CurrentScenario.ChangeInventory("GachaSuperBox", reward.Quantity);

                        // Tracking the reward
                        eventParamList.Add("Reward:SuperBox", reward.Quantity);
                    	TenjinManager.Instance.SendEvent("reward_gacha_superbox", reward.Quantity);
                        break;
                case "TimeWarp":
                        PrideRixSave.Instance.CurrentScenario.ChangeInventory("TimeWarp", reward.Quantity);

                        // Tracking the reward
                        eventParamList.Add("Reward:TimeWarp", reward.Quantity);
                    	TenjinManager.Instance.SendEvent("reward_timewarp", reward.Quantity);
                        break;
                default:
					// Types starting with costume_ are marked owned and saved immediately; any
					// other unknown type is ignored.
					if(reward.Type.StartsWith("costume_"))
					{
						eventParamList.Add("Reward:" + reward.Type, 1);
						PrideRixSave.Instance.CurrentScenario.ChangeCostumeOwned(reward.Type, true);
						PrideRixSave.Instance.CurrentScenario.SaveData();
					}
					break;
            }
        }

        // This is where the event for the purchase being a success is tracked.
        AnalyticsManager.Instance.TrackEvent("Item.Purchase", eventParamList);
	}

	/// <summary>
	/// Shows the generic failure popup, drops the purchase in progress, and hides the spinner that
	/// PromptUserForPurchase showed.
	/// </summary>
	private void OnVerificationFailed(string productIdentifier, string transactionIdentifier, string firstData, string secondData, string jsonResponse)
	{
		ErrorAnswerPopup.Instance.OpenPopup(StringLocalization.Instance.GetString("string_PurchaseFailed_Title"), StringLocalization.Instance.GetString("string_PurchaseFailed_Body"), StringLocalization.Instance.GetString("string_Generic_OkButton"));
		_PurchasingItem = null;
		_PurchasingItemObject = null;
		Spinner.Instance.SetActive(false);
	}

	/// <summary>
	/// Same handling as OnVerificationFailed, for a verification error.
	/// </summary>
	private void OnVerficationError(string productIdentifier, string transactionIdentifier, string firstData, string secondData, string jsonResponse)
	{
		ErrorAnswerPopup.Instance.OpenPopup(StringLocalization.Instance.GetString("string_PurchaseFailed_Title"), StringLocalization.Instance.GetString("string_PurchaseFailed_Body"), StringLocalization.Instance.GetString("string_Generic_OkButton"));
		_PurchasingItem = null;
		_PurchasingItemObject = null;
		Spinner.Instance.SetActive(false);
	}

	/// <summary>
	/// Same handling as the verification handlers, for a failed transaction reported with an error
	/// code.
	/// </summary>
	private void OnPurchaseFailed(string productIdentifier, string transactionIdentifier, int errorCode)
	{
		ErrorAnswerPopup.Instance.OpenPopup(StringLocalization.Instance.GetString("string_PurchaseFailed_Title"), StringLocalization.Instance.GetString("string_PurchaseFailed_Body"), StringLocalization.Instance.GetString("string_Generic_OkButton"));
		_PurchasingItem = null;
		_PurchasingItemObject = null;
		
		Spinner.Instance.SetActive(false);
	}

	/// <summary>
	/// Marks that the player has made a purchase, and registers the transaction with its market
	/// price when the product is found.
	/// </summary>
	private void OnPurchaseSuccessful(string productIdentifier, string transactionIdentifier, string firstData, string secondData, string jsonResponse)
	{
		PrideRixSave.Instance.SetHasMadePurchase();
		Spinner.Instance.SetActive(false);
		Debug.Log(firstData);

        PurchasingManager.MarketProduct marketProduct = PurchasingManager.Instance.FindMarketProduct(productIdentifier);
        if (marketProduct != null)
        {
            TenjinManager.Instance.RegisterTransaction(productIdentifier, marketProduct.PriceLocale, 1, marketProduct.Price);
        }

		// When no purchase is remembered, the data is looked up by the store product id, and the
		// item object passed to OnPurchase stays null.
		if (_PurchasingItem == null)
		{
			_PurchasingItem = _PurchaseData.FindDataForProductID(productIdentifier);
		}

		if (_PurchaseData != null)
		{
			OnPurchase(_PurchasingItemObject, _PurchasingItem);
		}
	}

	/// <summary>
	/// Collects the regular, sale and app store sale product ids of every non-virtual entry into
	/// the consumable list, skipping empty ids; the non-consumable list stays empty.
	/// </summary>
	private IEnumerator UpdateProducts(bool fromStore)
	{
		List<string> consumables = new List<string>();
		List<string> nonConsumables = new List<string>();

		for(int i = 0; i < _PurchaseData.Items.Length; i++)
		{
			if(_PurchaseData.Items[i].VirtualGood)
			{
				continue;
			}

			if (!string.IsNullOrEmpty(_PurchaseData.Items[i].ProductID))
			{
				consumables.Add(_PurchaseData.Items[i].ProductID);
				Debug.Log("[StoreScreen] Requesting: "+_PurchaseData.Items[i].ProductID);
			}

			if(!string.IsNullOrEmpty(_PurchaseData.Items[i].SaleProductID))
			{
				consumables.Add(_PurchaseData.Items[i].SaleProductID);
				Debug.Log("[StoreScreen] Requesting: "+_PurchaseData.Items[i].SaleProductID);
			}

            if (!string.IsNullOrEmpty(_PurchaseData.Items[i].AppStoreSaleProductID))
            {
                consumables.Add(_PurchaseData.Items[i].AppStoreSaleProductID);
                Debug.Log("[StoreScreen] Requesting: " + _PurchaseData.Items[i].AppStoreSaleProductID);
            }
		}

		RequestProductsRequest request = new RequestProductsRequest(consumables.ToArray(), nonConsumables.ToArray());
		yield return request.Send();
        // On error the ducks and specials areas are hidden, the virtual products get their data
        // with no market products, and the non-virtual ones are hidden. The coroutine then waits
        // until the error popup is confirmed.
        if(request.IsError)
        {
            _ProductsFailed = true;
            Debug.Log("[StoreScreen] Failed to get Products: " + request.ErrorMessage);
            //for each virtual product, assign pricing data from it's items in the save.

            _DucksArea.gameObject.SetActive(false);
            _SpecialsHeader.gameObject.SetActive(false);
            _SpecialsArea.gameObject.SetActive(false);

            for (int i = 0; i < Products.Length; i++)
            {
                if (Products[i].VirtualProduct)
                {
                    //tiems the store opens we dont want soemthign to be locked out of the store a half finished state
                    //make sure it is clean and erased of prior state
                    Products[i].OnClick -= InitiatePurchase;
                    Products[i].OnClick += InitiatePurchase;


                    PurchasablesDataObject.PurchasableData data = _PurchaseData.FindPurchasableData(Products[i].ProductKey);
                    if (data != null)
                    {
                        Products[i].TryAssignMarketProduct(data, null);
                    }
                }
                else
                {
                    Products[i].gameObject.SetActive(false);
                }
            }

            //Popup, no products, try again
            yield return ErrorAnswerPopup.Instance.OpenLocalizedPopupAndWait("string_titleErrorRetrievingProducts", "string_bodyErrorRetrievingProducts", "string_Generic_OkButton");
        }
        else
        {
            // On success every product is activated, rewired and matched against the returned
            // market products by its ProductKey data.
            _ProductsFailed = false;
            _DucksArea.gameObject.SetActive(true);
            for (int i = 0; i < Products.Length; i++)
            {
                Products[i].gameObject.SetActive(true);
                //tiems the store opens we dont want soemthign to be locked out of the store a half finished state
                //make sure it is clean and erased of prior state
                Products[i].OnClick -= InitiatePurchase;
                Products[i].OnClick += InitiatePurchase;


                PurchasablesDataObject.PurchasableData data = _PurchaseData.FindPurchasableData(Products[i].ProductKey);
                if (data != null)
                {
                    Products[i].TryAssignMarketProduct(data, request.Products);
                }
            }
        }
	}


	#endregion

    #region Bundles

    /// <summary>
    /// Prefixes the bank amount with a TextMeshPro sprite tag named Ducks, which is drawn inline
    /// before the number.
    /// </summary>
    private void UpdateDuckyBankLabel()
    {
        _DuckyBankLabel.text = "<sprite name=\"Ducks\">" + PrideRixSave.Instance.CurrentScenario.DuckyBankReward.ToString();
    }
    #endregion
}
