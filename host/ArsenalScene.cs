/*
 * Builds the main menu's arsenal from code. Build first gives every weapon its skins and makes
 * sure the shared preview loader exists. It then adds a navigation node whose view holds the
 * category carousel, the UUI holder, the menu camera and, under the carousel, the uGUI canvas that
 * Panel, Skins and Slots assemble. Set fills the game components' members by name, so each string
 * passed to it must match a member of that component. The buttons' lambdas read ArsenalUI.instance
 * or the SkinsUI component when clicked, not when built, so they work once those components exist.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The arsenal as the main menu holds it: the node "arsenalUI" with the weapon
    /// carousel (ArsenalWeaponController on its SwitchNavigatorClass, one holder per category), the
    /// uGUI panel of ArsenalUI (name, tier, power, main button, the four upgrade stripes, the
    /// delivery element, the category buttons), the skins panel (SkinsUI) and the slot selection
    /// popup; the menu's weapon preview loader and rotator they call; the weapons' skins. The
    /// uGUI buttons' onClick listeners are the calls the scene file wires.
    /// </summary>
    public static class ArsenalScene
    {
        /// <summary>
        /// The node's name, used both for the UINode and as the viewName of the main screen's
        /// ArsenalButton that opens it.
        /// </summary>
        public const string Node = "arsenalUI";
        /// <summary>
        /// One carousel holder is made per entry. A category button passes its position in this
        /// array to CategoryButtonPressed, so the order here is the index the controller receives.
        /// </summary>
        private static readonly string[] Categories = { "PISTOL", "SMG", "ASSAULT", "SHOTGUN", "HEAVY", "SNIPER" };
        /// <summary>
        /// Caption keys for the category buttons, read by the same index as Categories, so both
        /// arrays must keep the same length and order.
        /// </summary>
        private static readonly string[] CategoryKeys = { "arsenalPistol", "arsenalSmg", "arsenalAssault", "arsenalShotgun", "arsenalHeavy", "arsenalSniper" };
        /// <summary>The upgrade stripes' names, by the stripe's typeNumber (accuracy, fire rate, clip, reload).</summary>
        private static readonly string[] StripeKeys = { "statAccuracy", "statfirerate", "statClipSize", "statReload" };
        /// <summary>
        /// The order sets each skin's price in EnsureSkins: index 0 is free, index 1 costs soft
        /// currency, index 2 costs hard currency.
        /// </summary>
        private static readonly string[] SkinNames = { "woodland", "desert", "gold" };

        /// <summary>Three skins per weapon (the first free, one for coins, one for eagles), as the weapon assets hold them.</summary>
        public static void EnsureSkins()
        {
            foreach (WeaponItem w in Scenes.Data.weapons)
            {
                // A weapon that already has skins is skipped, so repeated calls (Build calls this
                // every time) register no second set of skin assets.
                if (w.availableSkins != null && w.availableSkins.Length > 0) continue;
                WeaponSkin[] skins = new WeaponSkin[SkinNames.Length];
                for (int i = 0; i < skins.Length; i++)
                {
                    string n = SkinNames[i];
                    // The loop variable is copied so that each callback keeps its own level, even
                    // if Asset runs the callback after the loop has moved on.
                    int level = i;
                    // Each skin is registered under a path such as "Skins/uzi_woodland", and its
                    // key repeats that name without the folder.
                    skins[i] = Asset<WeaponSkin>("Skins/" + w.itemKey + "_" + n, s =>
                    {
                        s.uniqueKey = w.itemKey + "_" + n;
                        s.displayName = n;
                        // Worked through: level 0 gives price 0, level 1 gives 500, and level 2
                        // gives 30, which the next line marks as hard currency because only level
                        // 2 has CurrencyTypeIsSoft false.
                        s.Price = level == 0 ? 0 : level == 1 ? 500 : 30;
                        s.CurrencyTypeIsSoft = level != 2;
                        s.iconTextureName = "icon_" + w.itemKey + "_" + n;
                        s.inGameMaterialName = w.itemKey + "_" + n + "_mat";
                    });
                }
                w.availableSkins = skins;
            }
        }

        public static void Build(Transform uiRoot, UIMap map)
        {
            EnsureSkins();
            Loaders(uiRoot);

            // The node's view becomes the parent of everything this method builds, except the
            // buttons added to the main screen and the overview.
            UINode node = Scenes.Node(map.transform, Node);
            node.hideParent = true;
            node.trackHistory = true;
            Transform view = node.view.transform;
            Scenes.Button<UIMapBackButton>(view, "ArsenalBackButton", "back", null, true);

            // The carousel: a holder object per category, the navigation points, the arrows.
            GameObject carousel = Obj("ArsenalWeapons", view);
            GameObject points = Obj("NavigatePoints", carousel.transform);
            // The offsets pair by index with the names below: the centre is at 0, the borders at
            // ±300, and the hidden points at ±900, with left on the negative side.
            float[] xs = { 0f, -300f, 300f, -900f, 900f };
            string[] names = { "pointCenter", "pointLeftBorder", "pointRightBorder", "pointLeftHidden", "pointRightHidden" };
            for (int i = 0; i < names.Length; i++) Obj(names[i], points.transform).transform.localPosition = new Vector3(xs[i], 0f, 0f);
            GameObject holders = Obj("Categories", carousel.transform);
            // The holders are named and ordered after Categories, under a "Categories" object that
            // the controller receives as parentForAllCategories.
            foreach (string c in Categories) Obj(c, holders.transform);
            SwitchNavigatorClass navigator = Add<SwitchNavigatorClass>(carousel);
            navigator.navigatePoints = points;
            ArsenalWeaponController controller = Add<ArsenalWeaponController>(carousel);
            Set(controller, "parentForAllCategories", holders);
            // The arrows shown while the category has more weapons that way: a tap swipes one page.
            controller.next = UButton("NextArrow", carousel.transform, ">", () => controller.SwipeLeftDetected(0f)).gameObject;
            controller.previous = UButton("PreviousArrow", carousel.transform, "<", () => controller.SwipeRightDetected(0f)).gameObject;

            // UUI hands the carousel's controller to ArsenalUI; the menu camera zooms on the weapon.
            UUI uui = Add<UUI>(Obj("UUI", view));
            uui._ArsenalPanel = carousel;
            // The loading bar is created inactive and the connection error text is hidden just
            // below, so neither shows until the game turns it on.
            uui.Progressbar = Add<Image>(Element("WeaponLoadingBar", uui.transform, false));
            uui.ConnectionError = UText("ConnectionError", uui.transform);
            uui.ConnectionError.gameObject.SetActive(false);
            CameraMenuZoom zoom = Add<CameraMenuZoom>(Obj("MenuCamera", view, typeof(Camera)));
            zoom._canZoom = true;
            // The camera zooms on the same pointCenter object that the navigator uses as its
            // centre point.
            Set(zoom, "pointCenterWeapons", points.transform.Find("pointCenter"));
            // The panel sits under the carousel: SkinsUI finds the navigator among its parents.
            Panel(carousel.transform, controller);

            // The path is built from the enum's name, for example "mainScreen/mainScreenView".
            // When that view is absent, the entry button is simply not added.
            Transform mainView = map.transform.Find(UIMapScreens.mainScreen.ToString() + "/" + UIMapScreens.mainScreen.ToString() + "View");
            if (mainView != null)
                Scenes.Button<UIMapButton>(mainView, "ArsenalButton", "overviewArsenal", b => Set(b, "viewName", Node), true);

            // The overview's equipped weapons: the weapon slot's on top, the pistol slot's below, and
            // the button that swaps them.
            Transform overview = map.transform.Find(UIMapScreens.overview.ToString() + "/" + UIMapScreens.overview.ToString() + "View");
            // Like the main screen, the overview is optional: without its view, no OverviewPanel
            // or swap button is made.
            if (overview != null)
            {
                GameObject panel = Obj("OverviewPanel", overview);
                OverviewPanel op = Add<OverviewPanel>(panel);
                op.switchButton = Add<UIButtonDelegate>(Obj("SwitchWeaponsButton", panel.transform, typeof(UIButton)));
                Widgets(op);
            }
        }

        /// <summary>
        /// The menu's weapon preview loader (shared with the other menu parts that show weapons: made
        /// here only when none is there yet), its screenshot maker and glow, and the rotator.
        /// </summary>
        internal static void Loaders(Transform uiRoot)
        {
            // The search includes inactive children (the true argument), so a loader built earlier
            // by another menu part is reused even while it is hidden.
            GunPrefabLoaderToMenuScript loader = uiRoot.GetComponentInChildren<GunPrefabLoaderToMenuScript>(true);
            if (loader == null)
            {
                GameObject root = Obj("GunPrefabLoader", uiRoot);
                loader = Add<GunPrefabLoaderToMenuScript>(root);
                GameObject container = new GameObject("ContainerForWeapon");
                // The container is registered as an asset by path and kept out of the scene tree.
                // It carries "Weapon" and "ShadowParent" children for the loaded model and its
                // shadow.
                EngineLoop.RegisterAsset("Arsenal/ContainerForWeapon", container);
                Add<UISprite>(container);
                Obj("Weapon", container.transform);
                Obj("ShadowParent", container.transform);
                Add<WeaponContainerScript>(container);
                loader.ContainerForWeaponPrefab = container;
                GameObject gunLoader = new GameObject("GunLoaderIcon");
                EngineLoop.RegisterAsset("Arsenal/GunLoaderIcon", gunLoader);
                loader.GunLoaderPrefab = gunLoader;
                Set(loader, "_parentForWeaponToScreen", Obj("WeaponToScreenParent", root.transform).transform);
                // The weapon screenshots: its camera renders the loaded model into the previews.
                Set(Add<WeaponToScreen>(root), "_SecondCamera", Obj("WeaponScreenCamera", root.transform, typeof(Camera)).GetComponent<Camera>());
                Add<GlowRenderer>(root);
            }
            // This check is separate from the loader check above, so a loader found without a
            // screen container still gets one.
            if (loader.ContainerForWeaponScreen == null)
            {
                // The screenshot's holder that previews without a texture of their own get.
                GameObject screen = new GameObject("ContainerForWeaponScreen");
                EngineLoop.RegisterAsset("Arsenal/ContainerForWeaponScreen", screen);
                Add<UITexture>(screen);
                loader.ContainerForWeaponScreen = screen;
            }
            // A rotator is added to the loader's object only when none exists anywhere under
            // uiRoot, including hidden objects.
            if (uiRoot.GetComponentInChildren<WeaponRotatingController>(true) == null) Add<WeaponRotatingController>(loader.gameObject);

            // This runs on every call, outside both guards.
            WeaponModels();
        }

        /// <summary>The weapons' models of their bundles: the model with its skinned mesh.</summary>
        internal static void WeaponModels()
        {
            // For each weapon, an asset such as "uzi_model" is registered, with a child "uzi_mesh"
            // whose SkinnedMeshRenderer holds a new, empty Mesh.
            foreach (WeaponItem w in Scenes.Data.weapons)
            {
                GameObject model = new GameObject(w.itemKey + "_model");
                EngineLoop.RegisterAsset(w.itemKey + "_model", model);
                SkinnedMeshRenderer mesh = Add<SkinnedMeshRenderer>(Obj(w.itemKey + "_mesh", model.transform));
                mesh.sharedMesh = new Mesh();
            }
        }

        // ---------------- the uGUI panel ----------------

        private static Text UText(string name, Transform parent, bool localized = false, string key = "")
        {
            // The RectTransform is added with the object so that the uGUI Text placed on it has a
            // rect to lay out in.
            GameObject go = Obj(name, parent, typeof(RectTransform));
            Text t = Add<Text>(go);
            // When localized, the key is handed to UUIExtendedLocalize. The Text itself starts
            // empty unless the caller sets it, as UButton does.
            if (localized) Add<UUIExtendedLocalize>(go).key = key;
            return t;
        }

        /// <summary>A uGUI button (image, button, caption; localized: the caption's key) whose onClick runs the call the scene wires.</summary>
        private static Button UButton(string name, Transform parent, string caption, UnityAction onClick, bool localized = false)
        {
            GameObject go = Obj(name, parent, typeof(RectTransform));
            Image image = Add<Image>(go);
            Button b = Add<Button>(go);
            b.targetGraphic = image;
            // A null caption adds no text child at all (the stripes rely on this). An empty
            // caption still adds one with empty text. When localized, the caption is both the key
            // and the first text, for example "arsenalSkip".
            if (caption != null) UText(name + "Text", go.transform, localized, caption).text = caption;
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>
        /// A bare uGUI element. Passing active false creates it hidden, which is how the sale,
        /// crate, delivery and upgrade-power parts start.
        /// </summary>
        private static GameObject Element(string name, Transform parent, bool active = true)
        {
            GameObject go = Obj(name, parent, typeof(RectTransform));
            go.SetActive(active);
            return go;
        }

        private static void Panel(Transform view, ArsenalWeaponController controller)
        {
            GameObject canvas = Obj("ArsenalCanvas", view, typeof(RectTransform));
            // The canvas stays inactive while ArsenalUI and its references are added, and is
            // switched on only at the end of this method.
            canvas.SetActive(false);
            GameObject main = Element("MainArsenalPanel", canvas.transform);
            ArsenalUI ui = Add<ArsenalUI>(canvas);

            // Four upgrade stripes: the stripe image, and under its first child the elements Init finds.
            ArsenalWeaponParameters[] stripes = new ArsenalWeaponParameters[4];
            for (int i = 0; i < stripes.Length; i++)
            {
                // The stripe's index is copied for the click lambda. It equals both its position
                // in _StripesWithParameters and its typeNumber, for example 2 for the clip-size
                // stripe.
                int index = i;
                Button stripeButton = UButton("Stripe" + i, main.transform, null, () => ArsenalUI.instance.ParameterStripeButtonPressed(index));
                // UButton is given a null caption here, so it makes no text child, and Content
                // becomes the stripe's first child, where the stripe's own elements are placed.
                Transform content = Element("Content", stripeButton.transform).transform;
                Add<Image>(Element("small_stripe", content));
                Add<Image>(Element("main_icon", content));
                // Each stripe has two states, Show_state and Upgrade_state. Each state has its own
                // name label localized with the same StripeKeys entry.
                Transform show = Element("Show_state", content).transform;
                UText("parameters_Text", show);
                UText("ParameterStripeName_Text", show, true, StripeKeys[i]);
                Transform upgrade = Element("Upgrade_state", content).transform;
                Transform steps = Element("Upgrade_stripes", upgrade).transform;
                // Four step images per stripe, the same count as the four upgrade levels GameData
                // makes for each stat.
                for (int s = 0; s < 4; s++) Add<Image>(Element("Step" + s, steps));
                Text cost = UText("UpgradeCost_Text", upgrade);
                Element("money_icon", cost.transform);
                UText("UpgradeValues_Text", upgrade);
                UText("ParameterStripeName_Text", upgrade, true, StripeKeys[i]);
                ArsenalWeaponParameters p = Add<ArsenalWeaponParameters>(stripeButton.gameObject);
                p.typeNumber = i;
                stripes[i] = p;
            }
            Set(ui, "_StripesWithParameters", stripes);

            Set(ui, "WeaponTierText", UText("WeaponTierText", main.transform));
            Set(ui, "WeaponNameText", UText("WeaponNameText", main.transform));
            GameObject status = Element("WeaponStatus", main.transform);
            Set(ui, "WeaponStatusParent", status);
            Set(ui, "WeaponStatusText", UText("WeaponStatusText", status.transform, true));

            // The main button gets an empty, unlocalized caption. Its price group and sale group
            // are children of the button, and the sale group starts hidden.
            Button mainButton = UButton("MainButton", main.transform, "", () => ArsenalUI.instance.MainButtonPressed());
            Set(ui, "MainButton", mainButton);
            GameObject price = Element("ShowPriceElement", mainButton.transform);
            Set(ui, "ShowPriceElement", price);
            Set(ui, "MainButtonPriceText", UText("MainButtonPriceText", price.transform, true));
            Set(ui, "MainSoftMoneyIcon", Element("MainSoftMoneyIcon", price.transform));
            Set(ui, "MainHardMoneyIcon", Element("MainHardMoneyIcon", price.transform));

            GameObject sale = Element("SaleElement", mainButton.transform, false);
            Set(ui, "SaleElement", sale);
            Set(ui, "SaleElementCurrentPriceText", UText("SaleCurrentPrice", sale.transform));
            Set(ui, "SaleElementOldPriceText", UText("SaleOldPrice", sale.transform));
            Set(ui, "SaleElementSaleValueText", UText("SaleValue", sale.transform));
            Set(ui, "SaleSoftMoneyIcon", Element("SaleSoftMoneyIcon", sale.transform));
            Set(ui, "SaleHardMoneyIcon", Element("SaleHardMoneyIcon", sale.transform));

            GameObject crate = Element("WinFromCrateElement", main.transform, false);
            // The crate element is a map button that opens the "crates" view. It starts hidden
            // with its parent.
            Add<UIMapButton>(crate).enabled = true;
            Set(crate.GetComponent<UIMapButton>(), "viewName", "crates");
            Set(ui, "WinFromCrateElement", crate);

            // The delivery element: time left, the price to skip it, skip (eagles or free) and the video.
            GameObject delivery = Element("DeliveryElement", main.transform, false);
            UpgradeDeliveryElement deliveryElement = Add<UpgradeDeliveryElement>(delivery);
            Text deliveryTime = UText("DeliveryTimeText", delivery.transform);
            Text deliveryPrice = UText("DeliverySkipCostText", delivery.transform);
            Set(deliveryElement, "deliveryTime", deliveryTime);
            Set(deliveryElement, "deliveryPrice", deliveryPrice);
            // The eagles button and the free button both call InstantDeliveryButtonPressed, while
            // the video button calls the delivery element's own method directly.
            Set(deliveryElement, "SkipNowForEaglesButton", UButton("SkipNowForEaglesButton", delivery.transform, "arsenalSkip", () => ArsenalUI.instance.InstantDeliveryButtonPressed(), true).gameObject);
            Set(deliveryElement, "SkipNowForFreeButton", UButton("SkipNowForFreeButton", delivery.transform, "arsenalFree", () => ArsenalUI.instance.InstantDeliveryButtonPressed(), true).gameObject);
            Set(deliveryElement, "FastDeliveryButton", UButton("FastDeliveryButton", delivery.transform, "watchVideo", deliveryElement.FasterDeliveryButtonClicked, true).gameObject);
            Set(ui, "DeliveryElement", delivery);
            // ArsenalUI receives the same two Text objects the delivery element got above, so both
            // components write to the same labels.
            Set(ui, "DeliveryStateTimeText", deliveryTime);
            Set(ui, "DeliveryStateSkipCostText", deliveryPrice);

            Set(ui, "PlayButton", UButton("ArsenalPlayButton", main.transform, "mainPlay", () => ArsenalUI.instance.PlayButtonPressed(), true).gameObject);
            GameObject total = Element("MainTotalPower", main.transform);
            Set(ui, "MainTotalPowerElement", total);
            Set(ui, "MainTotalPowerText", UText("MainTotalPowerText", total.transform));
            GameObject upgradeTotal = Element("UpgradeTotalPower", main.transform, false);
            Set(ui, "UpgradeTotalPowerElement", upgradeTotal);
            Set(ui, "UpgradeTotalPowerText", UText("UpgradeTotalPowerText", upgradeTotal.transform));
            RectTransform[] bars = new RectTransform[4];
            // Four power bars under the upgrade total, collected as RectTransforms for
            // UpgradeTotalPowerStripes.
            for (int i = 0; i < bars.Length; i++) bars[i] = Element("PowerBar" + i, upgradeTotal.transform).GetComponent<RectTransform>();
            Set(ui, "UpgradeTotalPowerStripes", bars);

            GameObject categories = Element("CategoryButtons", canvas.transform);
            // Category buttons call the carousel controller directly with their index, not
            // ArsenalUI. They sit on the canvas, outside the main panel.
            for (int i = 0; i < Categories.Length; i++)
            {
                int index = i;
                UButton("Category" + Categories[i], categories.transform, CategoryKeys[i], () => controller.CategoryButtonPressed(index), true);
            }
            Set(ui, "CategoryButtonsParent", categories);
            Set(ui, "MainArsenalPanelParent", main);
            // The skins button passes true and the skins panel's back button passes false to the
            // same ArsenalUI method.
            Set(ui, "SkinsButton", UButton("SkinsButton", main.transform, "arsenalSkins", () => ArsenalUI.instance.SwitchBetweenSkinsAndArsenalButtonPressed(true), true).gameObject);
            Set(ui, "SkinsPanelParent", Skins(canvas.transform));
            // The slot popup is parented to the carousel, outside the canvas, and only its
            // SlotSelection component is kept on ArsenalUI.
            ui.slotSelectionPopup = Slots(view);
            canvas.SetActive(true);
        }

        /// <summary>The skins panel: ten skin buttons in a scroll rect, buy and equip, back to the arsenal.</summary>
        private static GameObject Skins(Transform parent)
        {
            // The skins panel starts hidden. Its component is found through GetComponent when a
            // skin, buy or equip button is clicked.
            GameObject panel = Element("SkinsPanel", parent, false);
            GameObject scroll = Element("SkinsScroll", panel.transform);
            Add<ScrollRect>(scroll);
            GameObject buttons = Element("SkinsButtons", scroll.transform);
            SkinsUI skins = Add<SkinsUI>(panel);
            // The panel always has exactly ten skin buttons, each passing its own copied index to
            // ButtonPressed. EnsureSkins gives each weapon three skins.
            for (int i = 0; i < 10; i++)
            {
                int index = i;
                Button b = UButton("Skin" + i, buttons.transform, "", () => panel.GetComponent<SkinsUI>().ButtonPressed(index));
                Label("SkinName" + i, b.transform, "");
                Add<Image>(Element("BackgroundBorder", b.transform));
                Element("PlaceForWeapon", b.transform);
                GameObject status = Element("SkinStatus", b.transform, false);
                UText("SkinStatusText", status.transform, true);
            }
            Set(skins, "_SkinsButtonsParent", buttons);
            Button buy = UButton("BuySkinButton", panel.transform, "buy", () => panel.GetComponent<SkinsUI>().OnBuyButtonPressed(), true);
            Set(skins, "BuySkinButton", buy);
            Set(skins, "EquipSkinButton", UButton("EquipSkinButton", panel.transform, "actionEquip", () => panel.GetComponent<SkinsUI>().OnEquipeButtonPressed(), true));
            Set(skins, "SkinCostText", UText("SkinCostText", buy.transform));
            Set(skins, "SoftCurrencyIcon", Element("SkinSoftIcon", buy.transform));
            Set(skins, "HardCurrencyIcon", Element("SkinHardIcon", buy.transform));
            UButton("SkinsBackButton", panel.transform, "back", () => ArsenalUI.instance.SwitchBetweenSkinsAndArsenalButtonPressed(false), true);
            return panel;
        }

        /// <summary>The slot selection popup of the arsenal: the weapon slot, the pistol slot, cancel.</summary>
        private static SlotSelection Slots(Transform parent)
        {
            // The popup starts hidden. The two slots keep this order in Slots: index 0 is the
            // weapon slot and index 1 is the pistol slot.
            GameObject go = Obj("SlotSelection", parent);
            go.SetActive(false);
            WeaponSlotButton[] slots = new WeaponSlotButton[2];
            string[] names = { "WeaponSlot", "PistolSlot" };
            for (int i = 0; i < slots.Length; i++)
            {
                GameObject slot = Obj(names[i], go.transform, typeof(UIButton));
                slots[i] = Widgets(Add<WeaponSlotButton>(slot));
            }
            SlotSelection selection = Add<SlotSelection>(go);
            Set(selection, "Slots", slots);
            Set(selection, "CancelButton", Obj("SlotCancelButton", go.transform, typeof(UIButton)));
            return selection;
        }
    }
}
