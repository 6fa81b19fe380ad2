/*
 * Receipt verification that wraps the request in a PendingValidation and then reads the receipt
 * JSON. The JSON is taken from FirstData. The inner class only stores the seven arguments
 * unchanged. PerformReceiptVerification builds one PendingValidation per call and passes it
 * straight to PerformReceiptValidationInternal. That method parses the JSON and pulls out the
 * optional purchase token and the purchase time. It then settles on a transaction identifier.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using JalraTra.Core.Common;
using LitJson;

using FuseMisc;


namespace JalraTra.Core.Purchasing
{
    public class FuseVerifier : Verifier
    {
        /// <summary>
        /// Immutable snapshot of one verification call: the product and transaction identifiers,
        /// both receipt strings, and the three result callbacks.
        /// </summary>
        private class PendingValidation
        {
            public PendingValidation(string productIdentifier, 
                string transactionIdentifier, string firstData, string secondData,
                PurchasingManager.VerificationDelegate onVerificationSucceeded,
                PurchasingManager.VerificationDelegate onVerificationFailed,
                PurchasingManager.VerificationDelegate onVerificationError)
            {
                ProductIdentifier = productIdentifier;
                TransactionIdentifier = transactionIdentifier;
                FirstData = firstData;
                SecondData = secondData;
                OnVerificationSucceeded = onVerificationSucceeded;
                OnVerificationFailed = onVerificationFailed;
                OnVerificationError = onVerificationError;
            }

            public string ProductIdentifier { get; private set; }
            public string TransactionIdentifier { get; private set; }
            public string FirstData { get; private set; }
            public string SecondData { get; private set; }
            public PurchasingManager.VerificationDelegate OnVerificationSucceeded { get; private set; }
            public PurchasingManager.VerificationDelegate OnVerificationFailed { get; private set; }
            public PurchasingManager.VerificationDelegate OnVerificationError { get; private set; }
        }

        private List<PendingValidation> _PendingValidations = new List<FuseVerifier.PendingValidation>();

        public FuseVerifier()
        {
        }

        #region implemented abstract members of Verifier
        public override void PerformReceiptVerification (string productIdentifier, string transactionIdentifier, string firstData, string secondData, PurchasingManager.VerificationDelegate onVerificationSucceeded, PurchasingManager.VerificationDelegate onVerificationFailed, PurchasingManager.VerificationDelegate onVerificationError)
        {
            // A new PendingValidation is created for every call, so two verifications of the same
            // product are kept apart.
            PendingValidation pendingValidation = new PendingValidation(productIdentifier, transactionIdentifier, firstData, secondData,
                onVerificationSucceeded, onVerificationFailed, onVerificationError);

            PerformReceiptValidationInternal(pendingValidation);
        }
        #endregion

        public void RegisterProducts(FuseMisc.Product[] products)
        {
        }
        private void PerformReceiptValidationInternal(PendingValidation pendingValidation)
        {
            Debug.Log("Verifying reciept with Fuse.");
            
            // FirstData must hold a JSON object. The keys below are read from its top level.
            JsonData receipt = JsonMapper.ToObject(pendingValidation.FirstData);

            string purchaseToken = null;
            // "purchaseToken" is optional. When it is absent, purchaseToken stays null instead of
            // being read from a missing key.
            if(receipt.KeysList.Contains("purchaseToken"))
            {
                purchaseToken = (string)(receipt)["purchaseToken"];
            }
            // Unlike the token, "purchaseTime" is read with no key check. The cast expects a value
            // that LitJson holds as a long.
            long purchaseTime = (long)receipt["purchaseTime"];
            
            // A fresh GUID is used unless the caller gave a non-empty identifier. For example, ""
            // or null gives a new GUID, while "T1" stays "T1".
            string transactionIdentifier = System.Guid.NewGuid().ToString();
            if(string.IsNullOrEmpty(pendingValidation.TransactionIdentifier) == false)
            {
                transactionIdentifier = pendingValidation.TransactionIdentifier;
            }
        }
    }
}
