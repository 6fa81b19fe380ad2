/*
 * Coroutine request that buys one product through PurchasingManager and waits for the result. Send
 * only proceeds if Activate succeeds. It subscribes four result handlers and then starts the
 * purchase. After that it yields each frame while the state stays Active. Whichever handler fires
 * first unsubscribes all four and sets Success or Error. That ends the wait loop.
 */
using UnityEngine;
using System.Collections;

using JalraTra.Core.Common;

namespace JalraTra.Core.Purchasing
{
	/// <summary>
	/// A request to purchase a given product.
	/// </summary>
	public class PurchaseProductRequest : Request
	{
		public PurchaseProductRequest(string productID)
		{
			ProductID = productID;
		}
		
		public string ProductID { get; private set; }
		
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
				// Handlers are attached before PurchaseProduct is called, so a result raised
				// during that call is still caught.
				PurchasingManager.Instance.OnTransactionFailed += HandleTransactionFailed;
				PurchasingManager.Instance.OnVerificationSucceeded += HandleVerificationSucceeded;
				PurchasingManager.Instance.OnVerificationFailed += HandleVerificationFailed;
				PurchasingManager.Instance.OnVerificationError += HandleVerificationError;
				PurchasingManager.Instance.PurchaseProduct(ProductID);
				
				// The loop exits only once a handler has moved CurrentState away from Active.
				// Without a result event, the coroutine keeps yielding.
				while (CurrentState == State.Active)
				{
					yield return null;
				}
				
			}
		}
		#endregion
		
		#region Private Methods
		/// <summary>
		/// Unsubscribes all four handlers at once. This way a later purchase's events cannot change
		/// the state of a request that has already finished.
		/// </summary>
		private void HandleRequestComplete()
		{
			PurchasingManager.Instance.OnTransactionFailed -= HandleTransactionFailed;
			PurchasingManager.Instance.OnVerificationSucceeded -= HandleVerificationSucceeded;
			PurchasingManager.Instance.OnVerificationFailed -= HandleVerificationFailed;
			PurchasingManager.Instance.OnVerificationError -= HandleVerificationError;
		}
		#endregion
		
		#region Delegate Methods
		/// <summary>
		/// The handlers never compare productIdentifier with ProductID. The first result event of
		/// any kind ends this request.
		/// </summary>
		private void HandleTransactionFailed(string productIdentifier, string transactionIdentifier, int errorCode)
		{
			HandleRequestComplete();
			CurrentState = State.Error;
		}
		
		private void HandleVerificationSucceeded(string productIdentifier, string transactionIdentifier, string firstData, string secondData, string jsonResponse)
		{
			HandleRequestComplete();
			// Only a successful verification counts as success. A transaction failure, a failed
			// verification and a verification error all end in Error.
			CurrentState = State.Success;
		}
		
		private void HandleVerificationFailed(string productIdentifier, string transactionIdentifier, string firstData, string secondData, string jsonResponse)
		{
			HandleRequestComplete();
			CurrentState = State.Error;
		}

		private void HandleVerificationError(string productIdentifier, string transactionIdentifier, string firstData, string secondData, string jsonResponse)
		{
			HandleRequestComplete();
			CurrentState = State.Error;
		}
		#endregion
	}
}
