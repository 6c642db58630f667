using System;
using System.Collections.Generic;
using UnityEngine;
using Galnovia;
using Galnovia.IAPs;
using Galnovia.Interfaces;

/// <summary>
/// Store front of the in-app products. The products are defined in the inspector (one PMProductInfo
/// each); the controller hands their IDs to the platform IAPsManager, marks them available with the
/// store's prices, delivers the goods of a paid or restored product and turns the manager's
/// callbacks into the PMPurchaseController.* events. It hosts the manager's coroutines.
/// </summary>
public class PMPurchaseController : MonoBehaviour, ICoroutable
{
	public const string AVAILABLE_PRODUCTS_RECEIVED = "PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED";
	public const string AVAILABLE_PRODUCTS_FAILED = "PMPurchaseController.AVAILABLE_PRODUCTS_FAILED";
	public const string PURCHASE_SUCCESS = "PMPurchaseController.PURCHASE_SUCCESS";
	public const string PURCHASE_FAILED = "PMPurchaseController.PURCHASE_FAILED";
	public const string PRODUCT_RESTORED = "PMPurchaseController.PRODUCT_RESTORED";
	public const string RESTORE_SUCCESS = "PMPurchaseController.RESTORE_SUCCESS";
	public const string RESTORE_FAILED = "PMPurchaseController.RESTORE_FAILED";

	/// <summary>
	/// Store tabs. The first value is the default tab, which lists the weapon packs and the
	/// virtual-currency promotions; All marks the wallet product shown on every tab.
	/// </summary>
	public enum TabType
	{
		Weapons = 0,
		Coins,
		Boosts,
		All
	}

	public static PMPurchaseController Instance { get; private set; }

	/// <summary>
	/// True once the store has answered with its product list; products missing from that answer
	/// are then marked unavailable.
	/// </summary>
	public static bool AvailableProductsReceived { get; private set; }

	[SerializeField]
	private List<PMProductInfo> products = new List<PMProductInfo>();

	private IAPsManager _iapsManager;
	private List<ProductVO> _productVOs;

	public static string TabType2String(TabType tabType)
	{
		switch (tabType)
		{
			case TabType.Coins:
				return "coins";
			case TabType.Boosts:
				return "boosts";
			case TabType.All:
				return "all";
			default:
				return "weapons";
		}
	}

	#region Unity Events

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// The store is started here rather than in Awake, so the inspector list is filled first. Any
	/// earlier request starts it too.
	/// </summary>
	private void Start()
	{
		InitializeStore();
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			AvailableProductsReceived = false;
			if (_iapsManager != null)
			{
				_iapsManager.Destroy();
				_iapsManager = null;
			}
		}
	}

	#endregion

	#region API

	public IEnumerable<PMProductInfo> GetAllDefinedProducts()
	{
		return products;
	}

	/// <summary>
	/// Returns null when no defined product has this ID.
	/// </summary>
	public PMProductInfo GetProductInfoForID(string productID)
	{
		if (string.IsNullOrEmpty(productID))
		{
			return null;
		}
		for (int i = 0; i < products.Count; i++)
		{
			if (products[i] != null && products[i].productID == productID)
			{
				return products[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Answers with AVAILABLE_PRODUCTS_RECEIVED or AVAILABLE_PRODUCTS_FAILED. A store that failed to
	/// start is started again first.
	/// </summary>
	public void RequestAvailableProducts()
	{
		InitializeStore();
		_iapsManager.GetAvailableProducts();
	}

	/// <summary>
	/// The view and the reason travel with the transaction as its source and reason. The result
	/// arrives as PURCHASE_SUCCESS or PURCHASE_FAILED.
	/// </summary>
	public void PurchaseProduct(PMProductInfo product, string view, string reason = "")
	{
		InitializeStore();

		if (product == null || GetProductInfoForID(product.productID) == null)
		{
			DDebug.LogError("Attempt to purchase a product that is not defined in the store", LogTags.inAppPurchases);
			Evt<string, string, IAPTransactionData>.Dispatch(PURCHASE_FAILED, IAPsManager.Error.PRODUCT_NOT_AVAILABLE,
				product != null ? product.productID : string.Empty, new IAPTransactionData(view, reason));
			return;
		}

		DDebug.Log("Purchase " + product.productID + " from " + view + " (" + reason + ")", LogTags.inAppPurchases);
		_iapsManager.PurchaseProduct(product.productID, product.consumable, view, reason);
	}

	/// <summary>
	/// Answers with RESTORE_SUCCESS or RESTORE_FAILED; each restored product comes as
	/// PRODUCT_RESTORED.
	/// </summary>
	public void RestorePurchases()
	{
		InitializeStore();
		try
		{
			_iapsManager.RestoreProducts();
		}
		catch (NotSupportedException)
		{
			OnRestoreFailed("Restoring purchases is not supported on this platform");
		}
	}

	#endregion

	#region Store

	private void InitializeStore()
	{
		if (_iapsManager == null)
		{
			_productVOs = new List<ProductVO>();
			for (int i = 0; i < products.Count; i++)
			{
				PMProductInfo product = products[i];
				if (product == null || string.IsNullOrEmpty(product.productID))
				{
					continue;
				}
				// Values changed remotely (GAME_CONFIG) and saved earlier are applied to the goods.
				if (product.TradableGoods != null && product.TradableGoods.Goods != null)
				{
					product.LoadSavedGoodsConfig();
				}
				_productVOs.Add(new ProductVO(product.productID, product.consumable));
			}

			_iapsManager = Application.isEditor ? IAPsManagerEditor.GetInstance() : IAPsManagerAndroid.GetInstance();
			_iapsManager.availableProductsReceivedEvent = OnAvailableProductsReceived;
			_iapsManager.availableProductsFailedEvent = OnAvailableProductsFailed;
			_iapsManager.purchaseSuccessEvent = OnPurchaseSuccess;
			_iapsManager.purchaseFailedEvent = OnPurchaseFailed;
			_iapsManager.productRestoredEvent = OnProductRestored;
			_iapsManager.restoreSuccessEvent = OnRestoreSuccess;
			_iapsManager.restoreFailedEvent = OnRestoreFailed;
			_iapsManager.initializeFailEvent = OnInitializeFailed;
		}

		// Initialize is a no-op while it runs; after a failure it starts over.
		if (!_iapsManager.IsInitialized)
		{
			_iapsManager.Initialize(this, _productVOs);
		}
	}

	private void OnInitializeFailed(string reason)
	{
		DDebug.LogWarning("Store initialization failed: " + reason, LogTags.inAppPurchases);
	}

	private void OnAvailableProductsReceived(List<StoreItemVO> storeItems)
	{
		List<PMProductInfo> availableProducts = new List<PMProductInfo>();
		for (int i = 0; i < products.Count; i++)
		{
			PMProductInfo product = products[i];
			if (product == null)
			{
				continue;
			}
			StoreItemVO storeItem = null;
			if (storeItems != null)
			{
				storeItem = storeItems.Find(x => x.itemID == product.productID);
			}
			product.available = storeItem != null;
			if (storeItem != null)
			{
				if (product.TradableGoods != null && product.TradableGoods.Price != null)
				{
					product.FillWithProduct(storeItem);
				}
				availableProducts.Add(product);
			}
		}

		AvailableProductsReceived = true;
		Evt<List<PMProductInfo>>.Dispatch(AVAILABLE_PRODUCTS_RECEIVED, availableProducts);
	}

	private void OnAvailableProductsFailed(string reason)
	{
		Evt<string>.Dispatch(AVAILABLE_PRODUCTS_FAILED, reason);
	}

	private void OnPurchaseSuccess(string productID, IAPTransactionData transactionData)
	{
		PMProductInfo product = GetProductInfoForID(productID);
		if (product == null)
		{
			DDebug.LogError("Purchased product " + productID + " is not defined in the store", LogTags.inAppPurchases);
			Evt<string, string, IAPTransactionData>.Dispatch(PURCHASE_FAILED, IAPsManager.Error.PRODUCT_NOT_AVAILABLE, productID, transactionData);
			return;
		}

		PersistentDataAccessors.AbsorbBoughtProduct(product);
		Evt<PMProductInfo, IAPTransactionData>.Dispatch(PURCHASE_SUCCESS, product, transactionData);
	}

	private void OnPurchaseFailed(string reason, string productID, IAPTransactionData transactionData)
	{
		Evt<string, string, IAPTransactionData>.Dispatch(PURCHASE_FAILED, reason, productID, transactionData);
	}

	/// <summary>
	/// A delivered purchase nobody asked for in this run. A non-consumable already delivered before
	/// is not delivered twice.
	/// </summary>
	private void OnProductRestored(string productID, IAPTransactionData transactionData)
	{
		PMProductInfo product = GetProductInfoForID(productID);
		if (product == null)
		{
			DDebug.LogError("Restored product " + productID + " is not defined in the store", LogTags.inAppPurchases);
			return;
		}

		bool alreadyOwned = !product.consumable && PersistentData.GetBool(product.productID, false, PersistentData.StartTrackMode.notEncrypted);
		if (!alreadyOwned)
		{
			PersistentDataAccessors.AbsorbBoughtProduct(product);
		}
		Evt<PMProductInfo, IAPTransactionData>.Dispatch(PRODUCT_RESTORED, product, transactionData);
	}

	private void OnRestoreSuccess()
	{
		Evt.Dispatch(RESTORE_SUCCESS);
	}

	private void OnRestoreFailed(string reason)
	{
		Evt<string>.Dispatch(RESTORE_FAILED, reason);
	}

	#endregion
}
