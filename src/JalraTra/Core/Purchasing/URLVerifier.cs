/*
 * Verifier that posts receipt data to a remote verification endpoint and maps the reply to a
 * callback. Verifier is not a MonoBehaviour, so the work runs as a coroutine hosted on
 * PurchasingManager. firstData and secondData are sent as the signed data and the signature. An
 * integer reply finishes the transaction, then reports success for 0 or failure for any other
 * value. A network error or a non-integer reply reports an error and leaves the transaction open.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using JalraTra.Core.Common;
using JalraTra.Core.Networking;

namespace JalraTra.Core.Purchasing
{
	public class URLVerifier : Verifier
	{
		public URLVerifier() 
		{
		}

		#region implemented abstract members of Verifier
		public override void PerformReceiptVerification (string productIdentifier, string transactionIdentifier, string firstData, string secondData, PurchasingManager.VerificationDelegate onVerificationSucceeded, PurchasingManager.VerificationDelegate onVerificationFailed, PurchasingManager.VerificationDelegate onVerificationError)
		{
			// StartCoroutine needs a MonoBehaviour host, so PurchasingManager runs the coroutine.
			PurchasingManager.Instance.StartCoroutine(PerformReceiptVerificationInternal(productIdentifier, transactionIdentifier, firstData, secondData,
			                                                                             onVerificationSucceeded, onVerificationFailed, onVerificationError));
		}
		#endregion
		
		private IEnumerator PerformReceiptVerificationInternal(string productIdentifier, string transactionIdentifier, string firstData, string secondData,
		                                                       PurchasingManager.VerificationDelegate onVerificationSucceeded, 
		                                                       PurchasingManager.VerificationDelegate onVerificationFailed, 
		                                                       PurchasingManager.VerificationDelegate onVerificationError)
		{
			string verificationURL = string.Empty;
			Dictionary<string, string> postParams = new Dictionary<string, string>();
			// The endpoint is the manager's VerificationURL with "/receiptVerificationGoogle.php"
			// appended.
			verificationURL = JalraTra.Core.Common.Singleton<PurchasingManager>.Instance.VerificationURL + "/receiptVerificationGoogle.php";
			postParams.Add("signed_data", firstData);
			postParams.Add("signature", secondData);
			
			// The using block disposes the WWW on every exit, including the early yield break.
			using (WWW www = Networking.Requests.CreatePOSTRequest(verificationURL, postParams))
			{
				yield return www;
				
				if(www.error == null)
				{
					int result = -1;
					
					// Examples: a body of "0" gives success, "1" or "-3" gives failure, and "OK"
					// or an empty body falls through to the error callback.
					if(int.TryParse(www.text, out result) == true)
					{
						PurchasingManager.Instance.FinishTransaction(productIdentifier, transactionIdentifier);
						
						if(result == 0)
						{
							onVerificationSucceeded(productIdentifier, transactionIdentifier, firstData, secondData, null);
						}
						else
						{
							onVerificationFailed(productIdentifier, transactionIdentifier, firstData, secondData, null);
						}
						
						// Leaving here skips the error callback below, so exactly one callback
						// runs per verification.
						yield break;
					}
				}
				
				onVerificationError(productIdentifier, transactionIdentifier, firstData, secondData, null);
			}
		}
	}
}
