#pragma warning disable CS0414

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JalraTra.Core.Common;
using AOT;

namespace JalraTra.Core.Purchasing
{
    // Class that serves as the bridge between Unity and the platform specific code.
    public class PurchasingManager : Singleton<PurchasingManager>
    {
        # region Inspector Variables

        public enum Verification
        {
            None,
            URL,
            brainCloud,
            Fuse
        }
        /// <summary>
        /// This chooses which Verifier Init creates.
        /// </summary>
        public Verification VerificationStyle;

        public bool LoggingEnabled;

        [TextArea(1, 10)]
        public string AndroidBillingPublicKey;

        public string VerificationURL;

        // Verifier object that is responsible for the end to end receipt verification process.
        private Verifier _PurchaseVerifier;

        // Handle to java purchasing object
        private AndroidJavaObject _JavaPurchasingManager;
        #endregion

        // Object that contains information about an a-la-carte product from a market.
        public class MarketProduct
        {
            /// <summary>
            /// All values are kept as given except LocalizedTitle, which is trimmed below.
            /// </summary>
            public MarketProduct(string productIdentifier,
                                string localizedTitle,
                                string localizedDescription,
                                string localizedPrice,
                                float price,
                                string priceLocale)
            {
                ProductIdentifier = productIdentifier;
                LocalizedTitle = localizedTitle;
                LocalizedDescription = localizedDescription;
                LocalizedPrice = localizedPrice;
                Price = price;
                PriceLocale = priceLocale;

                int appNameIndex = LocalizedTitle.IndexOf("(");
                // Drops the "(" and the one character before it, so a title like "Gold Pack (My
                // Game)" has "(" at index 10 and becomes Substring(0, 9) = "Gold Pack". A title
                // that starts with "(" or has no "(" (IndexOf returns -1) is kept whole. A null
                // title throws at the IndexOf call above.
                if (appNameIndex > 0) { LocalizedTitle = LocalizedTitle.Substring(0, appNameIndex - 1); }
            }

            public string ProductIdentifier { get; private set; }

            public string LocalizedTitle { get; private set; }

            public string LocalizedDescription { get; private set; }

            public string LocalizedPrice { get; private set; }

            public float Price { get; private set; }

            public string PriceLocale { get; private set; }

            public override string ToString()
            {
                return ProductIdentifier + " : " + LocalizedPrice;
            }
        }

        # region Internal Delegates and Data Types

        // Native callback delegates.
        public delegate void BasicDelegate();
        /// <summary>
        /// LPStr marshals the string as a null-terminated ANSI char* from the native side.
        /// </summary>
        public delegate void InitializationFailedDelegate([MarshalAs(UnmanagedType.LPStr)]string errorMessage);
        public delegate void ProductReceivedDelegate(List<MarketProduct> marketProducts);
        private delegate void ProductReceivedDelegateInternal(List<MarketProductInternal> marketProducts);
        public delegate void ProductReceivedInternalDelegate(IntPtr productPointer, int numberOfProducts);
        public delegate void TransactionPurchasedDelegate([MarshalAs(UnmanagedType.LPStr)]string productIdentifier, [MarshalAs(UnmanagedType.LPStr)]string transactionIdentifier, [MarshalAs(UnmanagedType.LPStr)]string firstData, [MarshalAs(UnmanagedType.LPStr)]string secondData);
        public delegate void TransactionFailedDelegate([MarshalAs(UnmanagedType.LPStr)]string productIdentifier, [MarshalAs(UnmanagedType.LPStr)]string transactionIdentifier, [MarshalAs(UnmanagedType.I4)]int errorCode);
        public delegate void RestoreDelegate(int restoreCount);

        public delegate void VerificationDelegate(string productIdentifier, string transactionIdentifier, string firstData, string secondData, string jsonResponse);

        // Structure to temporarily marshal in products from native code.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Size = 0)]
        private struct MarketProductInternal
        {
            /// <summary>
            /// Sequential layout maps these fields in declaration order onto the native struct.
            /// Reordering, adding or retyping a field shifts every later field and breaks
            /// HandleProductReceived's stride.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string ProductIdentifier;
            [MarshalAs(UnmanagedType.LPStr)]
            public string LocalizedTitle;
            [MarshalAs(UnmanagedType.LPStr)]
            public string LocalizedDescription;
            [MarshalAs(UnmanagedType.LPStr)]
            public string LocalizedPrice;
            [MarshalAs(UnmanagedType.R4)]
            public float Price;
            [MarshalAs(UnmanagedType.LPStr)]
            public string PriceLocale;
        }

        // DLL import to set global callbacks.
        //C# has a specific way for calling into the functionality of another dll. Use the [DllImport] attribute 
        //with the name of the dll, and the name of the function as specified inside the dll you want to use.
        [DllImport("Purchasing", EntryPoint = "nSetDelegates")]
        protected static extern void nSetDelegates(BasicDelegate initializationSucceeded,
                                                    InitializationFailedDelegate initializationFailed,
                                                    ProductReceivedInternalDelegate productReceivedDelegate,
                                                    BasicDelegate productFailed,
                                                    TransactionPurchasedDelegate transactionPurchased,
                                                    TransactionPurchasedDelegate transactionRestored,
                                                    TransactionFailedDelegate transactionFailed,
                                                    BasicDelegate finishTransactionSucceeded,
                                                    InitializationFailedDelegate finishTransactionFailed,
                                                    RestoreDelegate restoreSucceeded,
                                                    InitializationFailedDelegate restoreFailed);
        #endregion

        #region Properties
        /// <summary>
        /// Whether billing is currently available.
        /// </summary>
        public bool BillingEnabled
        {
            get { return _BillingEnabled; }
        }

        #region Outgoing Events
        // The following events introduce a level of abstraction on top of the
        // bridge events. They raise an event in the main user thread, which all
        // event callbacks should ideally be raised from.
        /// <summary>
        /// This delegate gets called once product information has been received from the market.
        /// </summary>
        public event ProductReceivedDelegate OnProductsReceived;

        /// <summary>
        /// This delegate gets called if an error occurs while trying to obtain
        /// product information.
        /// </summary>
        public event BasicDelegate OnProductsFailed;

        /// <summary>
        /// This delegate gets called when an error occurs while trying to begin a
        /// transaction with Google Play.
        /// </summary>
        public event TransactionFailedDelegate OnTransactionFailed;

        /// <summary>
        /// This delegate gets called when finishing a transaction succeeded.
        /// </summary>
        public event BasicDelegate OnFinishTransactionSucceeded;

        /// <summary>
        /// This delegate gets called when finishing a transaction failed.
        /// </summary>
        public event InitializationFailedDelegate OnFinishTransactionFailed;

        /// <summary>
        /// This delegate gets called when at least one transaction was obtained by the restore
        /// processes, and a transaction finished successfully.
        /// </summary>
        public event RestoreDelegate OnRestoreSucceeded;

        /// <summary>
        /// This delegate gets called during restore, if no transaction could be made, or
        /// and error occured.
        /// </summary>
        public event InitializationFailedDelegate OnRestoreFailed;

        /// <summary>
        /// This delegate is raised when the receipt of a transaction was verified.
        /// </summary>
        public event VerificationDelegate OnVerificationSucceeded;

        /// <summary>
        /// This delegate is raised when the receipt of a transaction could not be verified.
        /// </summary>
        public event VerificationDelegate OnVerificationFailed;

        /// <summary>
        /// This delegate is raised when an error occurs during receipt verification.
        /// </summary>
        public event VerificationDelegate OnVerificationError;
        #endregion

        #region Incoming Events
        /// <summary>
        /// This delegate gets call when restoring a transaction through RestorePurchases().
        /// </summary>
        public event TransactionPurchasedDelegate OnTransactionRestored;
        #endregion
        #endregion

        # region Private Variables

        #region Signal Delegates
        /// <summary>
        /// These static fields keep the delegate instances passed to nSetDelegates reachable.
        /// Native code holds only raw function pointers, and a collected delegate would leave it
        /// calling freed thunks.
        /// </summary>
        private static BasicDelegate HandleInitializationSucceededDelegateCallback;
        private static InitializationFailedDelegate HandleInitializationFailedDelegateCallback;
        private static ProductReceivedInternalDelegate HandleProductReceivedDelegateCallback;
        private static BasicDelegate HandleProductFailedDelegateCallback;
        private static TransactionPurchasedDelegate HandleTransactionPurchasedDelegateCallback;
        private static TransactionPurchasedDelegate HandleTransactionRestoredDelegateCallback;
        private static TransactionFailedDelegate HandleTransactionFailedDelegateCallback;
        private static BasicDelegate HandleFinishTransactionSucceededDelegateCallback;
        private static InitializationFailedDelegate HandleFinishTransactionFailedDelegateCallback;
        private static RestoreDelegate HandleRestoreSucceededDelegateCallback;
        private static InitializationFailedDelegate HandleRestoreFailedDelegateCallback;

        #endregion
        // Private variables.
        private List<MarketProduct> _MarketProducts = new List<MarketProduct>();

        // Whether billing is available.
        private bool _BillingEnabled = true;

        // Unity doesn't support multi threaded Unity API calls, and has a built-in lock on its API which makes 
        // sure the main life cycle (MonoBehavior events) calls are all done from one thread. For that reason
        // we must pass native callbacks (if we want to perform any Unity operations) onto the main thread.
        //main thread dispatcher queue.
        private Queue<IEnumerator> _MainThreadDispatcher = new Queue<IEnumerator>();

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public PurchasingManager()
            : base()
        {
            
        }

        #endregion

        #region Singleton Requirements
        /////////////////////////////////////////////////////////////////////////////////

        protected override void Init()
        {
            // The base singleton setup runs before any native callbacks are registered, because
            // those callbacks resolve Instance.
            base.Init();

            #region Bridge Delegates
            // Setup delegates.
            HandleInitializationSucceededDelegateCallback = new BasicDelegate(HandleInitializationSucceeded);
            // Each delegate is built before nSetDelegates is called. The native side receives them
            // positionally, so the argument order there must match the native parameter order.
            HandleInitializationFailedDelegateCallback = new InitializationFailedDelegate(HandleInitializationFailed);
            HandleProductReceivedDelegateCallback = new ProductReceivedInternalDelegate(HandleProductReceived);
            HandleProductFailedDelegateCallback = new BasicDelegate(HandleProductFailed);
            HandleTransactionPurchasedDelegateCallback = new TransactionPurchasedDelegate(HandleTransactionPurchased);
            HandleTransactionRestoredDelegateCallback = new TransactionPurchasedDelegate(HandleTransactionRestored);
            HandleTransactionFailedDelegateCallback = new TransactionFailedDelegate(HandleTransactionFailed);
            HandleFinishTransactionSucceededDelegateCallback = new BasicDelegate(HandleFinishTransactionSucceeded);
            HandleFinishTransactionFailedDelegateCallback = new InitializationFailedDelegate(HandleFinishTransactionFailed);
            HandleRestoreSucceededDelegateCallback = new RestoreDelegate(HandleRestoreSucceeded);
            HandleRestoreFailedDelegateCallback = new InitializationFailedDelegate(HandleRestoreFailed);
            #endregion

            // Set global static delegates on the native side.
            nSetDelegates(HandleInitializationSucceededDelegateCallback, HandleInitializationFailedDelegateCallback, HandleProductReceivedDelegateCallback, HandleProductFailedDelegateCallback, 
                        HandleTransactionPurchasedDelegateCallback, HandleTransactionRestoredDelegateCallback, HandleTransactionFailedDelegateCallback,
						HandleFinishTransactionSucceededDelegateCallback, HandleFinishTransactionFailedDelegateCallback, 	HandleRestoreSucceededDelegateCallback, HandleRestoreFailedDelegateCallback);

            //Configure the verifier that we will be using
            switch(VerificationStyle)
            {
                case Verification.URL:
                    _PurchaseVerifier = new URLVerifier();
                    break;
                case Verification.Fuse:
                    _PurchaseVerifier = new FuseVerifier();
                    break;
                case Verification.None:
                    _PurchaseVerifier = new NoVerifier();

                    break;
                default:
                    break;
            }

            UnityEngine.Debug.Log("Settings up Billing");
            AndroidJavaClass PurchasingManagerClass = new AndroidJavaClass("com.jalratra.purchasing.PurchasingManager");
            AndroidJavaClass UnityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = UnityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

            // The Java manager is a singleton on the Java side. setupBilling binds it to the
            // current Unity activity and passes the public key and the logging flag.
            _JavaPurchasingManager = PurchasingManagerClass.CallStatic<AndroidJavaObject>("getInstance");
            // Initialization results come back later through the native callbacks registered
            // above, not from this call.
            _JavaPurchasingManager.Call("setupBilling", currentActivity, Singleton<PurchasingManager>.Instance.AndroidBillingPublicKey, Singleton<PurchasingManager>.Instance.LoggingEnabled);
        }

        #endregion
        #region Incoming Calls
        
        /// <summary>
        /// Every queued handler is started in the frame it is found. Each one ends in yield break,
        /// so its whole body runs inside the StartCoroutine call, in queue order.
        /// </summary>
        private void Update()
        {
            // Loop through the dispatcher queue and start all the coroutines to be performed on the main thread.
            while (_MainThreadDispatcher.Count > 0)
            {
                StartCoroutine(_MainThreadDispatcher.Dequeue());
            }
        }

        // Clean up.
        protected override void OnDestroy()
        {
            // The Java object is created only in Init, so the null check covers a destroy that
            // happens before Init set it up.
            base.OnDestroy();
            // Notify native side to destroy all objects.
            if (_JavaPurchasingManager != null) { _JavaPurchasingManager.Call("closeBilling"); }
        }

        /// <summary>
        /// This method makes a server call with the product names in order to request a list of 
        /// products. Products should only be passed in when the user opens the store for the first time.
        /// </summary>
        public void RequestProducts(string[] consumableProductIdentifiers, string[] nonconsumableProductIdentifiers)
        {
            // Calls are dropped silently while billing is disabled. _BillingEnabled starts true,
            // so calls made before initialization reports back still reach Java.
            if (!_BillingEnabled) { return; }
            _JavaPurchasingManager.Call("requestProducts", JavaStringArrayConversion(consumableProductIdentifiers),
                                                            JavaStringArrayConversion(nonconsumableProductIdentifiers));
        }

        /// <summary>
        /// This method starts the purchase of a product.
        /// </summary>
        public void PurchaseProduct(string productIdentifier)
        {
            if (!_BillingEnabled) { return; }
            _JavaPurchasingManager.Call("purchaseProduct", productIdentifier);
        }

        /// <summary>
        /// This method completes a consumable transaction.
        /// </summary>
        public void FinishTransaction(string productIdentifier, string transactionIdentifier)
        {
            if (!_BillingEnabled) { return; }
            // Only the product identifier is sent to Java for consumption.
            _JavaPurchasingManager.Call("consumeProduct", productIdentifier);
        }

        public void AttemptReceiptVerification(string productIdentifier, string transactionIdentifier, string firstData, string secondData)
        {
            // The events' current invocation lists are passed as values. Handlers subscribed after
            // this call are not notified about this receipt, and an event with no subscribers is
            // passed as null. This method does not check BillingEnabled.
            _PurchaseVerifier.PerformReceiptVerification(productIdentifier, transactionIdentifier, firstData, secondData, OnVerificationSucceeded, OnVerificationFailed, OnVerificationError);
        }
        /// <summary>
        /// This method requests a restore of previously made purchases.
        /// </summary>
        public void RestorePurchases()
        {
            if (!_BillingEnabled) { return; }
            _JavaPurchasingManager.Call("restorePurchases");
        }
        #endregion

        /// <summary>
        /// Searches the _MarketProducts list for an item with a corresponding product id,
        /// and returns a reference to it.
        /// </summary>
        /// <returns>The matching product, or null if none was found</returns>
        /// <param name="productID">Product ID</param>
        public MarketProduct FindMarketProduct(string productID)
        {
            // Matching is ordinal and case-sensitive, and the first match in cache order wins.
            return _MarketProducts.Find(x => x.ProductIdentifier.Equals(productID));
        }
        //coroutines. They are basically functions that are called through multiple frames of game execution, then when they return
        //they are removed from the StartCoroutine queue. You cannot leverage the full benefits of unity's API unless you call from 
        //the main thread. For that reason we use  coroutines, even though it isn't necessary.
        #region Private Methods
        private IEnumerator HandleInitializationSucceededInternal()
        {
            Logging.Log(Logging.Level.Verbose, typeof(PurchasingManager).Name, "Initialization Succeeded.");

            // Success re-enables billing after an earlier initialization failure.
            _BillingEnabled = true;

            yield break;
        }

        private IEnumerator HandleInitializationFailedInternal(string errorMessage)
        {
            Logging.Log(Logging.Level.Error, typeof(PurchasingManager).Name, "Initialization Failed: [Message: " + errorMessage + "].");

            // This stays false until a later initialization success sets it back to true. Until
            // then every request method returns early.
            _BillingEnabled = false;
            
            yield break;
        }

        /// <summary>
        /// Runs on the main thread after HandleProductReceived has copied the native structs into
        /// managed strings.
        /// </summary>
        private IEnumerator HandleProductsReceivedInternal(List<MarketProductInternal> marketProducts)
        {
            Logging.Log(Logging.Level.Verbose, typeof(PurchasingManager).Name, "Products Received: [Count: " + marketProducts.Count + "].");

            List<MarketProduct> productsToGUI = new List<MarketProduct>();

            for (int i=0; i < marketProducts.Count; ++i)
            {
                MarketProductInternal marketProductInternal = marketProducts[i];
                MarketProduct marketProduct = new MarketProduct(
                    marketProductInternal.ProductIdentifier,
                    marketProductInternal.LocalizedTitle,
                    marketProductInternal.LocalizedDescription,
                    marketProductInternal.LocalizedPrice, 
                    marketProductInternal.Price, 
                    marketProductInternal.PriceLocale);
                // The cache holds one entry per identifier across requests. A product seen again
                // replaces the old entry, and the new one is appended at the end. Find searches
                // only the cache and not this batch, so the same identifier twice in one batch is
                // added twice.
                MarketProduct existingProduct = _MarketProducts.Find(x => x.ProductIdentifier.Equals(marketProduct.ProductIdentifier));
                if (existingProduct != null) { _MarketProducts.Remove(existingProduct); }

                productsToGUI.Add(marketProduct);
            }

            // The cache is extended only after the loop, so every removal above acts on entries
            // from earlier requests.
            _MarketProducts.AddRange(productsToGUI);
            // Notify listeners.
            if (OnProductsReceived != null) { OnProductsReceived(productsToGUI); }
            yield break;
        }

        private IEnumerator HandleProductsFailedInternal()
        {
            Logging.Log(Logging.Level.Verbose, typeof(PurchasingManager).Name, "Products Failed.");

            // Notify listeners.
            if (OnProductsFailed != null) { OnProductsFailed(); }
            yield break;
        }

        /// <summary>
        /// Purchases are not reported to game code directly. Listeners learn the outcome through
        /// the verification events raised by the verifier.
        /// </summary>
        private IEnumerator HandleTransactionPurchasedInternal(string productIdentifier, string transactionIdentifier, string firstData, string secondData)
        {
            Logging.Log(Logging.Level.Verbose, typeof(PurchasingManager).Name, "Transaction Purchased: [Identifier: " + transactionIdentifier + "].");
            Logging.Log(Logging.Level.Verbose, typeof(PurchasingManager).Name, "Transaction JSON: " + firstData);
            
            AttemptReceiptVerification(productIdentifier, transactionIdentifier, firstData, secondData);
            yield break;
        }

        /// <summary>
        /// Restored transactions go straight to OnTransactionRestored without receipt verification.
        /// </summary>
        private IEnumerator HandleTransactionRestoredInternal(string productIdentifier, string transactionIdentifier, string firstData, string secondData)
        {
            Logging.Log(Logging.Level.Verbose, typeof(PurchasingManager).Name, "Transaction Restored: [Identifier: " + transactionIdentifier + "].");

            // Restore the transaction.
            if (OnTransactionRestored != null) { OnTransactionRestored(productIdentifier, transactionIdentifier, firstData, secondData); }
            yield break;
        }

        private IEnumerator HandleTransactionFailedInternal(string productIdentifier, string transactionIdentifier, int errorCode)
        {
            Logging.Log(Logging.Level.Verbose, typeof(PurchasingManager).Name, "Transaction Failed: [Error Code: " + errorCode + "].");

            // Signal the transaction failed.
            if (OnTransactionFailed != null) { OnTransactionFailed(productIdentifier, transactionIdentifier, errorCode); }
            yield break;
        }

        private IEnumerator HandleFinishTransactionSucceededInternal()
        {
            Logging.Log(Logging.Level.Verbose, typeof(PurchasingManager).Name, "Finish Transaction Succeeded.");

            // Notify that the finish transaction was successful.
            if (OnFinishTransactionSucceeded != null) { OnFinishTransactionSucceeded(); }
            yield break;
        }

        private IEnumerator HandleFinishTransactionFailedInternal(string errorMessage)
        {
            Logging.Log(Logging.Level.Error, typeof(PurchasingManager).Name, "Finish Transaction Failed: [Message: " + errorMessage + "].");

            // Notify the finish transaction failed.
            if (OnFinishTransactionFailed != null) { OnFinishTransactionFailed(errorMessage); }
            yield break;
        }

        /// <summary>
        /// restoreCount is passed through from the native side unchanged.
        /// </summary>
        private IEnumerator HandleRestoreSucceededInternal(int restoreCount)
        {
            Logging.Log(Logging.Level.Verbose, typeof(PurchasingManager).Name, "Restore Succeeded.");
            if (OnRestoreSucceeded != null) { OnRestoreSucceeded(restoreCount); }
            yield break;
        }

        private IEnumerator HandleRestoreFailedInternal(string errorMessage)
        {
            Logging.Log(Logging.Level.Error, typeof(PurchasingManager).Name, "Restore Failed: [Message: " + errorMessage + "].");
            if (OnRestoreFailed != null) { OnRestoreFailed(errorMessage); }
            yield break;
        }

        /// <summary>
        /// The Internal handlers are iterator methods, so calling them on a native thread only
        /// builds the enumerator and runs none of their body. The body runs when Update passes the
        /// enumerator to StartCoroutine on the main thread.
        /// </summary>
        private void Dispatch(IEnumerator executeOnMainThread)
        {
            _MainThreadDispatcher.Enqueue(executeOnMainThread);
        }
        #endregion
		
		#region Native Callbacks
        
        // Engine side callbacks. All of the following are callbacks which the native side calls to trigger gameplay events.
        [MonoPInvokeCallback(typeof(BasicDelegate))]
        private static void HandleInitializationSucceeded() { Instance.Dispatch(Instance.HandleInitializationSucceededInternal()); }

        [MonoPInvokeCallback(typeof(InitializationFailedDelegate))]
        private static void HandleInitializationFailed(string errorMessage) { Instance.Dispatch(Instance.HandleInitializationFailedInternal(errorMessage)); }

        [MonoPInvokeCallback(typeof(ProductReceivedDelegate))]
        private static void HandleProductReceived(IntPtr productPointer, int numberOfProducts)
        {
            // Native code hands over a contiguous array of MarketProductInternal structs. Each
            // element starts structSize bytes after the previous one, so the third product is read
            // at productPointer + 2 * structSize. Marshal.SizeOf includes any padding the
            // sequential layout adds, so the step matches the native stride only while the field
            // order and types match the native struct.
            int structSize = Marshal.SizeOf(typeof(MarketProductInternal));
            IntPtr incrementPtr = productPointer;
            List<MarketProductInternal> marketProducts = new List<MarketProductInternal>();
            // With numberOfProducts of zero no memory is read, and an empty list is still
            // dispatched to listeners.
            for (int i = 0; i < numberOfProducts; ++i)
            {
                marketProducts.Add((MarketProductInternal)Marshal.PtrToStructure(incrementPtr, typeof(MarketProductInternal)));
                // The pointer is widened to long before adding, so the offset math does not
                // overflow an int on 64-bit pointers.
                incrementPtr = (IntPtr)((long)incrementPtr + (long)structSize);
            }

            // Process all products.
            Instance.Dispatch(Instance.HandleProductsReceivedInternal(marketProducts));
        }

        [MonoPInvokeCallback(typeof(BasicDelegate))]
        private static void HandleProductFailed() { Instance.Dispatch(Instance.HandleProductsFailedInternal()); }

        [MonoPInvokeCallback(typeof(TransactionPurchasedDelegate))]
        protected static void HandleTransactionPurchased(string productIdentifier, string transactionIdentifier, string firstData, string secondData)
        {
            Instance.Dispatch(Instance.HandleTransactionPurchasedInternal(productIdentifier, transactionIdentifier, firstData, secondData));
        }

        [MonoPInvokeCallback(typeof(TransactionFailedDelegate))]
        private static void HandleTransactionFailed(string productIdentifier, string transactionIdentifier, int errorCode)
        {
            Instance.Dispatch(Instance.HandleTransactionFailedInternal(productIdentifier, transactionIdentifier, errorCode));
        }

        [MonoPInvokeCallback(typeof(TransactionPurchasedDelegate))]
        protected static void HandleTransactionRestored(string productIdentifier, string transactionIdentifier, string firstData, string secondData)
        {
            Instance.Dispatch(Instance.HandleTransactionRestoredInternal(productIdentifier, transactionIdentifier, firstData, secondData));
        }

        [MonoPInvokeCallback(typeof(BasicDelegate))]
        private static void HandleFinishTransactionSucceeded() { Instance.Dispatch(Instance.HandleFinishTransactionSucceededInternal()); }

        [MonoPInvokeCallback(typeof(InitializationFailedDelegate))]
        private static void HandleFinishTransactionFailed(string errorMessage) { Instance.Dispatch(Instance.HandleFinishTransactionFailedInternal(errorMessage)); }

        [MonoPInvokeCallback(typeof(RestoreDelegate))]
        private static void HandleRestoreSucceeded(int restoreCount) { Instance.Dispatch(Instance.HandleRestoreSucceededInternal(restoreCount)); }

        [MonoPInvokeCallback(typeof(InitializationFailedDelegate))]
        private static void HandleRestoreFailed(string errorMessage) { Instance.Dispatch(Instance.HandleRestoreFailedInternal(errorMessage)); }
        #endregion

        #region Helper Methods
        // Helper method to convert an array of strings to a string array object.
        private static AndroidJavaObject JavaStringArrayConversion(string[] values)
        {
            // Builds a Java String[] through java.lang.reflect.Array, so Java receives a typed
            // array rather than an Object[]. An empty input gives a zero-length array, and a null
            // input throws at values.Length.
            AndroidJavaClass arrayClass = new AndroidJavaClass("java.lang.reflect.Array");
            AndroidJavaObject arrayObject = arrayClass.CallStatic<AndroidJavaObject>("newInstance",
                                                                                    new AndroidJavaClass("java.lang.String"), values.Length);
            for (int i = 0; i < values.Length; ++i)
            {
                // Each element is copied into a new java.lang.String object.
                arrayClass.CallStatic("set", arrayObject, i, new AndroidJavaObject("java.lang.String", values[i]));
            }

            return arrayObject;
        }
        #endregion
   }
}
