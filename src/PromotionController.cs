/*
 * Drives a menu widget that shows either the current timed promotion, with its name, discount
 * badge, icon or weapon preview and countdown, or a free-currency group whose click plays a
 * rewarded advert. While enabled it listens for promotions being added or cleared; until the
 * product list is available it shows the free group and waits for the list before showing the
 * first current promotion. The click handler is swapped between ShowPromoGoods and
 * ShowAdvertToGetEagles whenever the shown group changes. When a promotion's countdown ends, the
 * promotion is cleared through PeriodicalPromotions and the free group returns.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections;
using UnityEngine.U2D;
using System;
using Action = System.Action;

public class PromotionController : MonoBehaviour
{
	/// <summary>
	/// Hard currency granted per rewarded advert; it is cast to int when added, so a fractional
	/// value would be truncated.
	/// </summary>
	public const float EAGLES_FOR_ADVERT = 1;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it refers to the most recently awakened instance.
	/// </summary>
	public static PromotionController Instance;

	[SerializeField]
	private Action onClick;

	[SerializeField]
	private GameObject _FreeCurrencyGroup;

	[SerializeField]
	private GameObject _PromoGroup;

	[SerializeField]
	private UILabelExt promotionName;
	[SerializeField]
	private UILabelExt promotionTimeLeft;
	[SerializeField]
	private PromoTimer promoTimer;

	[SerializeField]
	private GameObject _BadgeGroup;
	[SerializeField]
	private UILabelExt _BadgeLabel;

	[SerializeField]
	private GameObject _PromoMainIcon;


	/// <summary>
	/// Promotion currently on display, or null while the free group is shown; OnPromoCleared
	/// compares its ID with the cleared promotion.
	/// </summary>
	private TimePromotionData _currPromoData;

	private UISprite _promoIconSprite;
	private UITexture _promoIconTexture;
	/// <summary>
	/// Starting position of the icon sprite, used by PositionMainIcon as the base for its offsets.
	/// </summary>
	private Vector3 _mainIconDefaultPos;

	void Awake()
	{
		Instance = this;
		_promoIconSprite = _PromoMainIcon.GetComponent<UISprite>();
		_promoIconTexture = _PromoMainIcon.GetComponent<UITexture>();
		_mainIconDefaultPos = _promoIconSprite.transform.localPosition;
	}


	public void OnEnable()
	{
		Evt<TimePromotionData>.Register("PeriodicalPromotions.IAP_PROMO_CLEARED", OnPromoCleared);
		Evt<TimePromotionData>.Register("PeriodicalPromotions.NEW_PROMO_ADDED", OnPromoAdded);

		// With products already received, the first current promotion is shown at once, or the
		// free group if there is none.
		if (PMPurchaseController.AvailableProductsReceived)
		{
			var promos = PeriodicalPromotions.GetCurrPromos();
			if (promos.Count > 0)
			{
				SetPromo(promos[0]);
			}
			else
			{
				SetFreeEagles();
			}
		}
		else
		{
			// Otherwise the free group is shown now, and the first promotion follows once the
			// product list arrives.
			Evt<System.Collections.Generic.List<PMProductInfo>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
			if (PMPurchaseController.Instance)
			{
				PMPurchaseController.Instance.RequestAvailableProducts();
			}
			SetFreeEagles();
		}
	}

	private void OnAvailableProductsReceived(System.Collections.Generic.List<PMProductInfo> products)
	{
		// Unregisters itself so only the first product list is handled; with no current promotions
		// the free group stays.
		Evt<System.Collections.Generic.List<PMProductInfo>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
		var promos = PeriodicalPromotions.GetCurrPromos();
		if (promos.Count > 0)
		{
			SetPromo(promos[0]);
		}
	}

	public void OnDisable()
	{
		promoTimer.KillTimer();
		Evt<TimePromotionData>.Unregister("PeriodicalPromotions.IAP_PROMO_CLEARED", OnPromoCleared);
		Evt<TimePromotionData>.Unregister("PeriodicalPromotions.NEW_PROMO_ADDED", OnPromoAdded);
		Evt<System.Collections.Generic.List<PMProductInfo>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
	}

	private void OnPromoAdded(TimePromotionData promo){
		if (promo == null)
			return;
		SetPromo(promo);
	}

	private void OnPromoCleared(TimePromotionData promo)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so an
		// event arriving after destruction is ignored.
		if (this == null)
			return;
		if (_currPromoData == null)
		{
			return;
		}
		// Only clearing the promotion on display changes the widget; it is replaced by the next
		// current promotion or by the free group.
		if (_currPromoData.ID == promo.ID)
		{
			promoTimer.KillTimer();
			var promos = PeriodicalPromotions.GetCurrPromos();
			if (promos.Count > 0)
			{
				SetPromo(promos[0]);
			}
			else
			{
				_currPromoData = null;
				SetFreeEagles();
			}
		}
	}

	public void OnDestroy()
	{
		Instance = null;
	}

	void OnClick(){
		if (onClick != null)
			onClick();
	}

	private void SetPromo(TimePromotionData data)
	{
		// IAP promotions need the store's product info; if the product is unavailable the method
		// returns without touching the display.
		if (data.IsIAPPromo())
		{
			PMProductInfo iapInfo = PMPurchaseController.Instance.GetProductInfoForID(data.promoIAP_ID);
			if (iapInfo != null)
			{
				if (iapInfo.available)
				{
					if (data.IsDiscount())
					{
						// The badge shows the base price divided by the product's price as a
						// truncated percentage: base 10 and product 8 give 1.25 × 100, shown as
						// "125%".
						SetBadge(true, ((int)(((float)data.baseTradableGoods.Price.Value / iapInfo.TradableGoods.Price.Value) * 100)).ToString() + "%");
					}
					else {
						SetBadge(false);
					}
				}
				else {
					return;
				}
				// The promotion's own goods are tried first; if they yield no icon, the product's
				// custom icon path is used.
				if (!DisplayPromoMainIcon(goods: data.promoTradableGoods.Goods))
				{
					DisplayPromoMainIcon(iapInfo.TradableGoods.Goods.CustomIconPath);
				}
			}
			else {
				DDebug.LogError("Request to promote product that doesnt exist");
				// An unknown product leaves any promotion already on display in place; only an
				// empty widget switches to the free group.
				if (_currPromoData == null)
				{
					SetFreeEagles();
				}
				return;
			}
		} else {
			if (data.IsDiscount())
			{
				SetBadge(true, ((int)(((float)data.baseTradableGoods.Price.Value / data.promoTradableGoods.Price.Value) * 100)).ToString() + "%");
			}
			else {
				SetBadge(false);
			}
			DisplayPromoMainIcon(goods: data.promoTradableGoods.Goods);
		}
		//display promo
		_PromoGroup.SetActive(true);
		_FreeCurrencyGroup.SetActive(false);
		promotionName.text = data.promoTradableGoods.GoodsName.ToUpper();
		onClick = ShowPromoGoods;
		_currPromoData = data;
		// The old countdown is stopped before the new one starts. The finish callback reads
		// _currPromoData when it fires, so it clears whichever promotion is current at that
		// moment.
		promoTimer.KillTimer();
		promoTimer.SetTimer(data.startTime, data.durationSecs, promotionTimeLeft, PromoTimer.DisplayMode.digital, () =>
		{
			PeriodicalPromotions.ClearPromo(_currPromoData);
			SetFreeEagles();
		});
	}

	/// <summary>
	/// Picks an icon name in this order: the explicit iconPath; else the first skin's texture,
	/// paired with the first WeaponItem among the gears for a 3D preview; else the first WeaponItem
	/// gear's first available skin. Returns false and hides the icon when no name is found.
	/// </summary>
	private bool DisplayPromoMainIcon(string iconPath = "", VirtualGoodsPack goods = null)
	{
		WeaponSkin pureSkin = null;
		WeaponItem pureWeapon = null;
		if (string.IsNullOrEmpty(iconPath) && goods == null)
		{
			_PromoMainIcon.SetActive(false);
			return false;
		}
		_PromoMainIcon.SetActive(true);
		if (string.IsNullOrEmpty(iconPath))
		{
			if (goods.Skins.Length > 0)
			{
				iconPath = goods.Skins[0].iconTextureName;
				pureSkin = goods.Skins[0];

				if (goods.Gears.Length > 0)
				{
					for (int i = 0; i < goods.Gears.Length; i++)
					{
						if (goods.Gears[i] is WeaponItem)
						{
							pureWeapon = (WeaponItem)goods.Gears[i];
							break;
						}
					}
				}
			} else if (goods.Gears.Length > 0)
			{
				for (int i = 0; i < goods.Gears.Length; i++)
				{
					if (goods.Gears[i] is WeaponItem)
					{
						// availableSkins[0] is read without a length check, so a weapon gear
						// reaching this line needs at least one skin.
						iconPath = ((WeaponItem)goods.Gears[i]).availableSkins[0].iconTextureName;
						pureWeapon = (WeaponItem)goods.Gears[i];
						pureSkin = pureWeapon.availableSkins[0];
						break;
					}
				}
			}
		}
		if (string.IsNullOrEmpty(iconPath))
		{
			_PromoMainIcon.SetActive(false);
			return false;
		}
		int maxWidth = 240;
		int maxHeight = 125;
		_promoIconSprite.spriteName = iconPath;
		AutoAtlas atlas = _PromoMainIcon.GetComponent<AutoAtlas>();
		// When AutoAtlas.Refresh returns true the sprite is shown and sized; otherwise the sprite
		// is hidden and the texture is shown at the sprite's depth.
		if (atlas.Refresh())
		{
			_promoIconSprite.enabled = true;
			_promoIconSprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			// The sprite is made pixel perfect, then set to 240 wide keeping its aspect ratio, and
			// shrunk by height if it exceeds 125: a 480×300 sprite becomes 240×150, then 200×125.
			_promoIconSprite.MakePixelPerfect();
			_promoIconSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
			_promoIconSprite.width = maxWidth;
			if (_promoIconSprite.height > maxHeight)
			{
				_promoIconSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
				_promoIconSprite.height = maxHeight;
			}
			_promoIconTexture.enabled = false;

			// With a weapon found, a preview is created on the icon object; otherwise any preview
			// already there is destroyed.
			if (pureWeapon != null)
			{
				GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(_PromoMainIcon.gameObject, pureWeapon, 1.3f, WeaponPreviewType.PurseUpgradePreview, pureSkin, 13);
			}
			else {
				GunPrefabLoaderToMenuScript.instance.DestroyWeaponHere(_PromoMainIcon.gameObject);
			}

			_PromoMainIcon.transform.localPosition = new Vector3(-15, 0,0);
		}
		else {
			_promoIconSprite.enabled = false;
			_promoIconTexture.enabled = true;
			_promoIconTexture.depth = _promoIconSprite.depth;
			_promoIconTexture.alpha = 1;

			Debug.Log("SPECJALPOROMO " + pureWeapon);
			if (pureWeapon != null)
			{
				GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(_PromoMainIcon.gameObject, pureWeapon, 1.3f, WeaponPreviewType.PurseUpgradePreview, pureSkin, 7);
			}
			else {
				GunPrefabLoaderToMenuScript.instance.DestroyWeaponHere(_PromoMainIcon.gameObject);
			}

			_PromoMainIcon.transform.localPosition = new Vector3(-15, 0, 0);
		}
		return true;
	}

	private IEnumerator AnimateGameObject(GameObject obj)
	{
		// Shrinks the object to a quarter, then grows it by 4% per fixed update until its scale
		// magnitude reaches the original, about 36 steps since 1.04^36 ≈ 4.1, and finally snaps it
		// to the exact original scale.
		var startScale = obj.transform.localScale;
		obj.transform.localScale = obj.transform.localScale / 4f;
		while (obj.transform.localScale.magnitude < startScale.magnitude)
		{
			obj.transform.localScale *= 1.04f;
			yield return new WaitForFixedUpdate();
		}
		obj.transform.localScale = startScale;
	}

	/// <summary>
	/// Resets the sprite to its default position and, for an icon narrower than maxWidth, offsets
	/// the texture. With the badge visible, icons wider than half maxWidth are right-aligned, and
	/// narrower ones move by the 60-unit badge width unless that overflows. Without the badge the
	/// icon is centered. For maxWidth 240 and width 100 the shift is +60 with the badge and +70
	/// without.
	/// </summary>
	void PositionMainIcon(int maxWidth, float currWidth)
	{
		_promoIconSprite.transform.localPosition = _mainIconDefaultPos;
		if (currWidth < maxWidth)
		{
			var newPos = _mainIconDefaultPos;
			if (_BadgeGroup.activeSelf)
			{
				int badgeWidth = 60;
				if (currWidth > maxWidth * 0.5f)
				{
					newPos.x += maxWidth - currWidth;
				} else
				{
					if (currWidth + badgeWidth > maxWidth)
					{
						newPos.x += maxWidth - currWidth;
					} else {
						newPos.x += badgeWidth;
					}
				}
			}
			else {
				newPos.x += ((maxWidth - currWidth)*0.5f);
			}
			_promoIconTexture.transform.localPosition = newPos;
		}
	}

	void SetBadge(bool visible, string text="")
	{
		_BadgeGroup.SetActive(visible);
		if (visible)
			_BadgeLabel.text = text;
	}

	/// <summary>
	/// Shows the free-currency group and makes a click play a rewarded advert.
	/// </summary>
	void SetFreeEagles()
	{
		_PromoGroup.SetActive(false);
		_FreeCurrencyGroup.SetActive(true);
		onClick = ShowAdvertToGetEagles;
	}

	void ShowPacks(){
		UIMap.Show("packs");
	}

	void ShowPromoGoods(){
		ShowPacks();
	}

	void ShowAdvertToGetEagles(){
		// Without an Adverts instance, the no-advert popup is shown directly.
		if (MonoSingleton<Adverts>.instance == null)
		{
			OnRewardedAddsNotAvailable();
			return;
		}

		// The advert's three callbacks handle reward, close and failure; close and failure both
		// return the widget to the free group, and failure also shows the no-advert popup.
		PopupLoader.PopupDelegate<AdvertPopup> advertPopup = delegate (AdvertPopup advert) {
			advert.Show(Adverts.Type.rewarded,"YOUR_REWARDED_AD_UNIT_ID",
					() =>
					{
						{
							// On reward the int-cast amount is added to hard currency, an
							// analytics bonus event is dispatched and the reward popup is shown.
							UserPreferences.HardCurrency += (int)EAGLES_FOR_ADVERT;
							Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "eaglesForVideoBonus", 0, (int)EAGLES_FOR_ADVERT);
							OnRewardGranted();
						}
					}, () =>
					{
						//on closed
						SetFreeEagles();
					}, () =>
					{
						//on failed
						OnRewardedAddsNotAvailable();
						SetFreeEagles();
					}, true);
		};

		PopupLoader.Instance.GetPopup(advertPopup, null);
	}

	void OnRewardGranted(){
		PopupLoader.PopupDelegate<ConfirmMonit> errorPopup = delegate(ConfirmMonit confirmMonit)
		{
			// The reward text is formatted with EAGLES_FOR_ADVERT.ToString(), so a value of 1 is
			// inserted as "1".
			confirmMonit.Show(Localization.Get("VideoAdPopupHeader"), string.Format(Localization.Get("VideoAdPopupRewardEagles"), EAGLES_FOR_ADVERT.ToString()), true);
		};

		PopupLoader.Instance.GetPopup(errorPopup, null);
	}

	void OnRewardedAddsNotAvailable()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> errorPopup = delegate (ConfirmMonit confirmMonit){
			confirmMonit.Show(Localization.Get("VideoAdPopupHeader"), Localization.Get("VideoAdPopupNoAd"), true);
		};

		PopupLoader.Instance.GetPopup(errorPopup, null);
	}

	void OnFailToReward()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> errorPopup = delegate (ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(Localization.Get("VideoAdPopupHeader"), Localization.Get("VideoAdPopupNoReward"), true);
		};

		PopupLoader.Instance.GetPopup(errorPopup, null);
	}
}
