/*
 * Verifier that accepts every receipt unchecked. It finishes the transaction at once, then reports
 * success with a null JSON response.
 */
using UnityEngine;
using JalraTra.Core.Common;
using LitJson;

namespace JalraTra.Core.Purchasing
{
	public class NoVerifier : Verifier
	{
		public NoVerifier() 
		{
		}

		#region implemented abstract members of Verifier
		public override void PerformReceiptVerification (string productIdentifier, string transactionIdentifier, string firstData, string secondData, PurchasingManager.VerificationDelegate onVerificationSucceeded, PurchasingManager.VerificationDelegate onVerificationFailed, PurchasingManager.VerificationDelegate onVerificationError)
		{
			// The transaction is finished before the success callback runs, so handlers see it
			// already closed.
			PurchasingManager.Instance.FinishTransaction(productIdentifier, transactionIdentifier);
			onVerificationSucceeded(productIdentifier, transactionIdentifier, firstData, secondData, null);
		}
		#endregion
		
	
	}
}
