/*
 * Fills a promo purchase button from a TradableGoods. It shows a title, which is the first gear's
 * max power if that gear is a weapon and the pack name otherwise, along with a product image, a
 * price and the soft and hard currency rewards. The two-argument SetTradableGoods shows one
 * centered price. The three-argument overload calls it first, then swaps that price for a new and
 * old price pair. SwapSprite either resizes an atlas sprite to keep its height or places a
 * rendered weapon preview on the sprite's object.
 */
using UnityEngine;




#region purchase button promo
public class PurchaseButtonPromo : PurchaseButtonBase
{
    public UILabel productName;
    [SerializeField] private UILabel _ProductNameLonely;
    public UILabel oldPrice;
    public UILabel newPrice;
    public UILabel timer;
    public UISprite product;

    [SerializeField] GameObject _HardCurrencyGO;
    [SerializeField] GameObject _SoftCurrencyGO;
    [SerializeField] UILabel _SoftCurrencyLabel;
    [SerializeField] UILabel _HardCurrencyLabel;
    
    [SerializeField] UIText _centerPrice;

    [SerializeField] GameObject _singlePriceIconSoft;
    [SerializeField] GameObject _singlePriceIconHard;
    [SerializeField] GameObject _doublePriceIconSoft;
    [SerializeField] GameObject _doublePriceIconHard;

    
    
    public override void SetTradableGoods(int buttonID, TradableGoods tradableGoods)
    {
        _buttonID = buttonID;

        string s;
        // Only the first gear is checked, so a weapon later in the array falls back to the pack
        // name. Both title labels get the same text, and the end of this method picks which one is
        // visible.
        if (tradableGoods.Goods.Gears.Length > 0 && tradableGoods.Goods.Gears[0] is WeaponItem) {
            s = Localization.Get("promoMaxPower", true) + " " + ((WeaponItem)tradableGoods.Goods.Gears[0]).MaxWeaponPower;
            productName.text = s;
            _ProductNameLonely.text = s;
        } else {
            s = tradableGoods.Goods.PackName;
            productName.text = s;
            _ProductNameLonely.text = s;
        }

        
        SwapSprite(product, tradableGoods.Goods.CustomIconPath, tradableGoods);
        
        
        _centerPrice.gameObject.SetActive(true);
        
        // Real-money prices arrive as formatted store strings, and "BUY" is swapped for localized
        // text.
        if (tradableGoods.Price.CurrencyType == Currency.real)
        {
            if (tradableGoods.Price.FormattedStringValue == "BUY") {
                _centerPrice.text = Localization.Get("buy", true);
            } else {
                _centerPrice.text = tradableGoods.Price.FormattedStringValue;
            }
        }
        else
        {
            // Virtual prices use N0 with the sv-SE culture: grouped thousands and no decimals, so
            // 12500 shows as "12 500" with a space-like separator.
            _centerPrice.text = tradableGoods.Price.Value.ToString("N0",System.Globalization.CultureInfo.CreateSpecificCulture("sv-SE"));
            
            // Real-money prices show no currency icon; soft and hard prices each turn on their
            // matching single-price icon.
            if (tradableGoods.Price.CurrencyType == Currency.soft)
            {
                _singlePriceIconSoft.SetActive(true);
            }
            else if (tradableGoods.Price.CurrencyType == Currency.hard)
            {
                _singlePriceIconHard.SetActive(true);
            }
        }

        float hardCurrency = tradableGoods.Goods.HardCurrency;
        float softCurrency = tradableGoods.Goods.SoftCurrency;
        
        // Each currency block and its label are shown only for a positive amount, so a pack with 0
        // hard currency hides the hard block.
        _HardCurrencyGO.SetActive(hardCurrency > 0);
        _HardCurrencyLabel.gameObject.SetActive(hardCurrency > 0);
        
        _SoftCurrencyGO.SetActive(softCurrency > 0);
        _SoftCurrencyLabel.gameObject.SetActive(softCurrency > 0);

        // Both labels get their text even when hidden.
        _SoftCurrencyLabel.text = BuildCurrencyLabel(softCurrency , _softName);
        _HardCurrencyLabel.text = BuildCurrencyLabel(hardCurrency, _hardName);
        
        // Any currency reward moves the title into productName above the bottom bar; a pack with
        // no currency uses _ProductNameLonely instead.
        bool useBottomBar = hardCurrency > 0 || softCurrency > 0;

        _ProductNameLonely.gameObject.SetActive(!useBottomBar);
        productName.gameObject.SetActive(useBottomBar);
    }

    public override void SetTradableGoods(int buttonID, TradableGoods promoGoods, TradableGoods baseGoods)
    {
        // This call must come first, because it turns _centerPrice on and fills every shared
        // field; the lines below then hide that price.
        SetTradableGoods(buttonID, promoGoods);
        
        _centerPrice.gameObject.SetActive(false);
        newPrice.gameObject.SetActive(true);
        oldPrice.gameObject.SetActive(true); 

        if (promoGoods.Price.CurrencyType == Currency.real)
        {
            if (promoGoods.Price.FormattedStringValue == "BUY") {
                newPrice.text = Localization.Get("buy", true);
            } else {
                newPrice.text = promoGoods.Price.FormattedStringValue;
            }
            // The old price is taken from baseGoods unchanged, with no "BUY" swap.
            oldPrice.text = baseGoods.Price.FormattedStringValue;
        }
        else
        {
            // Both prices use the same sv-SE N0 format as the centered price, so they line up.
            newPrice.text = promoGoods.Price.Value.ToString("N0",System.Globalization.CultureInfo.CreateSpecificCulture("sv-SE"));
            oldPrice.text = baseGoods.Price.Value.ToString("N0",System.Globalization.CultureInfo.CreateSpecificCulture("sv-SE"));
            
            if (promoGoods.Price.CurrencyType == Currency.soft)
            {
                _doublePriceIconSoft.SetActive(true);
            }
            else if (promoGoods.Price.CurrencyType == Currency.hard)
            {
                _doublePriceIconHard.SetActive(true);
            }
        }
    }

    public override void SetTimeout(long startTime, int duration)
    {
        // The timer's parent container is activated so the countdown that SetTimer drives is
        // visible.
        this.timer.transform.parent.gameObject.SetActive(true);
         SetTimer(startTime, duration, this.timer);
    }
    
    private void SwapSprite(UISprite sprite, string name, TradableGoods tradableGoods, bool keepAspectRatio=true)
    {
        
        // might be that the requested sprite needs an updated atlas
        // just look the updated atlas size to get a proper aspect ratio for the new sprite
        if (string.IsNullOrEmpty(name)) {
            // With no name, the sprite and its size stay as they were, and no weapon preview is
            // built.
            return;
        }

        // The height is captured before spriteName changes, because MakePixelPerfect below resizes
        // the sprite.
        int originalHeight = sprite.height;
        sprite.spriteName = name;

        AutoAtlas atlas = sprite.GetComponent<AutoAtlas>();
        // With no AutoAtlas component, or when Refresh returns false, a rendered weapon preview is
        // used in place of the sprite.
        if (atlas == null || !atlas.Refresh()) {
            
            WeaponSkin skin = null;
            WeaponItem weapon = null;

            // Picks the first WeaponItem anywhere in the gear list; if there is none, weapon stays
            // null and is passed on as null.
            if (tradableGoods.Goods.Gears.Length > 0) {
                for (int i = 0; i < tradableGoods.Goods.Gears.Length; i++) {
                    if (tradableGoods.Goods.Gears[i] is WeaponItem) {
                        weapon = (WeaponItem)tradableGoods.Goods.Gears[i];
                        break;
                    }
                }
            }

            // Only the first skin is used; with no skins, the preview gets null.
            if (tradableGoods.Goods.Skins.Length > 0) {
                skin = tradableGoods.Goods.Skins[0];
            }
            
            Debug.Log("PurchaseButonPromo "+ weapon);

            GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(sprite.gameObject,weapon,2.300f,WeaponPreviewType.starterPromoOffer,skin, 13);
            var localPosition = sprite.transform.localPosition;

            // The preview is shifted 30 units right in local space, and each call through this
            // path adds another 30.
            localPosition.x += 30;

            sprite.transform.localPosition = localPosition;
            
            return;
        }

        if (keepAspectRatio) {
            // unlock aspect ratio, refresh size, relock using new aspect ratio to retain original height
            sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            sprite.MakePixelPerfect();
            sprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            // The width follows the new aspect ratio: a native 200x100 sprite with an original
            // height of 80 ends up 160x80.
            sprite.height = originalHeight;
        }
    }
}
#endregion
