/*
 * Wraps Unity IAP in a manager that reports results through callbacks. Initialize registers the
 * configured products with UnityPurchasing and passes this object as the listener, and the store
 * later calls OnInitialized or OnInitializeFailed. Callers receive results through the public
 * Action fields, and each one is invoked only when it is non-null. Flags control which calls can
 * proceed: purchases need a finished initialization and only one may run at a time, while a
 * product query made during initialization is held in a flag and answered by the initialization
 * callback. Each purchase request is kept in a pending list so the store callbacks can recover its
 * source and reason.
 */
using UnityEngine.Purchasing;
using System.Collections;
using System.Collections.Generic;

using Galnovia.Interfaces;
using System;
using UnityEngine;

namespace Galnovia.IAPs
{
    /// <summary>
    /// Abstract base for the platform managers. Each subclass creates the single shared object
    /// through its own GetInstance and keeps it in the static instance field.
    /// </summary>
    public abstract class IAPsManager : IStoreListener
    {
        /// <summary>
        /// Message texts passed to the fail events. OnInitializeFailed and OnPurchaseFailed map
        /// store enum values to these texts, and ResolvePurchaseResults uses
        /// IAP_VERIFICATION_ERROR.
        /// </summary>
        public struct Error
        {
            public const string APP_NOT_KNOWN = "Unknown application.";
            public const string NO_PRODUCTS_AVAILABLE = "No products available.";
            public const string CANT_MAKE_PAYMENTS = "You need to enable payments in your device settings.";
            public const string ANOTERR_PURCHASE_PENDING = "Another purchse pending.";
            public const string PAYMENT_DECLINED = "Payment declined.";
            public const string PRODUCT_NOT_AVAILABLE = "Product not available for purchase.";
            public const string PURCHASING_UNAVAILABLE = "Purchasing not available.";
            public const string PURCHASE_CANCELED = "Purchase has been canceled by the user.";
            public const string IAP_VERIFICATION_ERROR = "Iap verification failed.";
            public const string IAP_SERVER_VERIFICATION_ERROR = "Iap server verification failed. ";
        }
        /// <summary>
        /// These are public Action fields, not C# events, so any caller can overwrite or clear
        /// them. Every invocation in this class checks for null first.
        /// </summary>
        public Action initializeSuccessEvent;
        public Action<string> initializeFailEvent;
        public Action<List<StoreItemVO>> availableProductsReceivedEvent;
        public Action<string> availableProductsFailedEvent;
        /// <summary>
        /// Arguments are the product definition ID and the transaction data built for that
        /// purchase.
        /// </summary>
        public Action<string, IAPTransactionData> purchaseSuccessEvent;
        /// <summary>
        /// Arguments are the message text, the product ID and the transaction data, in that order.
        /// </summary>
        public Action<string, string, IAPTransactionData> purchaseFailedEvent;
        public Action restoreSuccessEvent;
        public Action<string> restoreFailedEvent;
        /// <summary>
        /// Raised by ResolvePurchaseResults for a validated purchase that has no pending request,
        /// which means it was not started through PurchaseProduct in this session.
        /// </summary>
        public Action<string, IAPTransactionData> productRestoredEvent;


        /// <summary>
        /// Product definitions passed to Initialize. IsProductIDValid also checks incoming store
        /// product IDs against this list.
        /// </summary>
        protected List<ProductVO> _productsIDs;
        /// <summary>
        /// Host that runs the coroutines started by DelayedCall. It is set in Initialize, so
        /// DelayedCall and KillDelayedCall need Initialize to have run first.
        /// </summary>
        protected ICoroutable _coroutinesHost;
        /// <summary>
        /// Stays null until initialization succeeds. GetAvailableProducts uses null to tell that no
        /// list was ever produced.
        /// </summary>
        protected List<StoreItemVO> _availableProducts;
        /// <summary>
        /// Purchase requests waiting for a store result. Whether an entry exists decides if a
        /// completed purchase is reported as new or as restored.
        /// </summary>
        protected List<ProductVO> _productsPendingPurchase;


        /// <summary>
        /// Initialization runs in three states: neither flag set (not started or failed), in
        /// progress, or initialized. GetAvailableProducts and PurchaseProduct branch on these
        /// states.
        /// </summary>
        protected bool _initializationInProgress = false;
        protected bool _initialized = false;
        protected bool _purchaseInProgress = false;
        /// <summary>
        /// Set when a product query arrives during initialization. It is cleared when the
        /// initialization callback answers that query.
        /// </summary>
        protected bool _availableProductsQueryInProgress = false;

        public bool IsInitialized { get { return _initialized; } }

        /// <summary>
        /// Shared by all subclasses. Destroy sets it to null so the next GetInstance call builds a
        /// new manager.
        /// </summary>
        protected static IAPsManager instance;
        /// <summary>
        /// Assigned in OnInitialized. PurchaseProduct uses it only after checking _initialized, so
        /// it is never reached while still null.
        /// </summary>
        protected IStoreController _storeController;
        protected IExtensionProvider _storeExtensionProvider;


        protected IAPsManager()
        {
        }

        /// <summary>
        /// Returns true on every path, including repeated calls. The real outcome arrives later
        /// through initializeSuccessEvent or initializeFailEvent.
        /// </summary>
        public virtual bool Initialize(ICoroutable coroutinesHost, List<ProductVO> productsIDs)
        {
            // A second call while the store is still initializing is ignored, so the host and
            // product list from the first call stay in effect.
            if (_initializationInProgress)
            {
                return true;
            }

            if (_initialized)
            {
                DDebug.LogError("Attapmt to initialize IAPs that have already been initialized", LogTags.inAppPurchases);
                return true;
            }

            _coroutinesHost = coroutinesHost;

            this._productsIDs = productsIDs;

            _initializationInProgress = true;

            // The pending list is created here, so PurchaseProduct and
            // RemoveProductPendingPurchase depend on Initialize having run.
            _productsPendingPurchase = new List<ProductVO>();
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            for (int i = 0; i < productsIDs.Count; i++)
            {
                ProductVO productID = productsIDs[i];
                // The consumable flag picks the Unity product type. The itemID becomes the product
                // definition ID, which IsProductIDValid later compares with definition.id.
                builder.AddProduct(productID.itemID, productID.consumable ? ProductType.Consumable : ProductType.NonConsumable);
            }

            // Initialization runs asynchronously and ends in OnInitialized or OnInitializeFailed
            // on this listener.
            UnityPurchasing.Initialize(this, builder);

            return true;
        }

        /// <summary>
        /// Returns false and fires purchaseFailedEvent immediately when the request is refused. A
        /// return of true only means the request was handed to the store. The source and reason are
        /// stored with the pending entry so they come back in the transaction data of the store
        /// callbacks.
        /// </summary>
        public virtual bool PurchaseProduct(string productID, bool consume = true, string transactionSource = "", string transactionReason = "")
        {
            if (!_initialized)
            {
                DDebug.LogError("Attempt to purchase: " + productID + " while IAPs not yet initialized", LogTags.inAppPurchases);
                if (purchaseFailedEvent != null)
                {
                    // No store transaction exists yet, so the transaction data carries only the
                    // caller's source and reason. The transaction ID, receipt and signature are
                    // empty.
                    purchaseFailedEvent("Can't purchase any products. IAPs not initialized yet.", productID, new IAPTransactionData(transactionSource, transactionReason,
                                                                                               string.Empty, string.Empty, string.Empty));
                }

                return false;
            }

            // Only one purchase may run at a time. OnPurchaseFailed or ResolvePurchaseResults
            // clears this flag when the store answers.
            if (_purchaseInProgress)
            {
                DDebug.LogWarning("Attempt to purchase: " + productID + " when another purchase is in progress", LogTags.inAppPurchases);
                if (purchaseFailedEvent != null)
                {
                    purchaseFailedEvent("You need to wait till another purchase finish.", productID,new IAPTransactionData(transactionSource, transactionReason,
                                                                                                        string.Empty, string.Empty, string.Empty));
                }

                return false;
            }

            // The entry is added before InitiatePurchase so it already exists when the store calls
            // back.
            _productsPendingPurchase.Add(new ProductVO(productID, consume, transactionSource, transactionReason));

            _purchaseInProgress = true;

            _storeController.InitiatePurchase(productID);

            return true;
        }

        /// <summary>
        /// Answers through availableProductsReceivedEvent or availableProductsFailedEvent, either
        /// right away or after initialization finishes. The return value tells only whether an
        /// answer is on its way.
        /// </summary>
        public virtual bool GetAvailableProducts()
        {
            if (!_initialized && !_initializationInProgress)
            {
                DDebug.LogError("Attempt to get available products before initializing IAPs", LogTags.inAppPurchases);
                if (availableProductsFailedEvent != null)
                {
                    availableProductsFailedEvent("No products available yet. IAPs not initialized.");
                }
                return false;
            }

            // A query already held during initialization will be answered once. A repeat call just
            // returns true and does not queue a second answer.
            if (_availableProductsQueryInProgress)
            {
                return true;
            }

            // Holds the answer until later: OnInitialized fires the received event, or
            // OnInitializeFailed fires the failed event, after checking this flag.
            if (_initializationInProgress)
            {
                _availableProductsQueryInProgress = true;
                return true;
            }

            // After a successful initialization the cached list is returned. It can be empty if
            // the store marked no product as available to purchase.
            if (_availableProducts != null)
            {
                if (availableProductsReceivedEvent != null)
                {
                    availableProductsReceivedEvent(_availableProducts);
                }
                return true;
            }

            // This line is reached only when _initialized is true but no product list was stored.
            DDebug.LogError("Something went wrong - initialization complete but no available products", LogTags.inAppPurchases);
            if (availableProductsFailedEvent != null)
            {
                availableProductsFailedEvent("No products available");
            }
            return false;
        }

        /// <summary>
        /// Calling the base version throws. A subclass that handles restore requests must override
        /// it.
        /// </summary>
        public virtual void RestoreProducts()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Replaces callbacks with empty delegates and clears the shared instance. After this,
        /// GetInstance creates a new, uninitialized manager.
        /// </summary>
        public virtual void Destroy()
        {
            NeutralizeEvents();

            instance = null;
        }

        #region IStoreListener Interface

        /// <summary>
        /// Called when Unity IAP is ready to make purchases.
        /// </summary>
        public virtual void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // The flags and the controller are set before any event fires, so handlers can already
            // call PurchaseProduct or GetAvailableProducts from inside initializeSuccessEvent.
            _initialized = true;
            _initializationInProgress = false;

            _storeController = controller;
            _storeExtensionProvider = extensions;

            _availableProducts = new List<StoreItemVO>();

            StoreItemVO storeItem;

            // Only products the store reports as available to purchase are listed. Both price and
            // formattedPrice get the localized price string, and itemID gets the store-specific
            // ID, not the definition ID.
            foreach (var product in controller.products.all)
            {
                if (!product.availableToPurchase)
                {
                    continue;
                }
                storeItem = new StoreItemVO();
                storeItem.price = product.metadata.localizedPriceString;
                storeItem.formattedPrice = product.metadata.localizedPriceString;
                storeItem.currencyCode = product.metadata.isoCurrencyCode;
                storeItem.itemID = product.definition.storeSpecificId;

                _availableProducts.Add(storeItem);
            }

            if (initializeSuccessEvent != null)
            {
                initializeSuccessEvent();
            }

            // Answers a query that GetAvailableProducts held during initialization.
            if (_availableProductsQueryInProgress)
            {
                _availableProductsQueryInProgress = false;
                if (availableProductsReceivedEvent != null)
                {
                    availableProductsReceivedEvent(_availableProducts);
                }
            }
        }

        /// <summary>
        /// Called when Unity IAP encounters an unrecoverable initialization error.
        /// 
        /// Note that this will not be called if Internet is unavailable; Unity IAP
        /// will attempt initialization until it becomes available.
        /// </summary>
        public virtual void OnInitializeFailed(InitializationFailureReason error)
        {
            string errorDescription = string.Empty;
            // PurchasingUnavailable maps to the device-payments message CANT_MAKE_PAYMENTS. Any
            // reason not listed gets the text "Reason unknown".
            switch (error)
            {
                case InitializationFailureReason.AppNotKnown:
                    errorDescription = Error.APP_NOT_KNOWN;
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    errorDescription = Error.NO_PRODUCTS_AVAILABLE;
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    errorDescription = Error.CANT_MAKE_PAYMENTS;
                    break;
                default:
                    errorDescription = "Reason unknown";
                    break;
            }
            DDebug.Log("IAPs failed\n" + errorDescription, LogTags.inAppPurchases);

            // Both flags become false again, so a later Initialize call starts over instead of
            // being ignored.
            _initializationInProgress = false;
            _initialized = false;

            if (initializeFailEvent != null)
            {
                initializeFailEvent(errorDescription);
            }

            // A held product query fails with the same description as the initialization.
            if (_availableProductsQueryInProgress)
            {
                _availableProductsQueryInProgress = false;
                if (availableProductsFailedEvent != null)
                {
                    availableProductsFailedEvent(errorDescription);
                }
            }
        }

        /// <summary>
        /// Called when a purchase completes.
        /// 
        /// May be called at any time after OnInitialized().
        /// </summary>
        public virtual PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            Product product = args.purchasedProduct;

            // Local validation is available for GooglePlay and Apple stores
            bool validPurchase = true;
            // The validator is built from the Google Play and Apple tangle data and the
            // application bundle identifier. Validate throws IAPSecurityException for a receipt
            // that fails the local check, and that exception marks the purchase invalid.
            var validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(UnityEngine.Purchasing.Security.GooglePlayTangle.Data(), UnityEngine.Purchasing.Security.AppleTangle.Data(), Application.bundleIdentifier);
            try
            {
                // On Google Play, result has a single product ID.
                // On Apple stores, receipts contain multiple products.
                var result = validator.Validate(product.receipt);
            }
            catch (UnityEngine.Purchasing.Security.IAPSecurityException)
            {
                Debug.Log("Invalid receipt, not unlocking content");
                validPurchase = false;
            }

            // A product ID that is not in the list passed to Initialize is also treated as
            // invalid, even when its receipt validated.
            if (!IsProductIDValid(product.definition.id))
            {
                validPurchase = false;
            }

            // The validity flag only chooses which event fires. ResolvePurchaseResults always
            // tells the store the purchase is Complete.
            return ResolvePurchaseResults(validPurchase, product);
        }

        /// <summary>
        /// Called when a purchase fails.
        /// </summary>
        public virtual void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // Each known PurchaseFailureReason maps to an Error text. Unknown and any unlisted
            // value get separate generic texts.
            string failReason = string.Empty;
            switch (failureReason)
            {
                case PurchaseFailureReason.PurchasingUnavailable:
                    failReason = Error.PURCHASING_UNAVAILABLE;
                    break;
                case PurchaseFailureReason.ExistingPurchasePending:
                    failReason = Error.ANOTERR_PURCHASE_PENDING;
                    break;
                case PurchaseFailureReason.ProductUnavailable:
                    failReason = Error.PRODUCT_NOT_AVAILABLE;
                    break;
                case PurchaseFailureReason.SignatureInvalid:
                    failReason = Error.IAP_VERIFICATION_ERROR;
                    break;
                case PurchaseFailureReason.UserCancelled:
                    failReason = Error.PURCHASE_CANCELED;
                    break;
                case PurchaseFailureReason.PaymentDeclined:
                    failReason = Error.PAYMENT_DECLINED;
                    break;
                case PurchaseFailureReason.Unknown:
                    failReason = "Purchase failed due to unknown reason";
                    break;
                default:
                    failReason = "Reason unknown";
                    break;
            }
            DDebug.LogWarning("Purchase fail with message: " + failReason, LogTags.inAppPurchases);

            // Clearing the flag here lets another PurchaseProduct call go through.
            _purchaseInProgress = false;

            // Recovers the caller's source and reason. If no pending entry matches, productVO is
            // null and the transaction data uses "undefined" for both.
            ProductVO productVO =  RemoveProductPendingPurchase(product.definition.id);

            if (this.purchaseFailedEvent != null)
            {
                purchaseFailedEvent(failReason, product.definition.id, BuildIAPTransactionData(product, productVO));
            }
        }
        #endregion StoreListener Interface

        #region Protected Methods

        /// <summary>
        /// Shared end point of ProcessPurchase, and virtual so subclasses can change how results
        /// are reported. It clears the in-progress flag and the pending entry for every outcome,
        /// valid or not.
        /// </summary>
        protected virtual PurchaseProcessingResult ResolvePurchaseResults(bool localValidationSuccess, Product purchasedProduct)
        {
            _purchaseInProgress = false;
            ProductVO productVO = RemoveProductPendingPurchase(purchasedProduct.definition.id);
            // A missing pending entry marks the purchase as one not requested through
            // PurchaseProduct in this session, so it is reported as restored.
            bool restored = productVO == null;

            IAPTransactionData iapTransactionData = BuildIAPTransactionData(purchasedProduct, productVO);

            if (localValidationSuccess)
            {
                if (restored)
                {
                    if (productRestoredEvent != null)
                    {
                        productRestoredEvent(purchasedProduct.definition.id, iapTransactionData);
                    }
                }
                else
                {
                    if (purchaseSuccessEvent != null)
                    {
                        purchaseSuccessEvent(purchasedProduct.definition.id, iapTransactionData);
                    }
                }
            }
            else
            {
                // A failed validation is reported through purchaseFailedEvent with
                // IAP_VERIFICATION_ERROR, whether the purchase was new or restored.
                if (purchaseFailedEvent != null)
                {
                    purchaseFailedEvent(IAPsManager.Error.IAP_VERIFICATION_ERROR, purchasedProduct.definition.id, iapTransactionData);
                }
            }

            // Return a flag indicating whether this product has completely been received, or if the application needs to be reminded of this purchase
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Starts a coroutine on the host that waits delay seconds and then invokes call. It
        /// returns the enumerator so KillDelayedCall can cancel the call before it runs.
        /// </summary>
        protected IEnumerator DelayedCall(float delay, Action call)
        {
            IEnumerator callCoroutine = DelayingCoroutine(delay, call);

            _coroutinesHost.StartCoroutine(callCoroutine);

            return callCoroutine;
        }

        /// <summary>
        /// The argument is captured when the call is scheduled and passed to call when the wait
        /// ends.
        /// </summary>
        protected IEnumerator DelayedCall<T>(float delay, Action<T> call, T param)
        {
            IEnumerator callCoroutine = DelayingCoroutine(delay, call, param);

            _coroutinesHost.StartCoroutine(callCoroutine);

            return callCoroutine;
        }

        /// <summary>
        /// Both arguments are captured when the call is scheduled and passed to call in the same
        /// order.
        /// </summary>
        protected IEnumerator DelayedCall<T1, T2>(float delay, Action<T1, T2> call, T1 param1, T2 param2)
        {
            IEnumerator callCoroutine = DelayingCoroutine(delay, call, param1, param2);

            _coroutinesHost.StartCoroutine(callCoroutine);

            return callCoroutine;
        }

        /// <summary>
        /// WaitForSeconds waits in scaled game time, so a time scale of 0 holds the callback back
        /// until time runs again.
        /// </summary>
        IEnumerator DelayingCoroutine(float delay, Action callback)
        {
            yield return new WaitForSeconds(delay);
            callback(); 
        }

        IEnumerator DelayingCoroutine<T>(float delay, Action<T> callback, T param)
        {
            yield return new WaitForSeconds(delay);
            callback(param);
        }

        IEnumerator DelayingCoroutine<T1, T2>(float delay, Action<T1, T2> callback, T1 param1, T2 param2)
        {
            yield return new WaitForSeconds(delay); 
            callback(param1, param2);
        }

        /// <summary>
        /// Must receive the same enumerator that DelayedCall returned. Stopping a different
        /// enumerator instance leaves the scheduled call running.
        /// </summary>
        protected void KillDelayedCall(IEnumerator routine)
        {
            _coroutinesHost.StopCoroutine(routine);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Uses empty delegates instead of null, so the callbacks reset here do nothing if they are
        /// invoked after Destroy.
        /// </summary>
        void NeutralizeEvents()
        {
            initializeSuccessEvent = delegate () { };
            initializeFailEvent = delegate (string result) { };
            availableProductsReceivedEvent = delegate (List<StoreItemVO> products) { };
            availableProductsFailedEvent = delegate (string error) { };
            restoreSuccessEvent = delegate () { };
            restoreFailedEvent = delegate (string error) { };
            purchaseSuccessEvent = delegate (string result, IAPTransactionData iapTransactionData) { };
            purchaseFailedEvent = delegate (string error, string productID, IAPTransactionData iapTransactionData) { };
        }

        /// <summary>
        /// Walks the list backward so removing entries does not skip any. Every entry whose itemID
        /// matches is removed. The one returned is the last found in the walk, which is the
        /// earliest added; the result is null when none match.
        /// </summary>
        protected ProductVO RemoveProductPendingPurchase(string productID)
        {
            ProductVO productVO = null;
            ProductVO removedProductVO = null;
            for (int i = _productsPendingPurchase.Count - 1; i >= 0; i--)
            {
                productVO = _productsPendingPurchase[i];
                if (productVO.itemID == productID)
                {
                    _productsPendingPurchase.Remove(productVO);
                    removedProductVO = productVO;
                }
            }
            return removedProductVO;
        }

        /// <summary>
        /// Linear search with exact, case-sensitive string comparison against each itemID in the
        /// list given to Initialize.
        /// </summary>
        protected bool IsProductIDValid(string id)
        {
            foreach (ProductVO productVO in _productsIDs)
            {
                if (productVO.itemID == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null productVO gives "undefined" for source and reason. A null product leaves the
        /// transaction ID, receipt and signature at their initial values. A product without a
        /// receipt gets "undefined" for both the receipt and the signature.
        /// </summary>
        protected IAPTransactionData BuildIAPTransactionData(Product product = null,
                                                             ProductVO productVO = null)
        {
            IAPTransactionData iapTransactionData = new IAPTransactionData(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            iapTransactionData.transactionSource = productVO != null ? productVO.transactionSource : "undefined";
            iapTransactionData.transactionReason = productVO != null ? productVO.transactionReason : "undefined";
            if (product != null)
            {
                iapTransactionData.transactionID = product.transactionID;

                // The receipt is parsed through the virtual hooks, so what ends up in the receipt
                // and signature depends on the subclass.
                if (product.hasReceipt && !string.IsNullOrEmpty(product.receipt))
                {
                    iapTransactionData.receipt = GetReceiptForDDNA(product.receipt);
                    iapTransactionData.receiptSignature = GetReceiptSignature(product.receipt);
                }
                else
                {
                    iapTransactionData.receipt = "undefined";
                    iapTransactionData.receiptSignature = "undefined";
                }
            }
            return iapTransactionData;
        }

        /// <summary>
        /// The base version returns an empty string. Subclasses override it to pull the signature
        /// out of the receipt JSON.
        /// </summary>
        protected virtual string GetReceiptSignature(string json)
        {
            string signature = string.Empty;

            return signature;
        }

        /// <summary>
        /// The base version returns an empty string. Subclasses override it to pull the purchase
        /// data out of the receipt JSON.
        /// </summary>
        protected virtual string GetReceiptForDDNA(string json)
        {
            string receiptData = string.Empty;

            return receiptData;
        }
        #endregion
    }
}
