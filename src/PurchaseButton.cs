/*
 * Lays out one store-pack button from a TradableGoods. It fills the title, a price or a
 * special-offer price pair, and up to three info rows (hard currency, soft currency, gear). It
 * also sets matching currency icons and either a 2D icon or a 3D weapon preview. The visible rows
 * are collected in order, and their count chooses the icon layout and how the info widget is sized
 * and anchored. Special-offer and best-value badges appear when the goods carry that text.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class PurchaseButton : PurchaseButtonBase
{
	/// <summary>
	/// Sprite names for the currency icons; smallIcon takes whichever currency row was filled last.
	/// </summary>
	private const string HARD_ICON_PATH	= "Pile_of_Eagles";
	private const string SOFT_ICON_PATH = "Handfull_of_Coins";


	public CurrencyIcon currencyIcon;
	public Transform decorationContainer;

	public GameObject speciallOfer;
	public GameObject bestValue;

	public UIWidget mainWidget;
	public UISprite mainIcon;
	public UISprite softIcon;
	public UISprite hardIcon;
	public UISprite smallIcon;
	public BackgroundView background;
	public UILabel titleLabel;
	public UILabel softLabel;
	public UILabel hardLabel;
	public UILabel itemNameLabel;
	
	public UILabel priceLabel;
	public UILabel oldPrice;
	public UILabel newPrice;
	public UIWidget infoLabelsWidget;

	public UIPanel mainPanel;

	public override void Awake ()
	{
		base.Awake ();
		// Default price text until SetTradableGoods sets a real one.
		priceLabel.text = (Localization.Get("buy"));
	}

	public override void SetTradableGoods(int buttonID, TradableGoods tradableGoods)
	{
		_buttonID = buttonID;

		List<UILabel> infoLabels = new List<UILabel>();

		UIRect.AnchorPoint bottomAnchorHard = hardLabel.bottomAnchor;
		UIRect.AnchorPoint bottomAnchorSoft = softLabel.bottomAnchor;

		UIRect.AnchorPoint thisAnchor = new UIRect.AnchorPoint ();
		UIRect.AnchorPoint widgetLeftAnchor = new UIRect.AnchorPoint ();
		UIRect.AnchorPoint widgetRightAnchor = new UIRect.AnchorPoint ();

		titleLabel.text = tradableGoods.Goods.PackName;

		
		// A formatted price of exactly BUY means no real price is known, so only the plain
		// localized buy text shows.
		if(tradableGoods.Price.FormattedStringValue == "BUY")
		{
			priceLabel.text = (Localization.Get("buy"));
			newPrice.gameObject.SetActive(false);
			oldPrice.gameObject.SetActive(false);
		}
		else if(!string.IsNullOrEmpty(tradableGoods.Goods.SpecialOffer))
		{
			priceLabel.gameObject.SetActive(false);
			newPrice.text = tradableGoods.Price.FormattedStringValue;
			// The struck-out old price comes from the gear count. Gears.Length / 5 is integer
			// division, so 10 gears give 2*4-0.01 = 7.99, and fewer than 5 gears give -0.01.
			oldPrice.text = ((((tradableGoods.Goods.Gears.Length)/(5))*4)-0.01).ToString();
		}
		else
		{
			priceLabel.text = tradableGoods.Price.FormattedStringValue;
			newPrice.gameObject.SetActive(false);
			oldPrice.gameObject.SetActive(false);
		}

		int widgetWidth = 0;

		// Missing hard currency hides its row and hands its bottom anchor to the soft row, which
		// moves into the freed slot; the gear row inherits the soft row's anchor the same way
		// below.
		if(tradableGoods.Goods.HardCurrency <= 0)
		{
			hardLabel.gameObject.SetActive(false);
			softLabel.bottomAnchor = hardLabel.bottomAnchor;
		}
		else
		{
			infoLabels.Add(hardLabel);
			hardLabel.gameObject.SetActive(true);
			hardLabel.text = BuildCurrencyLabel ((tradableGoods.Goods.HardCurrency), _hardName);
			smallIcon.spriteName = HARD_ICON_PATH;
			// widgetWidth ends as the width of the widest visible info row.
			widgetWidth = hardLabel.width;
		}
		
		if(tradableGoods.Goods.SoftCurrency <= 0)
		{
			softLabel.gameObject.SetActive(false);
			itemNameLabel.bottomAnchor = softLabel.bottomAnchor;
		}
		else
		{
			infoLabels.Add(softLabel);
			softLabel.gameObject.SetActive(true);
			softLabel.text = BuildCurrencyLabel ((tradableGoods.Goods.SoftCurrency), _softName);
			// When both currencies exist, this overrides the hard sprite, so smallIcon shows
			// coins.
			smallIcon.spriteName = SOFT_ICON_PATH;

			if(widgetWidth < softLabel.width)
				widgetWidth = softLabel.width;
		}

        background.SetBackgroundColor(new Color32(19, 143, 255, 158));

		if(tradableGoods.Goods.Gears.Length == 0)
			itemNameLabel.gameObject.SetActive(false);
		else
		{
			infoLabels.Add(itemNameLabel);
			itemNameLabel.gameObject.SetActive(true);

			if(tradableGoods.Goods.Gears.Length > 0 && tradableGoods.Goods.Gears[0] is WeaponItem)
			{
				itemNameLabel.text = Localization.Get("promoMaxPower")+" "+(tradableGoods.Goods.Gears[0] as WeaponItem).MaxWeaponPower;
			}
			else if(tradableGoods.Goods.Gears.Length > 0 && tradableGoods.Goods.Gears[0] != null)             //============ WHEN EQ GEAR
			{
				Color goldCoinColor = PredefinedColor.GetColor(PredefinedColor.COLOR.YELLOW);
				Color itemNameColor = Color.white;
				string goldCoinColorText = "["+goldCoinColor.ToHexString()+"]";
				string itemNameColorText = "["+itemNameColor.ToHexString()+"]";
				// The pack name is split after its first 'X': the part up to and including it is
				// yellow, the rest white, so 5X Grenade gives a yellow 5X and a white Grenade.
				// With no X, IndexOf returns -1 and the yellow part is empty.
				itemNameLabel.text = goldCoinColorText+tradableGoods.Goods.PackName.Substring(0, tradableGoods.Goods.PackName.IndexOf('X')+1)+itemNameColorText+tradableGoods.Goods.PackName.Substring(tradableGoods.Goods.PackName.IndexOf('X')+1);
			}
			else
				itemNameLabel.text = tradableGoods.Goods.PackName;

			if(widgetWidth < itemNameLabel.width)
				widgetWidth = itemNameLabel.width;
		}

		// With no visible info rows, the layout, icons and badges are left untouched.
		if(infoLabels.Count == 0)
			return;

		UILabel firstLabel = infoLabels[0];
		UILabel lastLabel = infoLabels[infoLabels.Count-1];

		if(infoLabels.Count != 1)
		{
			// For several rows, the height is row height times count plus one gap between each
			// pair of rows, taken from the last row's bottom anchor offset: 3 rows of 40 with
			// offset 10 give 120+20 = 140. A single row keeps its height.
			infoLabelsWidget.height = ((firstLabel.height*infoLabels.Count)+(lastLabel.bottomAnchor.absolute*(infoLabels.Count-1)));
		}

		infoLabelsWidget.width = widgetWidth;
		widgetLeftAnchor.absolute = 0;
		widgetLeftAnchor.relative = 0;
		widgetRightAnchor.absolute = 0;
		widgetRightAnchor.relative = 1;

		switch(infoLabels.Count)
		{
		// Two rows use the single small icon; three rows show both currency icons.
		case 2:
			hardIcon.gameObject.SetActive(false);
			softIcon.gameObject.SetActive(false);
			smallIcon.gameObject.SetActive(true);
			
			thisAnchor.target = smallIcon.transform;
			thisAnchor.rect = smallIcon;
		break;				
		case 3:
			hardIcon.gameObject.SetActive(true);
			softIcon.gameObject.SetActive(true);
			smallIcon.gameObject.SetActive(false);
			
			thisAnchor.target = softIcon.transform;
			thisAnchor.rect = softIcon;
		break;
		// One row: no icons, and the label is centred and stretched across mainWidget with a
		// 10-unit inset on each side, at font size 35.
		default:
			hardIcon.gameObject.SetActive(false);
			softIcon.gameObject.SetActive(false);
			smallIcon.gameObject.SetActive(false);

			thisAnchor.target = infoLabels[0].transform;
			thisAnchor.rect = infoLabels[0];
			
			infoLabels[0].pivot = UIWidget.Pivot.Center;

			widgetLeftAnchor.target = mainWidget.transform;
			widgetLeftAnchor.rect = mainWidget;

			widgetRightAnchor.target = mainWidget.transform;
			widgetRightAnchor.rect = mainWidget;
			
			infoLabels[0].leftAnchor = widgetLeftAnchor;
			infoLabels[0].rightAnchor = widgetRightAnchor;
			
			infoLabels[0].leftAnchor.absolute = (10);
			infoLabels[0].rightAnchor.absolute = (-10);

			infoLabels[0].alignment = NGUIText.Alignment.Center;
			infoLabels[0].fontSize = (35);
		break;				
		}

		mainIcon.spriteName = tradableGoods.Goods.CustomIconPath;
		softIcon.spriteName = SOFT_ICON_PATH;
		hardIcon.spriteName = HARD_ICON_PATH;


		// Only the main icon's Refresh result is kept; it chooses between the 2D sprite layout and
		// the 3D weapon preview.
		bool textureUsed = mainIcon.GetComponent<AutoAtlas>().Refresh();
		softIcon.GetComponent<AutoAtlas>().Refresh();
		hardIcon.GetComponent<AutoAtlas>().Refresh();
		smallIcon.GetComponent<AutoAtlas>().Refresh();
		
		if(textureUsed)
		{
			mainIcon.MakePixelPerfect();
			
			mainIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			mainIcon.SetAnchor((Transform)null);
			mainIcon.ResetAnchors(true);
			mainIcon.UpdateAnchors();
			// The sprite is placed vertically halfway between the title and the first info row.
			mainIcon.transform.position = new Vector3(mainIcon.transform.position.x, titleLabel.transform.position.y-(titleLabel.transform.position.y-infoLabels[0].transform.position.y)*0.5f, mainIcon.transform.position.z);
		}
		else
		{
			int weaponWidth = 410;
			widgetWidth = 430;

			WeaponSkin skin = null;
			WeaponItem weapon = null;
			// Previews the first WeaponItem among the gears (or none), with the first skin when
			// the pack has any.
			if(tradableGoods.Goods.Gears.Length > 0)
			{
				for(int i = 0; i < tradableGoods.Goods.Gears.Length; i++)
				{
					if(tradableGoods.Goods.Gears[i] is WeaponItem)
					{
						weapon = (WeaponItem)tradableGoods.Goods.Gears[i];
						break;
					}
				}
			}
			if(tradableGoods.Goods.Skins.Length > 0)
			{
				skin = tradableGoods.Goods.Skins[0];
			}


			GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(mainIcon.gameObject, weapon, 2.3f, WeaponPreviewType.Offical, skin, WeaponSkinType.FULL);


			// The variable holds a position, so the preview is shifted 30 units right and up.
			Vector3 scale = mainIcon.transform.localPosition;
			scale.x += 30;
			scale.y += 30;

			mainIcon.transform.localPosition = scale;

			// A new panel one depth above mainPanel becomes the preview's parent, so the preview
			// draws over the button's own panel.
			GameObject mainIconPanel = new GameObject("MainIconPanel");
			UIPanel mainIconUIPanel = mainIconPanel.AddComponent<UIPanel>();
			mainIconUIPanel.depth = mainPanel.depth+1;
			mainIconPanel.transform.parent = transform;


			mainIcon.transform.parent = mainIconPanel.transform;
		}



		// Each badge is turned on when its text is set, and the text goes into the first UILabel
		// found under it, if there is one.
		if (!string.IsNullOrEmpty(tradableGoods.Goods.SpecialOffer)) 
		{
			speciallOfer.SetActive(true);

			UILabel speciallOferLabel = speciallOfer.GetComponentInChildren<UILabel>();
			
			if(speciallOferLabel != null)
				speciallOferLabel.text = tradableGoods.Goods.SpecialOffer;
		}

		if (!string.IsNullOrEmpty(tradableGoods.Goods.BestValue)) 
		{
			bestValue.SetActive(true);
			
			UILabel bestValueLabel = bestValue.GetComponentInChildren<UILabel>();
			
			if(bestValueLabel != null)
				bestValueLabel.text = tradableGoods.Goods.BestValue;
		}
	}

	/// <summary>
	/// Tints the background fully opaque, unlike the translucent blue set in SetTradableGoods.
	/// </summary>
	public override void SetBackgroundTint(byte r = 255, byte g = 64, byte b = 0)
	{
		background.SetBackgroundColor(new Color32 (r, g, b, 255));
	}
}
