using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// Menu navigation in the main menu: the hub (MenuHubController) whose buttons are
    /// UIMapButtons to the UIMap's nodes, a node with a child node, the back button along the UIMap
    /// history (UIMapBackButton), the previous-view button along BackButtonManager's list, and a
    /// disabled map button.
    /// </summary>
    public static class MenuNavigationScene
    {
        public static void Build(Transform uiRoot, UIMap map)
        {
            UINode main = FindOrNode(map.transform, UIMapScreens.mainScreen.ToString());
            UINode worlds = FindOrNode(map.transform, UIMapScreens.missionsSetSelection.ToString());
            UINode overview = FindOrNode(map.transform, UIMapScreens.overview.ToString());
            // A child node: its parent's view stays on while it shows (hideParent off).
            UINode stats = Scenes.Node(overview.transform, "overviewStats");
            main.trackHistory = worlds.trackHistory = overview.trackHistory = stats.trackHistory = true;
            Localized("OverviewTitle", overview.view.transform, "overviewTitle");
            Localized("StatsTitle", stats.view.transform, "overviewStats");
            Localized("WorldsTitle", worlds.view.transform, "worldSelection");
            MapButton("StatsButton", overview.view.transform, stats.name, null);

            BackButtonManager back = uiRoot.GetComponentInChildren<BackButtonManager>();
            if (back == null) back = Add<BackButtonManager>(uiRoot.gameObject);
            // The device's back key clicks it.
            Add<UIMapBackButton>(Obj("MapBackButton", uiRoot, typeof(OnClickOnBackButton)));
            Set(MapButton("PreviousViewButton", uiRoot, main.name, back), "goBack", true);

            // The hub: the menu button opens the row of buttons, each one goes to a node and closes it.
            GameObject hubObj = Obj("MenuHub", uiRoot);
            Add<Animator>(hubObj);
            UIButtonDelegate menuButton = Add<UIButtonDelegate>(Obj("MenuButton", hubObj.transform));
            UIWidget row = Add<UIWidget>(Obj("HubButtons", hubObj.transform));
            string[] targets = { worlds.name, overview.name, main.name };
            UIButtonDelegate[] buttons = new UIButtonDelegate[targets.Length + 1];
            for (int i = 0; i < targets.Length; i++)
                buttons[i] = Add<UIButtonDelegate>(MapButton("Hub_" + targets[i], row.transform, targets[i], back).gameObject);
            // Locked for now: a disabled map button does nothing when clicked.
            UIMapButton locked = MapButton("Hub_lockedOverview", row.transform, overview.name, back);
            Set(locked, "isEnabled", false);
            buttons[targets.Length] = Add<UIButtonDelegate>(locked.gameObject);
            UIButtonDelegate close = Add<UIButtonDelegate>(Obj("CloseHubButton", row.transform));
            row.gameObject.SetActive(false);
            MenuHubController hub = Add<MenuHubController>(hubObj);
            Set(hub, "menuButton", menuButton);
            Set(hub, "buttonsWidget", row);
            Set(hub, "buttons", buttons);
            Set(hub, "closeButton", close);
        }

        /// <summary>A UIMapButton (with its NGUI button and highlight sprites) that shows the named view.</summary>
        private static UIMapButton MapButton(string name, Transform parent, string view, BackButtonManager back)
        {
            GameObject go = Obj(name, parent);
            Add<UIButton>(go);
            UISelectSprite select = Add<UISelectSprite>(go);
            select.normal = Add<UISprite>(Obj("normal", go.transform));
            select.highlight = Add<UISprite>(Obj("highlight", go.transform));
            UIMapButton button = Add<UIMapButton>(go);
            Set(button, "viewName", view);
            Set(button, "selectable", select);
            if (back != null) Set(button, "backButtonManager", back);
            return button;
        }

        /// <summary>The map's node of that name, made if no other builder made it.</summary>
        private static UINode FindOrNode(Transform map, string name)
        {
            Transform t = map.Find(name);
            UINode node = t != null ? t.GetComponent<UINode>() : null;
            return node != null ? node : Scenes.Node(map, name);
        }
    }
}
