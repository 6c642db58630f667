/*
 * Builds the store and in-app purchase pieces in code, which the main menu and the splash scene
 * call into. Build creates the store atlas first and passes it to the popups, the purchase
 * controller and the promo buttons, so they all draw icons from the same sprite list. The
 * controller's products are made only once: the guard on PMPurchaseController.Instance means a
 * controller already built by BuildSplash is reused, and a second build leaves it alone. Each
 * prefab is registered by path before any component is added to it, and each popup is registered
 * under its type's name plus "-Prefab".
 */
using System.Collections.Generic;
using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The store and in-app purchases as the scenes hold them: the PMPurchaseController with
    /// its products (kept across loads), the store node "packs" of the main menu with its tabs, the
    /// product list and the restore button, a store button on the main screen, and the popups the
    /// store code asks PopupLoader for (registered as the popup bundle's prefabs).
    /// </summary>
    public static class StoreScene
    {
        /// <summary>
        /// Every product ID is EquipmentManager.INAPP_PREFIX plus a suffix, and Product uses the
        /// same ID on Android and iOS. The three boost packs have no constant here: their IDs are
        /// the prefix, the boost's itemKey and "pack".
        /// </summary>
        public const string PiggyBankId = EquipmentManager.INAPP_PREFIX + "piggybank";
        public const string CoinsSmallId = EquipmentManager.INAPP_PREFIX + "coins_small";
        public const string CoinsBigId = EquipmentManager.INAPP_PREFIX + "coins_big";
        public const string EaglesSmallId = EquipmentManager.INAPP_PREFIX + "eagles_small";
        public const string EaglesBigId = EquipmentManager.INAPP_PREFIX + "eagles_big";
        public const string AkPackId = EquipmentManager.INAPP_PREFIX + "ak47pack";
        public const string M60PackId = EquipmentManager.INAPP_PREFIX + "m60pack";
        public const string SupplyPackId = EquipmentManager.INAPP_PREFIX + "supplies";

        /// <summary>Sprites of the store's atlas: the currency icons and the packs' custom icons.</summary>
        private static readonly string[] AtlasSprites =
        {
            "Pile_of_Eagles", "Handfull_of_Coins", "coins_small", "coins_big", "eagles_small", "eagles_big",
            "supplies", "icon_uzi", "icon_ak-47", "icon_m60", "icon_ssg08", "icon_mk11", "icon_f2000",
        };

        /// <summary>The main menu's part: built under its UI root before the root wakes.</summary>
        public static void Build(Transform uiRoot, UIMap map)
        {
            // This runs ahead of Atlas, which walks each weapon's availableSkins and adds a sprite
            // for every skin's iconTextureName.
            ArsenalScene.EnsureSkins();
            UIAtlas atlas = Atlas();
            // Popups and Controller share one atlas. If a controller already exists, Controller
            // returns at once, and this atlas then serves only the popups and the promo buttons
            // built below.
            Popups(atlas);
            Controller(atlas);

            // The node's name, "packs", is also the viewName that the main screen's store button
            // opens, so the two strings must stay equal.
            UINode packs = Scenes.Node(map.transform, "packs");
            packs.hideParent = true;
            packs.trackHistory = true;
            Transform view = packs.view.transform;
            Localized("StoreTitle", view, "store");
            // Each of the three tabs is a ChangeFundsFilter button that carries its TabType and a
            // caption key.
            Tab(view, "TabWeapons", PMPurchaseController.TabType.Weapons, "storeWeapons");
            Tab(view, "TabCoins", PMPurchaseController.TabType.Coins, "VideoAdPopupHeaderGold");
            Tab(view, "TabBoosts", PMPurchaseController.TabType.Boosts, "storeBoosts");
            Scenes.Button<ButtonRestorePurchases>(view, "RestorePurchasesButton", "PopupRestoreHeader", null, true);
            Scenes.Button<UIMapBackButton>(view, "StoreBackButton", "back", null, true);

            // The list sits in a scroll view (PMProductsList resets its parent's panel and scroll view).
            GameObject scroll = Obj("ProductsScroll", view, typeof(UIPanel), typeof(UIScrollView));
            GameObject grid = Obj("ProductsGrid", scroll.transform);
            Add<UIGridVariableSize>(grid);
            PMProductsList list = Add<PMProductsList>(grid);
            // extraItems is set to an empty array, so the list starts with no extra entries.
            list.extraItems = new GameObject[0];
            // Both promo prefabs are built with the shared atlas and placed in the list's fields
            // by name: one for the regular promo button and one for the special promo button.
            Set(list, "promoButtonPrefab", PromoButtonPrefab("PromoButton", atlas));
            Set(list, "specialPromoButtonPrefab", PromoButtonPrefab("SpecialPromoButton", atlas));

            // The path searched is "mainScreen/mainScreenView", built from the enum name. If that
            // child is missing, no store button is added and the rest of the build still stands.
            Transform mainView = map.transform.Find(UIMapScreens.mainScreen.ToString() + "/" + UIMapScreens.mainScreen.ToString() + "View");
            if (mainView != null)
                Scenes.Button<UIMapButton>(mainView, "StoreButton", "store", b => Set(b, "viewName", "packs"), true);
        }

        /// <summary>A store tab with its caption's key: ChangeFundsFilter dispatches the tab on click.</summary>
        private static void Tab(Transform parent, string name, PMPurchaseController.TabType tab, string key)
        {
            // Besides the tab, onClick is set to true on each filter.
            Scenes.Button<ChangeFundsFilter>(parent, name, key, f => { f.tabType = tab; f.onClick = true; }, true);
        }

        // ---------------- products ----------------

        /// <summary>The splash scene's part: the controller, there before the boot's engagements apply a GAME_CONFIG (GameAnalytics.ChangeIAPsContent).</summary>
        public static void BuildSplash() { Controller(Atlas()); }

        /// <summary>The store's products, as the PMPurchaseController's inspector list holds them. Made once per run.</summary>
        private static void Controller(UIAtlas atlas)
        {
            // This check is what keeps the products to one set per run. Whichever of Build or
            // BuildSplash runs first makes the controller, and later calls return here.
            if (PMPurchaseController.Instance != null) return;
            GameObject root = Root("PMPurchaseController");
            PMPurchaseController controller = Add<PMPurchaseController>(root);
            GameObject button = PurchaseButtonPrefab(atlas);
            GameObject piggy = PiggyButtonPrefab();
            // List.Find returns null when no gear has that itemKey, and that null then goes into
            // the weapon pack's Gears.
            List<GearItem> gears = Scenes.Data.gears.items;
            GearItem ak = gears.Find(g => g.itemKey == "ak-47");
            GearItem m60 = gears.Find(g => g.itemKey == "m60");
            // Example: the AK pack is Pack(0, 50, "", "icon_ak-47", ak), so it gives 0 soft and 50
            // hard currency plus the ak gear. It is the only kind here with consumable false,
            // along with the M60 pack. The piggy bank alone uses the piggy prefab and TabType.All.
            List<PMProductInfo> products = new List<PMProductInfo>
            {
                Product(PiggyBankId, "piggy bank", PMPurchaseController.TabType.All, piggy, true, Pack(0, 0, "PIGGY BANK", "")),
                Product(CoinsSmallId, "handful of coins", PMPurchaseController.TabType.Coins, button, true, Pack(5000, 0, "", "coins_small")),
                Product(CoinsBigId, "chest of coins", PMPurchaseController.TabType.Coins, button, true, Pack(25000, 0, "", "coins_big")),
                Product(EaglesSmallId, "few eagles", PMPurchaseController.TabType.Coins, button, true, Pack(0, 100, "", "eagles_small")),
                Product(EaglesBigId, "flock of eagles", PMPurchaseController.TabType.Coins, button, true, Pack(0, 600, "", "eagles_big")),
                Product(AkPackId, "ak pack", PMPurchaseController.TabType.Weapons, button, false, Pack(0, 50, "", "icon_ak-47", ak)),
                Product(M60PackId, "m60 pack", PMPurchaseController.TabType.Weapons, button, false, Pack(0, 80, "", "icon_m60", m60)),
                Product(SupplyPackId, "supplies", PMPurchaseController.TabType.Boosts, button, true, Pack(2000, 20, "SUPPLY CRATE", "supplies")),
            };
            // The boosts' packs, five of one boost each, named "5X " and the boost's key as the purchase popup picks them.
            foreach (GearItem boost in new GearItem[] { MissionEndScene.Items.medkit, MissionEndScene.Items.grenade, MissionEndScene.Items.adrenaline })
                products.Add(Product(EquipmentManager.INAPP_PREFIX + boost.itemKey + "pack", boost.itemKey + " pack", PMPurchaseController.TabType.Boosts, button, true,
                    Pack(0, 0, "5X " + boost.itemKey.ToUpper(), "supplies", boost, boost, boost, boost, boost)));
            // The finished list goes into the controller's "products" field, boost packs included,
            // before the root is activated.
            Set(controller, "products", products);
            // Activation comes last, once the products are in place on the controller.
            Activate(root);
        }

        /// <summary>
        /// Because gears is params, a call with no gears gives an empty array, not null. Each boost
        /// pack passes its boost five times, so its Gears has length 5, which matches its "5X"
        /// name.
        /// </summary>
        private static VirtualGoodsPack Pack(float soft, float hard, string name, string icon, params GearItem[] gears)
        {
            VirtualGoodsPack pack = new VirtualGoodsPack();
            pack.SoftCurrency = soft;
            pack.HardCurrency = hard;
            pack.Gears = gears;
            pack.PackName = name;
            pack.CustomIconPath = icon;
            return pack;
        }

        /// <summary>
        /// The price only has its CurrencyType set to real; no amount is given here. The goods and
        /// the price are then wrapped together in the TradableGoods.
        /// </summary>
        private static PMProductInfo Product(string id, string name, PMPurchaseController.TabType tab, GameObject prefab, bool consumable, VirtualGoodsPack goods)
        {
            PMProductInfo p = Fill(new PMProductInfo());
            p.tabType = tab;
            p.buttonPrefab = prefab;
            p.consumable = consumable;
            Set(p, "productIDForAndroid", id);
            Set(p, "productIDForIOS", id);
            Set(p, "_name", name);
            Price price = new Price();
            price.CurrencyType = Currency.real;
            Set(p, "_TradableGoods", new TradableGoods(goods, price));
            return p;
        }

        // ---------------- prefabs ----------------

        private static UIAtlas Atlas()
        {
            // Each call makes a new atlas object and registers it at "Atlases/StoreAtlas". Build
            // and BuildSplash each call it once.
            GameObject go = new GameObject("StoreAtlas");
            EngineLoop.RegisterAsset("Atlases/StoreAtlas", go);
            UIAtlas atlas = go.AddComponent<UIAtlas>();
            // Every sprite, fixed or skin icon, is 128 by 128. The fixed names come first and the
            // skin icons follow in weapon order.
            foreach (string s in AtlasSprites) atlas.spriteList.Add(new UISpriteData { name = s, width = 128, height = 128 });
            foreach (WeaponItem w in Scenes.Data.weapons)
                foreach (WeaponSkin skin in w.availableSkins)
                    atlas.spriteList.Add(new UISpriteData { name = skin.iconTextureName, width = 128, height = 128 });
            return atlas;
        }

        /// <summary>A prefab root registered before anything is added to it, so nothing on it wakes; copies wake.</summary>
        private static GameObject Prefab(string path)
        {
            // The object's name is whatever follows the last slash: "Store/PurchaseButton" gives
            // "PurchaseButton". A path with no slash gives LastIndexOf of -1, so Substring(0)
            // keeps the whole path.
            GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            EngineLoop.RegisterAsset(path, go);
            return go;
        }

        private static UISprite Sprite(string name, Transform parent, UIAtlas atlas)
        {
            UISprite sprite = Add<UISprite>(Obj(name, parent));
            // AutoAtlas gets a one-element array holding the store atlas.
            Add<AutoAtlas>(sprite.gameObject).atlases = new[] { atlas };
            return sprite;
        }

        /// <summary>A tag (special offer, best value): inactive, with its label.</summary>
        private static GameObject Tag(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            // The label is named after the tag plus "Label" and starts with empty text. It is
            // added before the tag is deactivated.
            Label(name + "Label", go.transform, "");
            go.SetActive(false);
            return go;
        }

        private static BackgroundView Background(Transform parent)
        {
            // BackgroundView's three private texture fields each get their own child UITexture
            // under "background".
            BackgroundView bg = Add<BackgroundView>(Obj("background", parent));
            Set(bg, "LeftRotatingRays", Add<UITexture>(Obj("LeftRays", bg.transform)));
            Set(bg, "RightRotatingRays", Add<UITexture>(Obj("RightRays", bg.transform)));
            Set(bg, "ColoredBlob", Add<UITexture>(Obj("Blob", bg.transform)));
            return bg;
        }

        private static GameObject PurchaseButtonPrefab(UIAtlas atlas)
        {
            // The button's four icon sprites all use the store atlas. The two tags start inactive.
            GameObject go = Prefab("Store/PurchaseButton");
            PurchaseButton b = Add<PurchaseButton>(go);
            b.mainIcon = Sprite("mainIcon", go.transform, atlas);
            b.softIcon = Sprite("softIcon", go.transform, atlas);
            b.hardIcon = Sprite("hardIcon", go.transform, atlas);
            b.smallIcon = Sprite("smallIcon", go.transform, atlas);
            b.background = Background(go.transform);
            b.speciallOfer = Tag("speciallOfer", go.transform);
            b.bestValue = Tag("bestValue", go.transform);
            Widgets(b);
            Add<UIButton>(go);
            return go;
        }

        private static GameObject PiggyButtonPrefab()
        {
            GameObject go = Prefab("Store/PiggyBankButton");
            PurchaseButtonPiggyBank b = Add<PurchaseButtonPiggyBank>(go);
            Set(b, "infoButton", Add<UIButtonDelegate>(Obj("PiggyInfoButton", go.transform)));
            // Each name both builds the field name (for example "medkitGear") and the Resources
            // path "Items/medkit". Resources.Load returns null if that asset is missing.
            foreach (string item in new[] { "adrenaline", "medkit", "grenade" }) Set(b, item + "Gear", Resources.Load<GearItem>("Items/" + item));
            Widgets(b);
            Add<UIButton>(go);
            return go;
        }

        private static GameObject PromoButtonPrefab(string name, UIAtlas atlas)
        {
            GameObject go = Prefab("Store/" + name);
            PurchaseButtonPromo b = Add<PurchaseButtonPromo>(go);
            // The timer label sits inside TimerBox, and the whole box is inactive until something
            // turns it on.
            GameObject timerBox = Obj("TimerBox", go.transform);
            b.timer = Add<UILabel>(Obj("timer", timerBox.transform));
            timerBox.SetActive(false);
            Set(b, "promoTimer", Add<PromoTimer>(go));
            b.product = Sprite("product", go.transform, atlas);
            Widgets(b);
            // Get reads each of the four private icon fields, which must already hold a GameObject
            // here, or SetActive would fail on null. All four are hidden.
            foreach (string icon in new[] { "_singlePriceIconSoft", "_singlePriceIconHard", "_doublePriceIconSoft", "_doublePriceIconHard" })
                ((GameObject)Get(b, icon)).SetActive(false);
            // The old and new price labels start hidden too.
            b.oldPrice.gameObject.SetActive(false);
            b.newPrice.gameObject.SetActive(false);
            Add<UIButton>(go);
            return go;
        }

        // ---------------- popups ----------------

        /// <summary>The popups of the popup bundle that the store code loads through PopupLoader.</summary>
        private static void Popups(UIAtlas atlas)
        {
            // Each call registers "<Type>-Prefab", names the root after the type, adds a UIPanel
            // and then the popup component.
            PopupPrefab<SimpleMonit>();
            PopupPrefab<ConfirmMonit>();
            PopupPrefab<ConfirmRejectMonit>();
            PopupPrefab<ConfirmationPopup>();
            // The rewarded video's popup (the arsenal's faster delivery asks for it).
            PopupPrefab<AdvertPopup>();

            // The timed offer (after a weapon trial, or from an engagement): its item image from the
            // atlas, its countdown.
            SpecialOfferPopup offer = PopupPrefab<SpecialOfferPopup>();
            // The special offer's item image draws from the store atlas, and its countdown comes
            // from a PromoTimer on the popup itself.
            Add<AutoAtlas>(offer.itemImage.gameObject).atlases = new[] { atlas };
            offer.promoTimer = Add<PromoTimer>(offer.gameObject);

            // PurchasePopup is built by hand from PopupRoot so that its titles, scroll view,
            // content grid and exit button are in place before Widgets runs at the end.
            GameObject go = PopupRoot<PurchasePopup>();
            PurchasePopup purchase = Add<PurchasePopup>(go);
            // These names are field names of PurchasePopup, spelling included. Each title gets a
            // UILabel and a UIText and starts inactive.
            foreach (string title in new[] { "titleNotEnoughCoins", "titleNotEnoughtEagles", "titleNoBoost", "survivalTip" })
            {
                GameObject t = (GameObject)Widget(typeof(GameObject), title, go.transform);
                Add<UILabel>(t);
                Add<UIText>(t);
                t.SetActive(false);
                Set(purchase, title, t);
            }
            GameObject scroll = Obj("PurchaseScroll", go.transform, typeof(UIPanel), typeof(UIScrollView));
            // The UIScrollView component, not its GameObject, goes into the popup's "scrollView"
            // field.
            Set(purchase, "scrollView", scroll.GetComponent<UIScrollView>());
            GameObject content = Obj("PurchaseContent", scroll.transform);
            Add<UIGridVariableSize>(content);
            purchase.content = content;
            purchase.exitButton = Obj("PurchaseExitButton", go.transform, typeof(UIButton));
            Widgets(purchase);
        }

        /// <summary>A popup prefab: root with a panel, the popup and the widgets its fields point at.</summary>
        private static T PopupPrefab<T>() where T : AbstractPopup
        {
            GameObject go = PopupRoot<T>();
            // Widgets returns the popup component it is given, and the caller receives that
            // component.
            return Widgets(Add<T>(go));
        }

        private static GameObject PopupRoot<T>() where T : AbstractPopup
        {
            // The object is named "<Type>-Prefab" only while it is registered and is then renamed
            // to the bare type name. The UIPanel is added after registration.
            GameObject go = Prefab(typeof(T).Name + "-Prefab");
            go.name = typeof(T).Name;
            Add<UIPanel>(go);
            return go;
        }
    }
}
