using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The mission scene's parts for pause/resume/restart/exit, the end of a mission and the
    /// in-mission items: the pause button, the boost and powerup buttons, the failed screen (in the
    /// scene), the item data, and the popups PopupLoader takes from the popup bundle (pause popup,
    /// success popup, purchase popup). The mission itself (player, waves, PlayerManager) is
    /// MissionScene's.
    /// </summary>
    public static class MissionEndScene
    {
        /// <summary>
        /// The in-mission items (medkit, grenade, adrenaline, the four powerups, and the kevlar the
        /// mission's PlayerHealth wears, "Items/kevlar"), made once per start.
        /// </summary>
        public static MissionItems Items { get; private set; }

        /// <summary>Data and popups; called once from the host's start.</summary>
        public static void Register()
        {
            Items = MissionItems.Make();
            // What the worlds pay per kill in a mission and in survival (their set assets' values).
            foreach (ChallengeMissionSet set in Scenes.Data.worlds.missionSets)
            {
                if (set.rewardForKillsInMissions == 0) set.rewardForKillsInMissions = 10 + 5 * (int)set.world;
                if (set.survivalRewardForKills == 0) set.survivalRewardForKills = 20 + 5 * (int)set.world;
            }
            // Each world's set asset is named after its world, as BoostItemDisplay reads it
            // (currentSet.name "harbor": no boosts in the first harbor missions).
            foreach (ChallengeMissionSet set in Scenes.Data.worlds.missionSets) set.name = set.missionSetName;
            PausePopup();
            SuccessPopup();
        }

        /// <summary>
        /// Adds this part of a mission scene under the level root (called by the mission builder,
        /// before the level wakes): the HUD buttons go under the HUD root when there is one.
        /// </summary>
        public static void Build(GameObject level)
        {
            List<GameObject> parts = new List<GameObject>();
            Transform hud = null;
            PlayerManager pm = null;
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                if (hud == null) hud = FindDeep(root.transform, "GameHud");
                if (pm == null) pm = root.GetComponentInChildren<PlayerManager>(true);
            }
            if (hud == null) hud = Part("GameHud", level.transform, parts).transform;

            GameObject pause = Part("PauseButton", hud, parts);
            Add<UIButton>(pause);
            Add<PauseButton>(pause);

            BoostDisplay(Part("BoostItemDisplay", hud, parts));
            Powerups(Part("PowerupButton", hud, parts), hud);
            Reminders(Part("Reminders", hud, parts));
            bool strips = false;
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
                strips |= FindDeep(root.transform, "topStrip") != null;
            if (!strips) MovieStrips(Part("MovieStrips", hud.parent != null ? hud.parent : level.transform, parts));

            MissionFailedScreen failed = pm != null ? pm.missionFailedScreen : null;
            if (failed == null)
            {
                GameObject go = Obj("MissionFailedScreen", hud.parent != null ? hud.parent : level.transform);
                go.SetActive(false);
                failed = Add<MissionFailedScreen>(go);
            }
            FailedScreen(failed);
            if (pm != null) pm.missionFailedScreen = failed;

            // Woken together once filled, as the scene's objects are.
            foreach (GameObject go in parts) go.SetActive(true);
        }

        /// <summary>A new object, inactive until the part is filled.</summary>
        private static GameObject Part(string name, Transform parent, List<GameObject> parts)
        {
            GameObject go = Obj(name, parent);
            go.SetActive(false);
            parts.Add(go);
            return go;
        }

        private static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                Transform f = FindDeep(c, name);
                if (f != null) return f;
            }
            return null;
        }

        // ---------------- pause popup ----------------

        /// <summary>The pause popup with its resume, restart and exit buttons.</summary>
        private static void PausePopup()
        {
            GameObject go = new GameObject("GamePausedPopup");
            EngineLoop.RegisterAsset("GamePausedPopup-Prefab", go);
            Add<UIPanel>(go);
            GamePausedPopup popup = Widgets(Add<GamePausedPopup>(go));
            Transform panel = popup.mainPanel.transform;
            Scenes.Button<ResumeGame>(panel, "ResumeButton", "pauseResume", null, true);
            Scenes.Button<RestartLevelButton>(panel, "RestartButton", "pauseRestart", null, true);
            Scenes.Button<ExitToMainMenuButton>(panel, "ExitButton", "pauseExit", null, true);
        }

        // ---------------- end of the mission ----------------

        /// <summary>
        /// The success popup: stars with their bars, the coin counters, the XP view, next / retry /
        /// double-reward buttons, and the intro clip whose events start each star.
        /// </summary>
        private static void SuccessPopup()
        {
            GameObject go = new GameObject("MissionSuccessPopup");
            EngineLoop.RegisterAsset("MissionSuccessPopup-Prefab", go);
            Add<UIPanel>(go);
            Add<Animator>(go);
            Transform t = go.transform;
            MissionSuccessPopup p = Add<MissionSuccessPopup>(go);

            Set(p, "missionCompleteLabel", Localized("MissionCompleteLabel", t, "missionComplete"));
            Set(p, "currentLevel", Label("CurrentLevel", t, ""));
            // The coin counters count on the popup's reward events: the total (the label that
            // pulses), the mission's reward with its star bonuses, and the kills' bonus.
            Set(p, "plusCoinValue", Count(Label("PlusCoinValue", t, "0"), "AllReward", ""));
            Count(Label("MissionReward", t, "0"), "MainReward", "");
            Count(Label("KillsReward", t, "0"), "BonusReward", "");
            Set(p, "moveCash1", Label("MainRewardCash", t, "0"));
            Set(p, "moveCash2", Label("HealthStarCash", t, "0"));
            Set(p, "moveCash3", Label("HeadshotStarCash", t, "0"));
            Set(p, "nextButton", Tap(t, "NextButton", "missionNext"));
            // Retry: the mission's restart (RestartLevelButton, as on the failed screen), and the
            // popup's own Hide as the button's onClick.
            UIButtonDelegate retry = Tap(t, "RetryButton", "SuggestionPopupRetryButton");
            Add<RestartLevelButton>(retry.gameObject);
            Add<UIButton>(retry.gameObject).onClick.Add(new EventDelegate(p, "Hide"));
            Set(p, "retryButton", retry);
            Set(p, "doubleRewardButton", Tap(t, "DoubleRewardButton", "x2"));

            UIAtlas atlas = Atlas();
            Star(p, t, atlas, "complete", "completion", "completeContent", "CompletePercentageEvt");
            Star(p, t, atlas, "headshot", "headshots", "headshotsContent", "HeadshotsPercentageEvt");
            Star(p, t, atlas, "health", "health", "healthContent", "HealthStarPercentageEvt");
            Set(p, "starShader", Shader.Find("Unlit/Greyscale"));

            GameObject xp = Obj("Experience", t);
            MissionSuccessExperienceView view = Add<MissionSuccessExperienceView>(xp);
            UIProgressBar bar = Add<UIProgressBar>(Obj("XpBar", xp.transform));
            bar.foregroundWidget = Add<UISprite>(Obj("XpFill", bar.transform));
            Set(view, "_ProgressBar", bar);
            Set(view, "_RankNameAndNumber", Label("RankName", xp.transform, ""));
            Set(view, "_ExpBeforeSlashAfter", Label("Experience", xp.transform, ""));
            Set(p, "experienceView", view);

            // The coin fly-over animations the star rewards trigger.
            Add<CashMoveAnim>(With<Animator>(Obj("CashMove1", t)));
            Add<cashMoveAnim2>(With<Animator>(Obj("CashMove2", t)));
            Add<CashMoveAnim3>(With<Animator>(Obj("CashMove3", t)));

            // The intro clip: its events start the complete, headshot and health stars.
            ClipEvents clip = go.AddComponent<ClipEvents>();
            clip.times = new[] { 0.5f, 1.5f, 2.5f };
            clip.functions = new[] { "AnimateCompleteStarAnimEvent", "AnimateHeadshotStarAnimEvent", "AnimateHealthStarAnimEvent" };
        }

        /// <summary>
        /// One star row: a row widget holding the value label (the popup fades the row in; the label
        /// counts up to the star's percentage on its event), the star, its icon, bar, particles and content.
        /// </summary>
        private static void Star(MissionSuccessPopup p, Transform parent, UIAtlas atlas, string name, string labelField, string contentField, string percentEvent)
        {
            GameObject row = Obj(Cap(name) + "Row", parent);
            Add<UIWidget>(row);
            Set(p, labelField, Count(Label(Cap(labelField), row.transform, "0"), percentEvent, "%"));
            UISprite star = Add<UISprite>(Obj(Cap(name) + "Star", row.transform));
            star.atlas = atlas;
            star.gameObject.SetActive(false);
            Set(p, name + "Star", star);
            Set(p, name + "Icon", Add<UISprite>(Obj(Cap(name) + "Icon", row.transform)));
            Set(p, name + "ProgressBar", Add<UISprite>(Obj(Cap(name) + "Bar", row.transform)));
            Set(p, name + "StarParticle", Obj(Cap(name) + "Particles", row.transform).AddComponent<ParticleSystem>());
            Set(p, contentField, Add<UIWidget>(Obj(Cap(name) + "Content", row.transform)));
            Set(p, name + "NameLabel", Localized(Cap(name) + "Name", row.transform, "star" + Cap(name)));
        }

        private static UIAtlas Atlas()
        {
            GameObject go = new GameObject("MissionSummaryAtlas");
            EngineLoop.RegisterAsset("Atlases/MissionSummaryAtlas", go);
            UIAtlas atlas = go.AddComponent<UIAtlas>();
            atlas.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
            return atlas;
        }

        /// <summary>
        /// The failed screen (inactive until PlayerManager shows it): its mission label, the quit,
        /// upgrade and retry buttons, and its clip, whose events pay the kills and then enable the
        /// buttons' colliders.
        /// </summary>
        private static void FailedScreen(MissionFailedScreen screen)
        {
            GameObject go = screen.gameObject;
            if (go.GetComponent<Animator>() == null) Add<Animator>(go);
            if (screen.missionNameLabel == null) screen.missionNameLabel = Label("MissionName", go.transform, "");
            Set(screen, "_quitBtn", FailedButton<GameButtonBackToMainMenu>(screen, "_quitBtn", "QuitButton", "quitHeader"));
            Set(screen, "_upgradeBtn", FailedButton<SwitchSceneMapButton>(screen, "_upgradeBtn", "UpgradeButton", "overviewUpgrade"));
            Set(screen, "_retryBtn", FailedButton<RestartLevelButton>(screen, "_retryBtn", "RetryButton", "SuggestionPopupRetryButton"));
            // The kills' coins and the completion, counted up and filled on the screen's events.
            Count(Label("FailedCoins", go.transform, "0"), "MissionFailed.CountCoins", "");
            Count(Label("FailedPercentage", go.transform, "0"), "MissionFailed.CountProcent", "%");
            Add<FillSpriteOverTime>(Obj("FailedCompletionFill", go.transform, typeof(UISprite))).eventName = "MissionFailed.Fill";
            ClipEvents clip = go.AddComponent<ClipEvents>();
            clip.times = new[] { 0f, 1f };
            clip.functions = new[] { "MissionFailedAnimStarted", "MissionFailedAnimFinish" };
        }

        /// <summary>The screen's button object (the one it holds, or a new one), with its script and a collider enabled later.</summary>
        private static GameObject FailedButton<T>(MissionFailedScreen screen, string field, string name, string key) where T : Component
        {
            GameObject button = Get(screen, field) as GameObject;
            if (button == null) button = Obj(name, screen.transform);
            button.name = name;
            if (button.GetComponent<UIButton>() == null) Add<UIButton>(button);
            if (button.GetComponentInChildren<UILabel>(true) == null) Localized("Label", button.transform, key);
            T script = Add<T>(button);
            SwitchSceneMapButton map = script as SwitchSceneMapButton;
            if (map != null) map.viewName = "arsenalUI";
            BoxCollider box = button.GetComponent<BoxCollider>();
            if (box == null) box = button.AddComponent<BoxCollider>();
            box.enabled = false;
            return button;
        }

        // ---------------- in-mission items ----------------

        /// <summary>The grenade, medkit and adrenaline buttons with their counters and rings.</summary>
        private static void BoostDisplay(GameObject go)
        {
            BoostItemDisplay d = Add<BoostItemDisplay>(go);
            d.grenadeItem = Items.grenade;
            d.medkitItem = Items.medkit;
            d.adrenilneItem = Items.adrenaline;
            d.grenadeDelegate = Tap(go.transform, "GrenadeButton", "grenade");
            d.medkitDelegate = Tap(go.transform, "MedkitButton", "medkit");
            d.adrenilneDelegate = Tap(go.transform, "AdrenalineButton", "adrenaline");
            d.grenades = Label("GrenadesCount", d.grenadeDelegate.transform, "0");
            d.medkits = Label("MedkitsCount", d.medkitDelegate.transform, "0");
            d.adrenalines = Label("AdrenalinesCount", d.adrenilneDelegate.transform, "0");
            d.grenadesRadial = Add<UISprite>(Obj("GrenadesRing", d.grenadeDelegate.transform));
            d.medkitsRadial = Add<UISprite>(Obj("MedkitsRing", d.medkitDelegate.transform));
            d.adrenalinesRadial = Add<UISprite>(Obj("AdrenalinesRing", d.adrenilneDelegate.transform));
            d.medkitUseSound = Add<AudioSource>(Obj("MedkitSound", go.transform));
            d.adrenalineUseSound = Add<AudioSource>(Obj("AdrenalineSound", go.transform));
        }

        /// <summary>
        /// The powerup button and its picker: each picker row holds the item's BoostItem (the shop
        /// entry that buys it through PersistentDataAccessors.BuyPowerup) and a use button whose
        /// click is the scene's event delegate PowerupButton.UsePowerup(item).
        /// </summary>
        private static void Powerups(GameObject go, Transform hud)
        {
            Add<UIButton>(go);
            PowerupButton b = Add<PowerupButton>(go);
            b.progressBar = Add<UISprite>(Obj("PowerupProgress", go.transform));
            b.buyPowerupIcon = Add<UISprite>(Obj("BuyPowerupIcon", go.transform));
            b.immortalityIcon = Add<UISprite>(Obj("ImmortalityIcon", go.transform));
            b.slowMotionIcon = Add<UISprite>(Obj("SlowMotionIcon", go.transform));
            b.doubleDamageIcon = Add<UISprite>(Obj("DoubleDamageIcon", go.transform));
            b.unlimitedAmmoIcon = Add<UISprite>(Obj("UnlimitedAmmoIcon", go.transform));
            b.cooldownIcon = Add<UISprite>(Obj("CooldownIcon", go.transform));

            GameObject picker = Obj("PowerupPicker", hud);
            picker.SetActive(false);
            b.powerupPopup = picker;
            foreach (PowerupItem item in new PowerupItem[] { Items.slowMotion, Items.dieHard, Items.awesomeAmmo, Items.megaClip })
            {
                PowerupItem it = item;
                // The picker's row: the item's shop entry (BoostItem: its info on a click, price,
                // count owned, buy button) and its use button.
                GameObject row = Obj("Item_" + item.itemKey, picker.transform);
                BoostItem shop = Add<BoostItem>(row);
                shop.itemType = item;
                shop.itemDescription = item.itemKey + "Desc";
                shop.priceLabel = Label("Price_" + item.itemKey, row.transform, "");
                shop.currentQuantity = Label("Count_" + item.itemKey, row.transform, "");
                shop.buyButton = Tap(row.transform, "Buy_" + item.itemKey, "buy");
                GameObject entry = Obj("Use_" + item.itemKey, row.transform);
                Localized("Label", entry.transform, item.localizedNameKey);
                // The use button's onClick: the scene's event delegate PowerupButton.UsePowerup(item).
                EventDelegate.Add(Add<UIButton>(entry).onClick, () => b.UsePowerup(it));
            }
            // The picker closes on the use's event.
            EnableOnEvent onUse = Add<EnableOnEvent>(go);
            onUse.target = picker;
            onUse.eventName = "BoostButtonClicked";
            GameObject close = Obj("ClosePicker", picker.transform);
            EventDelegate.Add(Add<UIButton>(close).onClick, () => picker.SetActive(false));
        }

        /// <summary>
        /// The boost reminders: the medkit one, shown once health runs low (MedkitReminderListener),
        /// and the grenade one, shown on its event with a free grenade (GrenadeReminderListener).
        /// </summary>
        private static void Reminders(GameObject go)
        {
            GameObject medkit = Obj("MedkitReminder", go.transform);
            Add<Animator>(medkit);
            Add<BoostReminder>(medkit).showAndHideEventName = "ShowAndHideMedkitReminder";
            Add<MedkitReminderListener>(medkit);

            GameObject grenade = Obj("GrenadeReminder", go.transform);
            Add<Animator>(grenade);
            BoostReminder reminder = Add<BoostReminder>(grenade);
            reminder.showEventName = "ShowGrenadeReminder";
            reminder.hideEventName = "HideGrenadeReminder";
            Set(Add<GrenadeReminderListener>(grenade), "_GrenadeBoostReminder", reminder);
            // The highlight it puts over the grenade button while it shows.
            GameObject highlight = Obj("GrenadeHighlight", grenade.transform, typeof(UISprite));
            highlight.SetActive(false);
            Set(reminder, "_HighlightingItem", highlight.GetComponent<UISprite>());
            Set(reminder, "_ItemToBeHighlighted", go.transform.parent.GetComponentInChildren<BoostItemDisplay>(true).grenadesRadial);
        }

        /// <summary>
        /// The cinema strips the briefing's start and the cutscenes slide (each strip beside its
        /// "destination" mark), when the mission scene has none.
        /// </summary>
        private static void MovieStrips(GameObject go)
        {
            foreach (string side in new[] { "top", "bottom" })
            {
                GameObject holder = Obj(side + "Strips", go.transform);
                GameObject strip = Obj(side + "Strip", holder.transform);
                Add<UISprite>(strip);
                strip.transform.localPosition = new Vector3(0f, side == "top" ? 400f : -400f, 0f);
                Obj("destination", holder.transform).transform.localPosition = new Vector3(0f, side == "top" ? 300f : -300f, 0f);
            }
        }

        // ---------------- helpers ----------------

        /// <summary>A button whose caption UUIExtendedLocalize takes from the translations (a key the data lacks stays as it is).</summary>
        public static UIButtonDelegate Tap(Transform parent, string name, string key)
        {
            GameObject go = Obj(name, parent);
            Localized("Label", go.transform, key);
            return Add<UIButtonDelegate>(go);
        }

        /// <summary>A label that counts from one value to another on the popup's event (UILabelCounter).</summary>
        private static UILabel Count(UILabel label, string eventName, string suffix)
        {
            UILabelCounter counter = Add<UILabelCounter>(label.gameObject);
            counter.countOnEvent = eventName;
            counter.sufix = suffix;
            return label;
        }

        private static GameObject With<T>(GameObject go) where T : Component
        {
            Add<T>(go);
            return go;
        }

        private static string Cap(string s) { return char.ToUpper(s[0]) + s.Substring(1); }
    }

    /// <summary>The item assets the mission's HUD and the player hold.</summary>
    public sealed class MissionItems
    {
        public MedikitItem medkit;
        public GrenadeItem grenade;
        public BulletTimeItem adrenaline;
        public BulletTimeItem slowMotion;
        public DieHardItem dieHard;
        public AwesomeAmmoItem awesomeAmmo;
        public MegaClipItem megaClip;
        public KevlarItem kevlar;

        public static MissionItems Make()
        {
            MissionItems m = new MissionItems();
            m.medkit = Item<MedikitItem>("medkit", 3, 10f, x => x.restorePercent = 0.5f);
            m.grenade = Item<GrenadeItem>("grenade", 3, 0f, null);
            m.adrenaline = Item<BulletTimeItem>("adrenaline", 3, 6f, null);
            m.slowMotion = Item<BulletTimeItem>("slowMotion", 2, 8f, null);
            m.dieHard = Item<DieHardItem>("die_hard", 2, 8f, null);
            m.awesomeAmmo = Item<AwesomeAmmoItem>("awesome_ammo", 2, 10f, x => x.multiplier = 2f);
            m.megaClip = Item<MegaClipItem>("mega_clip", 2, 10f, null);
            // The kevlar's health by upgrade level: none until it is upgraded in the arsenal.
            float[] kevlarHealth = { 0f, 2.5f, 5f, 7.5f };
            GearItemUpgrade[] levels = new GearItemUpgrade[kevlarHealth.Length];
            for (int i = 0; i < levels.Length; i++)
            {
                int level = i;
                levels[i] = Asset<GearItemUpgrade>("", x =>
                {
                    x.name = "kevlar_health_" + level;
                    x.theValue = kevlarHealth[level];
                    Set(x, "price", 50 * level);
                });
            }
            m.kevlar = Asset<KevlarItem>("Items/kevlar", x =>
            {
                x.itemKey = "kevlar";
                x.gearName = "KEVLAR";
                x.upgradesHealth = levels;
                Set(x, "price", 20);
                Set(x, "currencyTypeIsSoft", false);
            });
            return m;
        }

        private static T Item<T>(string key, int price, float duration, Action<T> init) where T : PowerupItem
        {
            return Asset<T>("Items/" + key, x =>
            {
                x.itemKey = key;
                x.gearName = key.ToUpper();
                x.localizedNameKey = key;
                x.consumable = true;
                x.duration = duration;
                Set(x, "price", price);
                Set(x, "currencyTypeIsSoft", false);
                if (init != null) init(x);
            });
        }
    }

    /// <summary>
    /// Unity's animation system for one clip whose events the game's code relies on: from the
    /// moment the object is enabled, each event calls its function on the object's scripts at its
    /// time on the clip (as Unity's animation events do, through SendMessage).
    /// </summary>
    public sealed class ClipEvents : MonoBehaviour
    {
        public float[] times = new float[0];
        public string[] functions = new string[0];

        private float _time;
        private int _next;

        private void OnEnable()
        {
            _time = 0f;
            _next = 0;
        }

        private void Update()
        {
            _time += Time.deltaTime;
            while (_next < times.Length && _time >= times[_next])
            {
                string function = functions[_next++];
                gameObject.SendMessage(function, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
