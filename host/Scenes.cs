using System;
using System.Collections.Generic;
using Galnovia.dataSynchro;
using Galnovia.FirebaseIntegration;
using UnityEngine;
using UnityEngine.SceneManagement;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The scenes of the game as Unity would load them: one builder per scene name the code loads,
    /// run from SceneManager.sceneLoaded. Each builds just the objects whose code the scene's jobs
    /// run through, with the serialized references filled before they wake.
    /// </summary>
    public static class Scenes
    {
        public const string MiniSplash = "MiniSplashScene";
        public const string Splash = "SplashScene";
        public const string MainMenu = "MainMenu";

        public static GameData Data { get; private set; }

        private static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();

        /// <summary>Starts the game as Unity does: data assets registered, the first scene loaded (it is built on the next frame).</summary>
        public static void Start()
        {
            Data = GameData.Register();
            ArsenalScene.EnsureSkins();
            MissionEndScene.Register();
            RewardsScene.RegisterPopups();
            MissionMapScene.Register();
            Builders.Clear();
            Builders[MiniSplash] = BuildMiniSplash;
            Builders[Splash] = BuildSplash;
            Builders[MainMenu] = BuildMainMenu;
            foreach (string scene in Data.missionScenes) { string s = scene; Builders[s] = () => BuildMission(s); }
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.LoadScene(MiniSplash);
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Action build;
            if (Builders.TryGetValue(scene.name, out build)) build();
            else Debug.LogError("Host: no scene named " + scene.name);
        }

        // ---------------- MiniSplashScene: the first scene ----------------

        private static void BuildMiniSplash()
        {
            GameObject ui = Root("UI Root", typeof(UIRoot), typeof(UIPanel));
            Obj("Camera", ui.transform, typeof(Camera), typeof(UICamera));
            Add<UITexture>(Obj("SplashTexture", ui.transform));
            SceneProgressBarPreloader preloader = Preloader(ui.transform, Splash);
            Set(Add<MiniSplashSceneController>(ui), "sceneProgressBarPreloader", preloader);

            Activate(SettingsScene.LocalizationRoot());
            Activate(Persistent());
            BundlesScene.BuildPersistent();
            AdsScene.BuildPersistent();
            Activate(ui, Initializer());
        }

        private static SceneProgressBarPreloader Preloader(Transform parent, string sceneName)
        {
            SceneProgressBarPreloader p = Widgets(Add<SceneProgressBarPreloader>(Obj("LoadingBar", parent)));
            Set(p, "sceneName", sceneName);
            Add<UISprite>(p.progressBar.gameObject);
            return p;
        }

        /// <summary>The bootstrap object that hands the tutorial data to TutorialManager (and makes GetTimeStamp).</summary>
        private static GameObject Initializer()
        {
            GameObject go = Root("Initializer");
            Initializer init = Add<Initializer>(go);
            init.tutorialMissions = Data.tutorialMissions;
            init.tutorialSet = Data.tutorialSet;
            return go;
        }

        /// <summary>
        /// The singletons that a scene holds with serialized data (or that must run before the code
        /// asks for them), kept for the whole run. MonoSingletons without data (FirebaseManager,
        /// SceneLoader, ...) are left to make themselves.
        /// </summary>
        private static GameObject[] Persistent()
        {
            // PersistentAssets keeps itself only through the object it sits on (PersistentObject's DontDestroyOnLoad).
            GameObject persistent = Root("PersistentObject", typeof(PersistentObject));
            PersistentAssets assets = Add<PersistentAssets>(persistent);
            // The daily tasks count in the menu and the missions: their manager goes with this object.
            Add<DailyTaskManager>(Obj("DailyTaskManager", persistent.transform));
            // Local notifications are scheduled whenever the app goes to the background, in the menu or a mission.
            Add<NotificationsManager>(Obj("NotificationsManager", persistent.transform));
            // Notes an app update (a new bundle version code) for the splash's PrefsUpdater.
            Add<Initialization>(Obj("Initialization", persistent.transform));
            assets.ranks = Data.ranks;
            assets.allWorldsMissions = Data.worlds;
            PopupLoader popups = Add<PopupLoader>(Root("PopupLoader"));
            popups.Camera2D = Obj("Camera2D", popups.transform, typeof(Camera), typeof(UICamera)).GetComponent<Camera>();
            popups.Camera3D = Obj("Camera3D", popups.transform, typeof(Camera)).GetComponent<Camera>();
            return new[]
            {
                Root("GameAnalytics", typeof(GameAnalytics), typeof(GoogleAnalyticsV4)),
                Root("BundleDownloadManager", typeof(BundleDownloadManager)),
                persistent,
                Set(Add<EquipmentManager>(Root("EquipmentManager")), "allGearsCollection", Data.gears).gameObject,
                MissionMapScene.Balance(),
                popups.gameObject,
            };
        }

        // ---------------- SplashScene ----------------

        private static void BuildSplash()
        {
            GameObject ui = Root("UI Root", typeof(UIRoot), typeof(UIPanel));
            Obj("Camera", ui.transform, typeof(Camera), typeof(UICamera));
            SplashScreenController splash = Add<SplashScreenController>(ui);
            Set(splash, "_sceneProgressBarPreloader", Preloader(ui.transform, MainMenu));
            Set(splash, "_lowRamPopup", Popup<LowRamPopup>(ui.transform, "LowRamPopup"));
            Set(splash, "_confirmRejectProgressMonit", Popup<ConfirmRejectProgressMonit>(ui.transform, "ConfirmRejectProgressMonit"));
            Set(splash, "_confirmUpdateMonit", Popup<ConfirmUpdateMonit>(ui.transform, "ConfirmUpdateMonit"));

            GameObject synchro = Root("PersistentDataSynchro");
            Add<PersistentDataSynchro>(synchro);
            Add<FirebaseSynchroBridge>(synchro);
            ProfileScene.BuildSplash(synchro);

            GameObject managers = Root("Managers");
            PrefsUpdater prefs = Add<PrefsUpdater>(Obj("PrefsUpdater", managers.transform));
            prefs.harbor = Data.worlds.missionSets[0];
            prefs.metro = Data.worlds.missionSets[1];
            StoreScene.BuildSplash();

            Activate(ui, synchro, managers);
        }

        /// <summary>A popup in the scene, inactive until shown, with the widgets its fields point at.</summary>
        public static T Popup<T>(Transform parent, string name) where T : Component
        {
            GameObject go = Obj(name, parent);
            go.SetActive(false);
            Add<UIPanel>(go);
            return Widgets(Add<T>(go));
        }

        // ---------------- MainMenu ----------------

        private static void BuildMainMenu()
        {
            GameObject ui = Root("UI Root", typeof(UIRoot), typeof(UIPanel));
            Obj("Camera", ui.transform, typeof(Camera), typeof(UICamera));
            Add<MainMenuLogic>(ui).skillLevelLabel = Label("SkillLevel", ui.transform, "");
            Add<BackButtonManager>(ui);

            GameObject topBar = Obj("TopBar", ui.transform, typeof(TopBarAlpha));
            Currency(topBar.transform, "SoftCurrency", true);
            Currency(topBar.transform, "HardCurrency", false);

            UIMap map = Add<UIMap>(Obj("UIMap", ui.transform));
            map.defaultDefaultView = UIMapScreens.mainScreen.ToString();
            UINode main = Node(map.transform, UIMapScreens.mainScreen.ToString());
            main.trackHistory = true;
            Add<MainScreen>(main.view);
            Localized("Title", main.view.transform, "mainMenu");
            Button<UIMapButton>(main.view.transform, "PlayButton", "mainPlay", b => Set(b, "viewName", UIMapScreens.missionsSetSelection.ToString()), true);

            UINode worlds = Node(map.transform, UIMapScreens.missionsSetSelection.ToString());
            worlds.hideParent = true;
            foreach (ChallengeMissionSet set in Data.worlds.missionSets)
                Localized(set.missionSetName, worlds.view.transform, set.missionNameLocalizationKey);
            Button<UIMapBackButton>(worlds.view.transform, "BackButton", "back", null, true);
            MenuNavigationScene.Build(ui.transform, map);
            ProfileScene.BuildMainMenu(ui.transform);
            RewardsScene.Build(ui.transform, map);
            SettingsScene.Build(ui.transform);
            StoreScene.Build(ui.transform, map);
            ArsenalScene.Build(ui.transform, map);
            MissionMapScene.Build(ui.transform, map);
            AdsScene.BuildMainMenu(ui.transform);
            BundlesScene.BuildMainMenu(ui.transform);
            MenuTutorialScene.Build(ui.transform);
            ShootingRangeScene.Build(ui.transform, map);
            PvPScene.Build(ui.transform);

            Activate(ui);
        }

        /// <summary>A currency counter of the top bar: a label the CurrencyListener writes through UIText.</summary>
        private static void Currency(Transform parent, string name, bool soft)
        {
            GameObject go = Obj(name, parent);
            Add<UILabel>(go);
            Add<UIText>(go);
            Add<CurrencyListener>(go).soft = soft;
        }

        /// <summary>A button: collider-less NGUI button with its caption (localized: the caption's key), and the script that handles its OnClick.</summary>
        public static T Button<T>(Transform parent, string name, string caption, Action<T> init, bool localized = false) where T : Component
        {
            GameObject go = Obj(name, parent);
            Add<UIButton>(go);
            if (localized) Localized("Label", go.transform, caption);
            else Label("Label", go.transform, caption);
            T c = Add<T>(go);
            if (init != null) init(c);
            return c;
        }

        /// <summary>A UIMap node: a UINode named after the view, its view object under it.</summary>
        public static UINode Node(Transform parent, string name)
        {
            GameObject n = Obj(name, parent);
            UINode node = Add<UINode>(n);
            node.view = Obj(name + "View", n.transform);
            node.view.SetActive(false);
            return node;
        }

        // ---------------- mission scenes ----------------

        /// <summary>A minimal mission scene: its camera and level root. The mission's own content comes with the mission jobs.</summary>
        private static void BuildMission(string scene)
        {
            GameObject level = Root(scene);
            Obj("Main Camera", level.transform, typeof(Camera));
            MissionSceneBuilder.BuildMission(scene);
            WeaponPreviewScene.BuildMission(MissionSceneBuilder.UiRoot);
            MissionEndScene.Build(level);
            MissionMapScene.BuildBriefings(MissionSceneBuilder.UiRoot, MissionSceneBuilder.Managers.GetComponent<PlayerManager>());
            TutorialScene.Build(scene, MissionSceneBuilder.UiRoot);
            SettingsScene.BuildMission(MissionSceneBuilder.Hud);
            ShootingRangeScene.BuildMission(level);
            SurvivalScene.BuildMission(level);
            Activate(level);
        }
    }
}
