/*
 * Simulates a store without Unity IAP. Initialize and PurchaseProduct contact no store; they
 * schedule delayed callbacks on the coroutine host, so the same events fire after a fixed wait.
 * Initialization always succeeds and fills the product list with made-up prices. Every accepted
 * purchase succeeds with sample transaction data. The flags and the pending list follow the base
 * class rules, so callers see the same refusals and held product queries.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;


using Galnovia.IAPs;
using Galnovia.Interfaces;


namespace Galnovia.IAPs
{
    public class IAPsManagerEditor : IAPsManager
    {
        private const bool IS_INITIALIZE_SUCCESSFUL = true;
        private const bool IS_PURCHASE_SUCCESSFUL = true;
        private const bool IS_AVAILABLE_PRODUCTS_QUERY_SUCCESSFUL = true;
        /// <summary>
        /// Delays in seconds passed to DelayedCall.
        /// </summary>
        private const float INITIALIZATION_DELAY = 2f;
        private const float GET_PURCHASED_PRODUCTS_DELAY = 2f;
        private const float PURCHASE_DELAY = 2.0f;

        private IAPsManagerEditor() : base()
        {
        }

        /// <summary>
        /// Uses the same shared field as the other subclasses, so whichever subclass is created
        /// first is the one returned.
        /// </summary>
        public static IAPsManager GetInstance()
        {
            if (instance == null)
            {
                instance = new IAPsManagerEditor();
            }

            return instance;
        }

        #region Public Methods

        public override bool Initialize(ICoroutable coroutinesHost, List<ProductVO> products)
        {
            if (_initializationInProgress)
            {
                return true;
            }

            if (_initialized)
            {
                DDebug.LogError("Attapmt to initialize IAPs that have already been initialized", LogTags.inAppPurchases);
                return true;
            }

            DDebug.LogWarning("Purchases on this platform aren't supported. Script will use fake data to simulate some behaviors.", LogTags.inAppPurchases);

            _coroutinesHost = coroutinesHost;

            _productsIDs = products;

            _productsPendingPurchase = new List<ProductVO>();

            _initializationInProgress = true;

            // After INITIALIZATION_DELAY, completes initialization the same way OnInitialized
            // does, including answering a product query held during the wait. It needs a non-null
            // coroutine host.
            DelayedCall(INITIALIZATION_DELAY,
                delegate ()
                {
                    _initializationInProgress = false;
                    _initialized = true;
                    GenerateAvailableProducts();

                    if (initializeSuccessEvent != null)
                    {
                        initializeSuccessEvent();
                    }

                    if (_availableProductsQueryInProgress)
                    {
                        _availableProductsQueryInProgress = false;
                        if (availableProductsReceivedEvent != null)
                        {
                            availableProductsReceivedEvent(_availableProducts);
                        }
                    }
                }
            );

            return true;
        }

        public override bool PurchaseProduct(string productID, bool consume = true, string transactionSource = "", string transactionReason = "")
        {
            if (!_initialized)
            {
                DDebug.LogError("Attempt to purchase: " + productID + " while IAPs not yet initialized", LogTags.inAppPurchases);
                if (purchaseFailedEvent!= null)
                {
                    purchaseFailedEvent("Can't purchase any products. IAPs not initialized yet.", productID, new IAPTransactionData(transactionSource, transactionReason,
                                                                                               string.Empty, string.Empty, string.Empty));
                }

                return false;
            }

            if (_purchaseInProgress)
            {
                DDebug.LogWarning("Attempt to purchase: " + productID + " when another purchase is in progress", LogTags.inAppPurchases);
                if (purchaseFailedEvent != null)
                {
                    purchaseFailedEvent("You need to wait till another purchase finish.", productID, new IAPTransactionData(transactionSource, transactionReason, 
                                                                                                          string.Empty, string.Empty, string.Empty));
                }

                return false;
            }

            // The pending entry stores empty source and reason. The success callback takes them
            // from the captured method parameters instead.
            _productsPendingPurchase.Add(new ProductVO(productID, consume, string.Empty, string.Empty));

            _purchaseInProgress = true;

            // After PURCHASE_DELAY, clears the flag and the pending entry and reports success.
            // This path skips ProcessPurchase, so no validation or restore detection happens.
            DelayedCall(PURCHASE_DELAY,
                delegate ()
                {
                    _purchaseInProgress = false;
                    RemoveProductPendingPurchase(productID);

                    if (purchaseSuccessEvent != null)
                    {
                        // Fixed sample values stand in for the transaction ID, receipt and
                        // signature.
                        purchaseSuccessEvent(productID, new IAPTransactionData(transactionSource, transactionReason,
                                                                               "sampleTransactionID","sampleReceipt", "sampleSignature"));
                    }

                }
            );

            return true;
        }

        /// <summary>
        /// Uses the same checks as the base version. Once initialized it never reports failure,
        /// because GenerateAvailableProducts always sets the list before _initialized is read.
        /// </summary>
        public override bool GetAvailableProducts()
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

            if (_availableProductsQueryInProgress)
            {
                return true;
            }

            if (_initializationInProgress)
            {
                _availableProductsQueryInProgress = true;
                return true;
            }

            if (_availableProducts != null)
            {
                if (availableProductsReceivedEvent != null)
                {
                    availableProductsReceivedEvent(_availableProducts);
                }
            }
            return true;
        }
        #endregion;
        #region Private Methodsl

        /// <summary>
        /// Prices follow each product's position in the list: the third product gets price "3" and
        /// formattedPrice "3.x", all in USD with "$". itemID copies the definition ID, not a
        /// store-specific one.
        /// </summary>
        private void GenerateAvailableProducts()
        {
            _availableProducts = new List<StoreItemVO>();

            StoreItemVO product;
            int x = 0;
            foreach (ProductVO productID in _productsIDs)
            {
                x++;
                product = new StoreItemVO();
                product.price = x.ToString();
                product.formattedPrice = x.ToString() + ".x";
                product.currencyCode = "USD";
                product.currencySymbol = "$";
                product.itemID = productID.itemID;
                _availableProducts.Add(product);
            }
        }
        #endregion
    }
}
