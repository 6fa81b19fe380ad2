/*
 * Abstract receipt checker. Each implementation receives product and transaction identifiers, two
 * receipt data strings, and callbacks for success, failure and error.
 */
using UnityEngine;
using JalraTra.Core.Common;
using LitJson;

namespace JalraTra.Core.Purchasing
{
	public abstract class Verifier
	{
		public abstract void PerformReceiptVerification(string productIdentifier, string transactionIdentifier, string firstData, string secondData, PurchasingManager.VerificationDelegate onVerificationSucceeded,
		                                                PurchasingManager.VerificationDelegate onVerificationFailed,
		                                                PurchasingManager.VerificationDelegate onVerificationError);
	}
}
