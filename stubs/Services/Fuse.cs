// Stand-in for the Fuse SDK (FuseSDK, FuseMisc): ad and session service in test mode; sessions start, every zone has an ad that rewards and closes; nothing leaves the machine.
using System;
using System.Collections.Generic;
using FuseMisc;
using StandIns;
using UnityEngine;

namespace FuseMisc
{
	public enum FuseError
	{
		NONE,
		NOT_CONNECTED
	}

	public struct Product
	{
		public string ProductId;
		public string PriceLocale;
		public float Price;
	}

	public struct RewardedInfo
	{
		public string RewardItem;
		public int RewardAmount;
	}
}

public static class FuseSDK
{
	// Test switch: the next sessions fail to start (SessionLoginError), so the game falls back to its backup ads. A player run sets it with FUSE_SESSION_FAILS=1.
	public static bool SessionFails = Environment.GetEnvironmentVariable("FUSE_SESSION_FAILS") == "1";

	// What the Fuse dashboard would hold: the reward of each zone ID.
	public static readonly Dictionary<string, RewardedInfo> ZoneRewards = new Dictionary<string, RewardedInfo>();

	public static event Action SessionStartReceived;
	public static event Action<FuseError> SessionLoginError;
	public static event Action GameConfigurationReceived;
	public static event Action<bool, FuseError> AdAvailabilityResponse;
	public static event Action<RewardedInfo> RewardedAdCompletedWithObject;
	public static event Action AdWillClose;
	public static event Action AdFailedToDisplay;

	public static void StartSession()
	{
		bool fails = SessionFails;
		Debug.Log("[FuseSDK] StartSession" + (fails ? ": fails (test switch)" : ""));
		ServiceLoop.Later(() =>
		{
			if (fails)
			{
				SessionLoginError?.Invoke(FuseError.NOT_CONNECTED);
				return;
			}
			SessionStartReceived?.Invoke();
			GameConfigurationReceived?.Invoke();
		});
	}

	public static Dictionary<string, string> GetGameConfiguration()
	{
		// Always an empty dictionary in this stub, while the Fuse SDK returns the game
		// configuration set on its dashboard.
		return new Dictionary<string, string>();
	}

	public static void PreloadAdForZoneID(string zoneId)
	{
		ServiceLoop.Later(() => AdAvailabilityResponse?.Invoke(true, FuseError.NONE));
	}

	public static bool IsAdAvailableForZoneID(string zoneId)
	{
		// Always true in this stub, for any zone, while the Fuse SDK answers whether an ad is
		// ready.
		return true;
	}

	public static RewardedInfo GetRewardedInfoForZone(string zoneId)
	{
		RewardedInfo info;
		return zoneId != null && ZoneRewards.TryGetValue(zoneId, out info) ? info : new RewardedInfo();
	}

	// The ad plays to its end: the reward comes first, then the ad closes.
	public static void ShowAdForZoneID(string zoneId, Dictionary<string, string> options)
	{
		Debug.Log("[FuseSDK] Showing ad for zone [" + zoneId + "]");
		ServiceLoop.Later(() =>
		{
			RewardedAdCompletedWithObject?.Invoke(GetRewardedInfoForZone(zoneId));
			AdWillClose?.Invoke();
		});
	}

	public static void ManualRegisterForPushNotifications(string gcmSenderId)
	{
		Debug.Log("[FuseSDK] ManualRegisterForPushNotifications [" + gcmSenderId + "]");
	}

	public static bool RegisterCustomEvent(int eventNumber, int value)
	{
		Debug.Log("[FuseSDK] RegisterCustomEvent " + eventNumber + " = " + value);
		return true;
	}

	public static void RegisterLevel(int level)
	{
		Debug.Log("[FuseSDK] RegisterLevel " + level);
	}

	public static void RegisterIOSInAppPurchaseList(Product[] products)
	{
		Debug.Log("[FuseSDK] RegisterIOSInAppPurchaseList: " + products.Length + " products");
	}
}
