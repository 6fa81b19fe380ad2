using UnityEngine;
using System;
using System.Collections.Generic;
using JalraTra.Core.Common;
using JalraTra.Core.Purchasing;

/// <summary>
/// Singleton bridge between the game and FuseSDK for ads, remote configuration and product
/// registration. Ad calls go to FuseSDK only while SessionStarted is true, and to AdBackupManager
/// otherwise.
/// </summary>
public class FuseManager : Singleton<FuseManager> {

	#region inspector

	public bool UseFallbackOption = false;

	#endregion inspector

	#region Delegates

	public delegate void FuseManagerDelegate ();
	public delegate void FuseManagerAdAvailabilityDelegate (bool available);
	public delegate void FuseManagerRewardedAdCompletedWithObjectDelegate (FuseMisc.RewardedInfo rewardedInfo);

	#endregion Delegates

	#region Events

	/// <summary>
	/// Each event starts with an empty delegate, so the handlers can raise it with no subscribers
	/// without a null check.
	/// </summary>
	public event FuseManagerDelegate OnAdWillClose = delegate {};
	public event FuseManagerDelegate OnAdFailedToDisplay = delegate {};
	public event FuseManagerAdAvailabilityDelegate OnAdAvailablityResponse = delegate {};
	public event FuseManagerRewardedAdCompletedWithObjectDelegate OnRewardedAdCompletedWithObject = delegate {};

	#endregion Events

	#region Data

	[System.Serializable]
	public class ZoneReward {

		public string[] Items;

		public int[] Quantity;

	}
		
	[System.Serializable]
	public class Zone
	{
		public string Name;

		public string iOSIdentifier;

		public string AndroidIdentifier;

		public ZoneReward Rewards = new ZoneReward();

		[Header ("For Backup Ad Manager Only")]

		public bool IsRewarded;
	}

	/// <summary>
	/// Zones are matched by Name in FindZoneID, and the first match wins.
	/// </summary>
	public List<Zone> Zones = new List<Zone> ();

	#endregion Data

	#region Globals

	/// <summary>
	/// Certain game can want to upload back the products they have after we receive them 
	/// (Fuse Purchasing is backed by Fuse and their backend handles validation, the initial receipt string comes from the game
	/// but Fuse knows the validated price, we can then send a list of all these items for apps that want it)...
	/// </summary>
	private List<FuseMisc.Product> _ReceivedProducts = new List<FuseMisc.Product>();

	private Dictionary<string, string> _GameConfiguration = new Dictionary<string, string>();

	/// <summary>
	/// Returns the live dictionary. HandleGameConfigurationReceived replaces it, so a reference
	/// kept by a caller stops seeing later configurations.
	/// </summary>
	public Dictionary<string, string> GlobalProperties
	{
		get{ return _GameConfiguration; }
	}

	public bool SessionStarted{ get; private set; }


	#endregion Globals

	#region Interface

	/// <summary>
	/// Subscribes to FuseSDK and PurchasingManager. PurchasingManager.Instance must already be set
	/// up here, or product and verification events raised before this point are lost.
	/// </summary>
	protected override void Init ()
	{
		base.Init ();

		FuseSDK.SessionStartReceived += HandleSessionStartReceived;
		FuseSDK.SessionLoginError += HandleSessionLoginError;

		FuseSDK.AdAvailabilityResponse += HandleAdAvailabilityResponse;
		FuseSDK.AdWillClose += HandleAdWillClose;
		FuseSDK.AdFailedToDisplay += HandleAdFailedToDisplay;
		FuseSDK.RewardedAdCompletedWithObject += HandleRewardedAdCompletedWithObject;
		FuseSDK.GameConfigurationReceived += HandleGameConfigurationReceived;

		// Purchasing singleton is expected to be already initialized (in order) in order to not miss the events
		PurchasingManager.Instance.OnProductsReceived += HandleProductsReceived;
		PurchasingManager.Instance.OnTransactionFailed += HandleTransactionFailed;
		PurchasingManager.Instance.OnVerificationSucceeded += HandleVerificationSucceeded;
		PurchasingManager.Instance.OnVerificationFailed += HandleVerificationFailed;
		PurchasingManager.Instance.OnVerificationError += HandleVerificationError;

	}

	protected override void OnDestroy ()
	{
		base.OnDestroy();

		FuseSDK.SessionStartReceived -= HandleSessionStartReceived;
		FuseSDK.SessionLoginError -= HandleSessionLoginError;

		FuseSDK.AdAvailabilityResponse -= HandleAdAvailabilityResponse;
		FuseSDK.AdWillClose -= HandleAdWillClose;
		FuseSDK.AdFailedToDisplay -= HandleAdFailedToDisplay;
		FuseSDK.RewardedAdCompletedWithObject -= HandleRewardedAdCompletedWithObject;
		FuseSDK.GameConfigurationReceived -= HandleGameConfigurationReceived;

		// Each purchasing unsubscribe is guarded, so teardown never reaches
		// PurchasingManager.Instance while Initialized is false.
		if (PurchasingManager.Initialized)
		{
			PurchasingManager.Instance.OnProductsReceived -= HandleProductsReceived;
		}

		if (PurchasingManager.Initialized)
		{
			PurchasingManager.Instance.OnTransactionFailed -= HandleTransactionFailed;
		}

		if (PurchasingManager.Initialized)
		{
			PurchasingManager.Instance.OnVerificationSucceeded -= HandleVerificationSucceeded;
		}

		if (PurchasingManager.Initialized)
		{
			PurchasingManager.Instance.OnVerificationFailed -= HandleVerificationFailed;
		}

		if (PurchasingManager.Initialized)
		{
			PurchasingManager.Instance.OnVerificationError -= HandleVerificationError;
		}

	}

	public void StartSession ()
	{
        // In fallback mode no Fuse session is started and SessionStarted stays false, which routes
        // ShowAdForZoneName and IsAdAvailableForZoneID to AdBackupManager.
        if (UseFallbackOption)
        {
            AdBackupManager.Instance.Initialize();
            SessionStarted = false;
            return;
        }

		// A second call is ignored only once HandleSessionStartReceived has fired. Until then,
		// calling again starts another session request.
		if (SessionStarted == false)
		{
			FuseSDK.StartSession ();
		}
	}

	public void PreloadAdForZoneName (string zoneName)
	{
		// Without a session, preloading does nothing. The backup manager is not asked to preload.
		if (SessionStarted)
		{
			FuseSDK.PreloadAdForZoneID (FindZoneID (zoneName));
		}
	}

	public void ShowAdForZoneName (string zoneName)
	{
		if (SessionStarted)
		{
			FuseSDK.ShowAdForZoneID (FindZoneID (zoneName), null);
		}
        else
        {
            AdBackupManager.Instance.ShowAdForPlacement(zoneName);
        }
	}

	/// <summary>
	/// Returns a struct containing the reward info for the rewarded ad provider on the server
	/// </summary>
	/// <returns>The rewarded info.</returns>
	/// <param name="zoneName">Zone name.</param>
	public FuseMisc.RewardedInfo GetRewardedInfoForZone (string zoneName)
	{
		if (SessionStarted)
		{
			return FuseSDK.GetRewardedInfoForZone (FindZoneID (zoneName));
		}

		// Without a session, callers get a default RewardedInfo instead of a server value.
		return new FuseMisc.RewardedInfo();
	}

	public void ManualRegisterForPushNotifications (string gcmSenderID)
	{
		if (SessionStarted)
		{
			FuseSDK.ManualRegisterForPushNotifications (gcmSenderID);
		}
	}

	public void TogglePushNotificationPermissions (bool allowPermissions)
	{
		if (allowPermissions)
		{
			FuseSDK.RegisterCustomEvent(2, 0);
		}
		else
		{
			FuseSDK.RegisterCustomEvent(2, 1);
		}
	}

	/// <summary>
	/// Returns string value of a config value set on the Fuse dashboard
	/// </summary>
	/// <returns>The game configuration value.</returns>
	/// <param name="key">Key.</param>
	public string GetGameConfigurationValue (string key)
	{
		// A missing key gives null.
		if (_GameConfiguration.ContainsKey (key))
		{
			return _GameConfiguration [key];
		}

		return null;
	}

	/// <summary>
	/// Returns int value of a config value set on the Fuse dashboard
	/// </summary>
	/// <returns>The game configuration value.</returns>
	/// <param name="key">Key.</param>
	/// <param name="defaultValue">Default value in case we could not find the value specified by the key</param>
	public int GetGameConfigurationValue (string key, int defaultValue)
	{
		// A missing key returns defaultValue silently. A present but non-integer value also
		// returns defaultValue, and logs a warning.
		if (_GameConfiguration.ContainsKey (key))
		{
			int value;
			bool success = int.TryParse (_GameConfiguration [key], out value);

			if (success)
			{
				return value;
			}
			else
			{
				Logging.LogWarning ("FuseManager.GetGameConfigurationValue(string): Could not parse paramter with key [" + key + "] value [" + _GameConfiguration [key] + "].");
				return defaultValue;
			}
		}

		return defaultValue;
	}

	/// <summary>
	/// The argument is looked up as a zone Name for Fuse. It is passed unchanged to the backup
	/// manager.
	/// </summary>
	public bool IsAdAvailableForZoneID(string zoneID) {

		if (SessionStarted) {
            return FuseSDK.IsAdAvailableForZoneID(FindZoneID(zoneID));
        }
        else {
            return AdBackupManager.Instance.IsAdAvailableForZoneID(zoneID);
        }
	}

	/// <summary>
	/// Should only be called when initiating a season, when the user has completed a level (so the next time is called, we know is a new level that has been completed),
	/// or upon continuing from the end of session screen. Never from the game screen, while the user has completed another level. If we are doing item based monetization and not a level 
	/// or percentage based one, it is recommended to send 0
	/// </summary>
	public void SetLevel(int level) {
		FuseSDK.RegisterLevel (level);
	}
	#endregion Interface

	#region Private


	void HandleSessionStartReceived ()
	{
		SessionStarted = true;
	}

	/// <summary>
	/// A failed login drops SessionStarted, so later ad calls fall through to the backup manager.
	/// </summary>
	void HandleSessionLoginError (FuseMisc.FuseError fuseError)
	{
		Logging.Log(fuseError.ToString());

		SessionStarted = false;
	}

	public void HandleAdAvailabilityResponse (bool adAvailable, FuseMisc.FuseError fuseError)
	{
		OnAdAvailablityResponse (adAvailable);
	}

	public void HandleAdWillClose ()
	{
		OnAdWillClose ();
	}

	public void HandleAdFailedToDisplay ()
	{
		OnAdFailedToDisplay ();
	}
	public void HandleRewardedAdCompletedWithObject (FuseMisc.RewardedInfo rewardedInfo)
	{
		OnRewardedAdCompletedWithObject (rewardedInfo);
	}

	/// <summary>
	/// Rebuilds the product list from scratch on every catalogue, then registers the whole list
	/// with Fuse.
	/// </summary>
	void HandleProductsReceived (List<PurchasingManager.MarketProduct> marketProducts)
	{
		// Clearing first means that only repeated identifiers within this one catalogue can match
		// an existing entry.
		_ReceivedProducts.Clear ();

		for (int i = 0; i < marketProducts.Count; i++)
		{
			PurchasingManager.MarketProduct marketProduct = marketProducts [i];

			// Products with a null or empty identifier are left out. A Find miss shows up as a
			// product whose ProductId is empty.
			if (string.IsNullOrEmpty (marketProduct.ProductIdentifier) == false)
			{
				// check if we have the product in our local productId list
				FuseMisc.Product inProduct = _ReceivedProducts.Find (
					delegate(FuseMisc.Product x)
					{
						return x.ProductId.Equals (marketProduct.ProductIdentifier);
					}
				);

				// if we don't have the product, add it, else update the info that we already have
				if (string.IsNullOrEmpty (inProduct.ProductId))
				{
					inProduct = new FuseMisc.Product ();

					inProduct.ProductId = marketProduct.ProductIdentifier;
					inProduct.Price = marketProduct.Price;
                    // An empty locale is reported as "USD".
                    inProduct.PriceLocale = string.IsNullOrEmpty(marketProduct.PriceLocale) ? "USD" : marketProduct.PriceLocale;

					_ReceivedProducts.Add (inProduct);
				}
				else
				{
					inProduct.Price = marketProduct.Price;
                    inProduct.PriceLocale = string.IsNullOrEmpty(marketProduct.PriceLocale) ? "USD" : marketProduct.PriceLocale;
				}
			}
		}

		// sent back the list of products
		FuseSDK.RegisterIOSInAppPurchaseList(_ReceivedProducts.ToArray ());
	}

	void HandleTransactionFailed (string productIdentifier, string transactionIdentifier, int errorCode)
	{
	}

	void HandleVerificationSucceeded (string productIdentifier, string transactionIdentifier, string firstData, string secondData, string jsonResponse)
	{
	}

	void HandleVerificationFailed (string productIdentifier, string transactionIdentifier, string firstData, string secondData, string jsonResponse)
	{
	}

	void HandleVerificationError (string productIdentifier, string transactionIdentifier, string firstData, string secondData, string jsonResponse)
	{
	}

	/// <summary>
	/// Returns null when no Zone has this Name. Otherwise it returns the zone's AndroidIdentifier.
	/// </summary>
	string FindZoneID (string zoneName)
	{
		Zone zone = Zones.Find
		(
			delegate (Zone x)
			{
				return x.Name.Equals (zoneName);
			}
		);

		if (zone == null)
		{
			return null;
		}

		return zone.AndroidIdentifier;
	}

	private static byte[] ConvertReceiptToBytes(string receiptString)
	{
		if (receiptString == null) {
			return new byte[1];
		}

		byte[] bytes = new byte[receiptString.Length*2];
		Buffer.BlockCopy(receiptString.ToCharArray(), 0, bytes, 0, bytes.Length);
		return bytes;
	}

	void HandleGameConfigurationReceived ()
	{
		// Swaps in a new dictionary instead of merging, so keys dropped on the server disappear
		// here too.
		_GameConfiguration = FuseSDK.GetGameConfiguration ();
	}
	#endregion Private
}
