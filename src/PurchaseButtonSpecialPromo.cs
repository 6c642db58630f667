/*
 * Fills a special promo purchase button with a title, whole-number soft and hard amounts, a
 * product image and a single price, and hides the timer and the price-cut labels by default. The
 * three-argument overload calls the two-argument one, then shows a new and old price pair unless
 * the promo price string is "BUY". SwapSprite keeps an atlas sprite at its original width, or else
 * hides the sprite and renders a weapon preview on its object. SetTimeout reveals the timer and
 * leaves the countdown to SetTimer.
 */
using UnityEngine;


#region purchase button special promo
public class PurchaseButtonSpecialPromo : PurchaseButtonBase
{
    public UILabel productName;
    public UILabel soft;
    public UILabel hard;
    public UILabel oldPrice;
    public UILabel newPrice;
    public UILabel price;
    public UILabel timer;
    public UISprite product;
    
    
    
    
    public override void SetTradableGoods(int buttonID, TradableGoods tradableGoods)
    { 
        _buttonID = buttonID;

        // Only the first gear decides the title; if it is a weapon, the title shows its max power.
        if (tradableGoods.Goods.Gears.Length > 0 && tradableGoods.Goods.Gears[0] is WeaponItem) {
            string s = Localization.Get("promoMaxPower", true) + " " + ((WeaponItem)tradableGoods.Goods.Gears[0]).MaxWeaponPower;
            productName.text = s;
        } else {
            productName.text = tradableGoods.Goods.PackName;
        }
        // Amounts are floored, so 12.9 shows "12"; both labels are filled even when an amount is
        // 0.
        soft.text = Mathf.FloorToInt(tradableGoods.Goods.SoftCurrency).ToString();
        hard.text = Mathf.FloorToInt(tradableGoods.Goods.HardCurrency).ToString();
        
        SwapSprite(product, tradableGoods.Goods.CustomIconPath, tradableGoods);
        
        this.timer.transform.parent.gameObject.SetActive(false); // hide timer
        oldPrice.gameObject.SetActive(false);  //hide old price and new price
        newPrice.gameObject.SetActive(false);
        price.gameObject.SetActive(true);

        // "BUY" is a placeholder and is swapped for localized text; other strings are shown as
        // they are.
        if (tradableGoods.Price.FormattedStringValue == "BUY") {
            
        
            price.text = Localization.Get("buy", true);
        
        } else {
            
            
            price.text = tradableGoods.Price.FormattedStringValue;
            
        }
        
        
    }

    public override void SetTimeout(long startTime, int duration)
    {
        
        
        this.timer.transform.parent.gameObject.SetActive(true);
        SetTimer(startTime, duration, this.timer);       
    }

    public override void SetTradableGoods(int buttonID, TradableGoods promoGoods, TradableGoods baseGoods)
    {
        // This call must come first, because it resets the visibility of the timer and the prices,
        // which the lines below then override.
        SetTradableGoods(buttonID, promoGoods);
        
       
       // visible is true for any price string other than "BUY".
       bool visible =  promoGoods.Price.FormattedStringValue == "BUY" ? false : true;
       
       oldPrice.gameObject.SetActive(visible);  //price cut only visible if price string is not "BUY"
       newPrice.gameObject.SetActive(visible);
       price.gameObject.SetActive(!visible);  //or using single price tag for buy items
       
       if (visible) {
           newPrice.text = promoGoods.Price.FormattedStringValue;
           oldPrice.text = baseGoods.Price.FormattedStringValue;
       } else {
           // In the "BUY" case the single price tag is kept, with the same localized text the
           // two-argument call already set.
           price.text = Localization.Get("buy", true);
       }
       
    }
    
    private void SwapSprite(UISprite sprite, string name, TradableGoods tradableGoods, bool keepAspectRatio=true)
    {
        // if this is a valid spritename, we want to grab the old width
        // because the auto-pixel changes aspect ratio and thus, compresses the sprite
        // making sure what we overwrite the sprite is the same as before
        int originalWidth = sprite.width;
        // The name is assigned before the atlas check, so it stays set even when the weapon
        // preview is used.
        sprite.spriteName = name;

        AutoAtlas atlas = sprite.GetComponent<AutoAtlas>();
        // On this path the sprite is re-enabled only inside the keepAspectRatio branch; with
        // false, its enabled state stays as it was.
        if (atlas != null && atlas.Refresh()) {
            if (keepAspectRatio) {
                // unlock aspect ratio, refresh size, relock using new aspect ratio to retain original width
                sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
                sprite.MakePixelPerfect();
                sprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
                // The height follows the new aspect ratio: a native 200x100 sprite with an
                // original width of 160 ends up 160x80.
                sprite.width = originalWidth;

                sprite.enabled = true;
            }
            return;
            
        }
           
        // The sprite is hidden so that the rendered weapon preview shows in its place.
        sprite.enabled = false;
            
        // rendered gun picture

        WeaponSkin skin = null;
        WeaponItem weapon = null;

        // Picks the first WeaponItem anywhere in the gear list; if there is none, weapon stays
        // null.
        if (tradableGoods.Goods.Gears.Length > 0) {
            for (int i = 0; i < tradableGoods.Goods.Gears.Length; i++) {
                if (tradableGoods.Goods.Gears[i] is WeaponItem) {
                    weapon = (WeaponItem)tradableGoods.Goods.Gears[i];
                    break;
                }
            }
        }

        if (tradableGoods.Goods.Skins.Length > 0) {
            skin = tradableGoods.Goods.Skins[0];
        }
        Debug.Log("SPecjalPromo "+ weapon);
        // This preview uses scale 2.0 and the promoPackPopUp type, and unlike the promo button it
        // applies no position shift.
        GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(sprite.gameObject,weapon,2.0f,WeaponPreviewType.promoPackPopUp,skin, 13);
    }
}
#endregion
