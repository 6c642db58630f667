using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// Ads, Facebook and the engagement popups as the scenes hold them:
    /// on the object kept for the whole run the ad owner (Adverts), the free-energy offer
    /// (AdvertSpecialOffert) and the FacebookManager; in the main menu the free-eagles button
    /// (PromotionController), a Facebook panel with its buttons, and the popups the code loads
    /// (MenuTutorialPopup, ImageMessagePopup).
    /// </summary>
    public static class AdsScene
    {
        /// <summary>The components that live on PersistentObject (kept across scene loads): built once, at the first scene.</summary>
        public static void BuildPersistent()
        {
            GameObject persistent = GameObject.Find("PersistentObject");
            Add<Adverts>(persistent);
            Add<AdvertSpecialOffert>(persistent);
            Add<FacebookManager>(persistent);
            Add<EasyAnalyticsInit>(persistent);

            // The Google Analytics tracker's identity, filled in as the supplier wakes.
            GameObject analytics = GameObject.Find("GameAnalytics");
            GameObject supplier = Obj("GoogleAnalyticsDataSupplier", analytics.transform);
            supplier.SetActive(false);
            Add<GoogleAnalyticsDataSupplier>(supplier).googleAnalytics = analytics.GetComponent<GoogleAnalyticsV4>();
            supplier.SetActive(true);
        }

        /// <summary>The main menu's part: built under its UI root before the root wakes.</summary>
        public static void BuildMainMenu(Transform uiRoot)
        {
            Popups();
            FreeEaglesButton(uiRoot);
            FacebookPanel(uiRoot);

            // The developer option that switches the engagement server.
            GameObject engage = Obj("EngageURLSwitch", uiRoot, typeof(BoxCollider), typeof(UISprite));
            Add<UILabelExt>(Obj("EngageURLLabel", engage.transform));
            Add<EngageURLSwitchButton>(engage);
        }

        /// <summary>The top bar's free-eagles / promotion button.</summary>
        private static void FreeEaglesButton(Transform uiRoot)
        {
            GameObject go = Obj("FreeEaglesButton", uiRoot, typeof(BoxCollider), typeof(UISprite));
            GameObject icon = Obj("_PromoMainIcon", go.transform, typeof(UISprite), typeof(UITexture), typeof(AutoAtlas));
            icon.SetActive(false);
            PromotionController promo = go.AddComponent<PromotionController>();
            Set(promo, "_PromoMainIcon", icon);
            Set(promo, "promoTimer", Add<PromoTimer>(go));
            Widgets(promo);
            Label("FreeEaglesLabel", ((GameObject)Get(promo, "_FreeCurrencyGroup")).transform, "+" + PromotionController.EAGLES_FOR_ADVERT);
            Fill(promo);
        }

        /// <summary>The Facebook buttons: log in/out, connect, share (daily eagles), invite, like.</summary>
        private static void FacebookPanel(Transform uiRoot)
        {
            GameObject panel = Obj("FacebookPanel", uiRoot);

            GameObject login = Obj("FacebookLoginButton", panel.transform, typeof(BoxCollider), typeof(UISprite));
            Set(Add<FacebookLoginLogout>(login), "buttonText", Label("FacebookLoginLabel", login.transform, ""));

            GameObject connect = Obj("FacebookConnectButton", panel.transform, typeof(BoxCollider), typeof(UISprite));
            Localized("FacebookConnectLabel", connect.transform, "facebookConnect");
            Add<FacebookLogin>(connect);

            GameObject share = Obj("FacebookShare", panel.transform);
            GameObject shareButton = Obj("FacebookShareButton", share.transform, typeof(BoxCollider), typeof(UISprite));
            FacebookShare fs = share.AddComponent<FacebookShare>();
            Set(fs, "shareButton", Add<UIButtonDelegate>(shareButton));
            Set(fs, "eagleAmount", Label("FacebookShareEagles", shareButton.transform, ""));

            GameObject invite = Obj("FacebookInviteButton", panel.transform, typeof(BoxCollider), typeof(UISprite));
            Localized("FacebookInviteLabel", invite.transform, "friendInviteHeader");
            Add<FacebookInviteFriend>(invite);

            GameObject like = Obj("FacebookLikeButton", panel.transform, typeof(BoxCollider), typeof(UISprite));
            Localized("FacebookLikeLabel", like.transform, "facebookLike");
            Add<FacebookLike>(like);
        }

        /// <summary>The popup bundle's MenuTutorialPopup (offers, engagement messages) and ImageMessagePopup.</summary>
        private static void Popups()
        {
            GameObject go = PopupRoot("MenuTutorialPopup");
            MenuTutorialPopup menu = go.AddComponent<MenuTutorialPopup>();
            menu.okButton = Obj("okButton", go.transform, typeof(BoxCollider), typeof(UISprite), typeof(UIButtonDelegate));
            menu.cancelButton = Obj("cancelButton", go.transform, typeof(BoxCollider), typeof(UISprite), typeof(UIButtonDelegate));
            menu.okButtonLabel = Text("okButtonLabel", menu.okButton.transform);
            menu.cancelButtonLabel = Text("cancelButtonLabel", menu.cancelButton.transform);
            Widgets(menu);
            Fill(menu);

            GameObject image = PopupRoot("ImageMessagePopup");
            Widgets(Add<ImageMessagePopup>(image));
        }

        private static UIText Text(string name, Transform parent)
        {
            GameObject go = Obj(name, parent, typeof(UILabel));
            return Add<UIText>(go);
        }

        private static GameObject PopupRoot(string name)
        {
            GameObject go = new GameObject(name);
            EngineLoop.RegisterAsset(name + "-Prefab", go);
            Add<UIPanel>(go);
            return go;
        }
    }
}
