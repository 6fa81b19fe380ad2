/*
 * Coroutine request that asks PurchasingManager for market data on consumable and non-consumable
 * product IDs, then waits for the answer. Send runs only if Activate succeeds. It makes a new
 * Products list and subscribes the received and failed handlers. It then issues the request and
 * yields each frame while the state stays Active. Either handler unsubscribes both, and the
 * received handler also copies the results into Products.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using JalraTra.Core.Common;

namespace JalraTra.Core.Purchasing
{
	/// <summary>
	/// A request to get the local market prices for given products.
	/// </summary>
	public class RequestProductsRequest : Request
	{
		public RequestProductsRequest(string[] consumableProductIDs, string[] nonConsumableProductIDs)
		{
			ConsumableProductIDs = consumableProductIDs;
			NonConsumableProductIDs = nonConsumableProductIDs;
		}
		
		public string[] ConsumableProductIDs { get; private set; }
		public string[] NonConsumableProductIDs { get; private set; }
		/// <summary>
		/// Null until Send activates. On success it holds the received products. On failure it
		/// stays empty.
		/// </summary>
		public List<PurchasingManager.MarketProduct> Products { get; private set; }
		
		#region Send
		/// <summary>
		/// Sends this request.
		/// Should set the CurrentState accordingly.
		/// </summary>
		/// <returns>IEnumerator for performing the request.</returns>
		public IEnumerator Send()
		{
			if (Activate() == true)
			{
				Products = new List<PurchasingManager.MarketProduct>();
				
				PurchasingManager.Instance.OnProductsReceived += HandleProductsReceived;
				PurchasingManager.Instance.OnProductsFailed += HandleProductsFailed;
				PurchasingManager.Instance.RequestProducts(ConsumableProductIDs, NonConsumableProductIDs);
				
				while (CurrentState == State.Active)
				{
					yield return null;
				}
				
			}
		}
		#endregion
		
		#region Private Methods

		private void HandleRequestComplete()
		{
			PurchasingManager.Instance.OnProductsReceived -= HandleProductsReceived;
			PurchasingManager.Instance.OnProductsFailed -= HandleProductsFailed;
		}
		#endregion
		
		#region Delegate Methods
		/// <summary>
		/// Unsubscribing happens before the products are copied and the state is set, so this
		/// request takes only one response.
		/// </summary>
		private void HandleProductsReceived(List<PurchasingManager.MarketProduct> marketProducts)
		{
			HandleRequestComplete();
			Products.AddRange(marketProducts);
			CurrentState = State.Success;
		}

		private void HandleProductsFailed()
		{
			HandleRequestComplete();
			CurrentState = State.Error;
		}
		#endregion
	}
}
