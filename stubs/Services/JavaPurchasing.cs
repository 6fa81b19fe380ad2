// Stand-in for the game's Java billing plugin com.jalratra.purchasing.PurchasingManager (the app store): answers through the native Purchasing library's callbacks, products from its catalog (JavaPurchasingCatalog.cs); purchases fail as not paid unless a test lets the next one through.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using UnityEngine;

namespace StandIns
{
	public class PurchasingStandIn
	{
		// Google Play's BILLING_RESPONSE_RESULT_USER_CANCELED.
		private const int UserCancelled = 1;

		private static PurchasingStandIn _Instance;
		private static bool _AllowNextPurchase;
		private static int _OrderCount;

		// Test switch: the next purchase is paid (then the switch resets).
		public static void AllowNextPurchase()
		{
			_AllowNextPurchase = true;
		}

		internal static void Reset()
		{
			_AllowNextPurchase = false;
		}

		public static PurchasingStandIn GetInstance()
		{
			return _Instance ?? (_Instance = new PurchasingStandIn());
		}

		public void SetupBilling(object activity, string publicKey, bool loggingEnabled)
		{
			Debug.Log("[Billing] Setup");
			Native.Purchasing_FireInitializationSucceeded();
		}

		// Each product in the catalog is answered as the store gives it: its title followed by the app's name, its price in dollars; an ID not in the catalog is left out.
		public void RequestProducts(object[] consumableIds, object[] nonConsumableIds)
		{
			int answered = 0;
			foreach (string productId in consumableIds.Concat(nonConsumableIds))
			{
				PurchasingCatalog.Product product;
				if (!PurchasingCatalog.Products.TryGetValue(productId, out product))
				{
					Debug.Log("[Billing] No product [" + productId + "] in the store");
					continue;
				}
				string price = "$" + product.Price.ToString("0.00", CultureInfo.InvariantCulture);
				Native.Purchasing_AddProduct(productId, product.Title + " (PrideRix)", product.Description, price, product.Price, "USD");
				answered++;
			}
			Debug.Log("[Billing] Products answered: " + answered);
			Native.Purchasing_FireProductsReceived();
		}

		public void PurchaseProduct(string productId)
		{
			if (!_AllowNextPurchase)
			{
				Debug.Log("[Billing] Purchase of [" + productId + "] not paid");
				Native.Purchasing_FireTransactionFailed(productId, null, UserCancelled);
				return;
			}
			_AllowNextPurchase = false;
			string orderId = "GPA.STANDIN-" + (++_OrderCount);
			string receipt = JsonSerializer.Serialize(new
			{
				orderId,
				packageName = "com.jalratra.priderix",
				productId,
				purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				purchaseState = 0,
				purchaseToken = "token." + orderId
			});
			Debug.Log("[Billing] Purchase of [" + productId + "] paid: " + orderId);
			Native.Purchasing_FireTransactionPurchased(productId, orderId, receipt, "stand-in-signature");
		}

		public void ConsumeProduct(string productId)
		{
			Debug.Log("[Billing] Consumed [" + productId + "]");
			Native.Purchasing_FireFinishTransactionSucceeded();
		}

		public void RestorePurchases()
		{
			Native.Purchasing_FireRestoreFailed("No purchases to restore.");
		}

		public void CloseBilling()
		{
			Debug.Log("[Billing] Closed");
		}

		private static class Native
		{
			[DllImport("Purchasing")] public static extern void Purchasing_FireInitializationSucceeded();
			[DllImport("Purchasing")] public static extern void Purchasing_AddProduct(string identifier, string title, string description, string localizedPrice, float price, string priceLocale);
			[DllImport("Purchasing")] public static extern void Purchasing_FireProductsReceived();
			[DllImport("Purchasing")] public static extern void Purchasing_FireTransactionPurchased(string productId, string transactionId, string firstData, string secondData);
			[DllImport("Purchasing")] public static extern void Purchasing_FireTransactionFailed(string productId, string transactionId, int errorCode);
			[DllImport("Purchasing")] public static extern void Purchasing_FireFinishTransactionSucceeded();
			[DllImport("Purchasing")] public static extern void Purchasing_FireRestoreFailed(string message);
		}
	}
}
