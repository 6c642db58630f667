using System.Collections.Generic;
using UnityEditor.Animations;
using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The mission map and its launch, the energy and the briefings: in the
    /// main menu the top bar's EnergyPanel, a button per world in the world selection, a view per
    /// world listing its missions (each button opens the BriefingPanel on its mission, as the scene's
    /// NGUI onClick would), the briefing node with its ChallengeMissionSlot; the popups the code loads
    /// by name (NotEnoughEnergyPopup, MissionWarningPopup, InGameBriefing); a weapon trial mission
    /// and a mission with a story briefing; the menu's weapon preview loader when no other part
    /// made one; and in a mission scene the story briefing and the weapon trial briefing (with its
    /// reroll clip) of the PlayerManager.
    /// </summary>
    public static class MissionMapScene
    {
        /// <summary>The UIMap node holding the BriefingPanel.</summary>
        public const string BriefingNode = "missionBriefing";
        public const string StartButton = "StartMissionButton";
        public const string LockedButton = "LockedMissionButton";
        public const string TrialButton = "WeaponTrialButton";

        /// <summary>The weapon trial mission of the first world (missionType weaponTrial, set by code only).</summary>
        public static ChallengeMission TrialMission { get; private set; }

        /// <summary>The mission whose scene shows the story briefing instead of the popup briefing.</summary>
        public static ChallengeMission StoryMission { get; private set; }

        /// <summary>Weapons drawn by the weapon trial briefing, and their weights.</summary>
        public static readonly string[] TrialWeapons = { "ak-47", "m60", "mk11", "f2000" };
        public static readonly int[] TrialWeights = { 1, 3, 2, 4 };
        /// <summary>The trial briefing's reroll clip: it draws the weapon halfway and frees the change button at its end.</summary>
        public const float RerollLength = 0.5f;

        // ---------------- assets: popups and mission data ----------------

        /// <summary>Registers the popup prefabs and the mission data these jobs add.</summary>
        public static void Register()
        {
            RegisterNotEnoughEnergyPopup();
            RegisterMissionWarningPopup();
            RegisterInGameBriefing();

            ChallengeMissionSet harbor = Scenes.Data.worlds.missionSets[0];
            ChallengeMission survival = harbor.survival[0];
            TrialMission = Asset<ChallengeMission>("Missions/harbor/weaponTrial", m =>
            {
                // The survival's level, with a task the level's own five enemies meet.
                m.missionScene = Asset<MissionScene>("Missions/harbor/weaponTrialScene", s =>
                {
                    s.missionName = "weaponTrial";
                    s.sceneName = survival.SceneName;
                    s.checkpointName = "trial";
                    s.mainTask = Asset<TaskKill>("Missions/harbor/weaponTrialTask", t => { t.amount = 5; t.header = "kill"; t.description = "Kill {amount} enemies"; t.finishImmediately = true; });
                });
                m.energyRequired = 0;
                m.xpReward = 10;
                m.globalBalance = survival.globalBalance;
                Set(m, "enemiesBalance", survival.EnemiesBalance);
                Set(m, "throwersBalance", survival.ThrowersBalance);
            });
            TrialMission.missionSet = harbor;
            TrialMission.missionType = ChallengeMission.Type.weaponTrial;

            StoryMission = harbor.specOps[0];
            StoryMission.useStoryBriefing = true;
        }

        /// <summary>The ChallengeBalance a scene holds: the weapons whose trial is followed by their offer.</summary>
        public static GameObject Balance()
        {
            ChallengeBalance b = Add<ChallengeBalance>(Root("ChallengeBalance"));
            foreach (string key in TrialWeapons) b.survivalWeapons.Add(Scenes.Data.weapons.Find(w => w.itemKey == key));
            return b.gameObject;
        }

        private static AnimationClip Clip(string name)
        {
            AnimationClip clip = new AnimationClip();
            clip.name = name;
            clip.SetCurve("", typeof(Transform), "localScale.x", AnimationCurve.Linear(0f, 0.8f, 0.3f, 1f));
            return clip;
        }

        /// <summary>A prefab root: registered first, so nothing on it wakes (PopupLoader's copies do).</summary>
        private static GameObject PrefabRoot(string name)
        {
            GameObject go = new GameObject(name);
            EngineLoop.RegisterAsset(name + "-Prefab", go);
            Add<UIPanel>(go);
            return go;
        }

        /// <summary>An NGUI button with its caption (localized: the caption's key).</summary>
        private static GameObject ButtonObj(string name, Transform parent, string caption, bool localized = false)
        {
            GameObject go = Obj(name, parent);
            Add<UIButton>(go);
            if (localized) Localized("Label", go.transform, caption);
            else Label("Label", go.transform, caption);
            return go;
        }

        private static void RegisterNotEnoughEnergyPopup()
        {
            GameObject go = PrefabRoot("NotEnoughEnergyPopup");
            NotEnoughEnergyPopup p = Add<NotEnoughEnergyPopup>(go);
            p.animationClip = Clip("EnergyPopupInOut");
            p.backButton = Add<UIButtonDelegate>(ButtonObj("EnergyPopupBackButton", go.transform, "X"));
            p.notEnoughTitle = Localized("NotEnoughEnergyTitle", go.transform, "energyNotEnough").gameObject;
            p.buyEnergyTitle = Localized("BuyEnergyTitle", go.transform, "energyBuy").gameObject;
            p.refillForEaglesButton = ButtonObj("RefillEnergyButton", go.transform, "energyRefill", true);
            p.requiredEagles = Label("RequiredEagles", p.refillForEaglesButton.transform, "");
            p.watchAdButton = ButtonObj("WatchAdForEnergyButton", go.transform, "watchVideo", true);
            p.timerAndDescription = Label("EnergyTimer", go.transform, "");
        }

        private static void RegisterMissionWarningPopup()
        {
            GameObject go = PrefabRoot("MissionWarningPopup");
            MissionWarningPopup p = Add<MissionWarningPopup>(go);
            p.backButton = ButtonObj("WarningBackButton", go.transform, "X");
            p.playButton = ButtonObj("WarningPlayButton", go.transform, "warningPlayAnyway", true);
            p.arsenalButton = ButtonObj("WarningArsenalButton", go.transform, "overviewArsenal", true);
            p.weakWeaponLabel = Localized("WeakWeaponLabel", go.transform, "warningWeakWeapon").gameObject;
            p.orLabel = Localized("OrLabel", go.transform, "warningOr").gameObject;
            p.upgradePanel = Obj("UpgradePanel", go.transform);
            p.upgradeButton = Add<UIWeaponUpgradeMapButton>(ButtonObj("UpgradeWeaponButton", p.upgradePanel.transform, "overviewUpgrade", true));
            p.secondaryUpgradeButton = Add<UIWeaponUpgradeMapButton>(ButtonObj("UpgradeOtherWeaponButton", go.transform, "overviewUpgrade", true));
            p.buyPanel = Obj("BuyPanel", go.transform);
            p.buyButtonNormal = ButtonObj("BuyWeaponButton", p.buyPanel.transform, "buy", true);
            p.buyBasicPanel = Obj("BuyBasicPanel", go.transform);
            p.buyButtonBasic = ButtonObj("BuyBasicWeaponButton", p.buyBasicPanel.transform, "buy", true);
            p.sniperRequiredPanel = Obj("SniperRequiredPanel", go.transform);
            p.buyButtonSniperRequired = ButtonObj("BuySniperButton", p.sniperRequiredPanel.transform, "buy", true);
            p.equipPanel = Obj("EquipPanel", go.transform);
            p.equipButton = ButtonObj("EquipSniperButton", p.equipPanel.transform, "actionEquip", true);
            // The panels' labels, icons and currency marks, named after their fields, in their panel.
            foreach (System.Reflection.FieldInfo f in typeof(MissionWarningPopup).GetFields())
            {
                Transform panel = f.Name.StartsWith("upgradePanel") ? p.upgradePanel.transform
                    : f.Name.StartsWith("buyBasicPanel") ? p.buyBasicPanel.transform
                    : f.Name.StartsWith("buyPanel") ? p.buyPanel.transform
                    : f.Name.StartsWith("sniperRequired") ? p.sniperRequiredPanel.transform
                    : f.Name.StartsWith("equipPanel") ? p.equipPanel.transform : null;
                if (panel == null || f.GetValue(p) as Object != null) continue;
                if (f.FieldType == typeof(UILabel)) f.SetValue(p, Label(f.Name, panel, ""));
                else if (f.FieldType == typeof(UITexture)) f.SetValue(p, Add<UITexture>(Obj(f.Name, panel)));
                else if (f.FieldType == typeof(GameObject)) f.SetValue(p, Obj(f.Name, panel));
            }
        }

        private static void RegisterInGameBriefing()
        {
            GameObject go = PrefabRoot("InGameBriefing");
            InGameBriefing b = Add<InGameBriefing>(go);
            b.missionName = Text("BriefingMissionName", go.transform);
            b.description = Text("BriefingDescription", go.transform);
            b.okButton = ButtonObj("BriefingOkButton", go.transform, "okButton", true);
        }

        private static UIText Text(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            Add<UILabel>(go);
            return Add<UIText>(go);
        }

        // ---------------- main menu ----------------

        /// <summary>The main menu's part: energy panel, world buttons, world views, briefing node.</summary>
        public static void Build(Transform uiRoot, UIMap map)
        {
            Transform topBar = uiRoot.Find("TopBar");
            EnergyPanel(topBar != null ? topBar : uiRoot);
            // The mission slot and the warning popup draw their weapon icons through the menu's preview loader.
            if (uiRoot.GetComponentInChildren<GunPrefabLoaderToMenuScript>(true) == null) ArsenalScene.Loaders(uiRoot);

            BriefingPanel briefing = BriefingNodeView(map.transform);

            Transform worlds = map.transform.Find(UIMapScreens.missionsSetSelection.ToString());
            Transform worldsView = worlds != null ? worlds.GetComponent<UINode>().view.transform : map.transform;
            // The world view (where the arsenal's PLAY and a won mission's NEXT go) holds the world buttons too.
            UINode worldView = Scenes.Node(map.transform, UIMapScreens.worldView.ToString());
            worldView.trackHistory = true;
            List<ChallengeMissionSet> sets = Scenes.Data.worlds.missionSets;
            for (int i = 0; i < sets.Count; i++)
            {
                ChallengeMissionSet set = sets[i];
                foreach (Transform view in new[] { worldsView, worldView.view.transform })
                {
                    UIMapButton worldButton = Add<UIMapButton>(ButtonObj(set.uniqueKey + "Button", view, set.missionNameLocalizationKey, true));
                    Set(worldButton, "viewName", set.missionViewName);
                    Set(worldButton, "setWorld", i);
                }

                UINode node = Scenes.Node(map.transform, set.missionViewName);
                node.hideParent = true;
                node.trackHistory = true;
                Localized("WorldTitle", node.view.transform, set.missionNameLocalizationKey);
                foreach (ChallengeMission m in set.GetAllMissions())
                    MissionButton(node.view.transform, set.uniqueKey + "_" + m.name, m.missionScene.localizedNameKey, briefing, m, set, m.MissionArray, false);
                if (i == 0)
                {
                    MissionButton(node.view.transform, TrialButton, "weapontrialmissiontitle", briefing, TrialMission, set, new List<ChallengeMission> { TrialMission }, true);
                    TrialCountdown(node.view.transform.Find(TrialButton).gameObject);
                }
            }
        }

        /// <summary>
        /// A mission on the map, captioned by its name's key: the map button shows the briefing node,
        /// then the NGUI button's onClick shows the BriefingPanel on its mission (a persistent call
        /// with its arguments).
        /// </summary>
        private static void MissionButton(Transform parent, string name, string key, BriefingPanel briefing,
            ChallengeMission mission, ChallengeMissionSet set, List<ChallengeMission> list, bool disableArrows)
        {
            GameObject go = Obj(name, parent);
            Set(Add<UIMapButton>(go), "viewName", BriefingNode);
            UIButton button = Add<UIButton>(go);
            Localized("Label", go.transform, key);
            button.onClick.Add(new EventDelegate(() => briefing.Show(mission, set, list, disableArrows, false)));
        }

        /// <summary>The weapon trial's countdown (ChallengeButton): the icon greyed and the timer shown while the next trial waits.</summary>
        private static UILabel TrialCountdown(GameObject go)
        {
            ChallengeButton countdown = Add<ChallengeButton>(go);
            countdown.trialIcon = Icon("TrialIcon", go.transform).GetComponent<UISprite>();
            countdown.trialIcon.atlas = Resources.Load<GameObject>("Atlases/MenuAtlas").GetComponent<UIAtlas>();
            GameObject panel = Obj("TrialTimerPanel", go.transform, typeof(UIWidget));
            countdown.timerPanel = Add<AlphaIntro>(panel);
            countdown.timer = Label(go.name + "Timer", panel.transform, "");
            return countdown.timer;
        }

        private static GameObject Icon(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            Add<UISprite>(go);
            return go;
        }

        private static EnergyPanel EnergyPanel(Transform parent)
        {
            GameObject go = Obj("EnergyPanel", parent);
            EnergyPanel panel = Add<EnergyPanel>(go);
            panel.energyLabel = Text("EnergyLabel", go.transform);
            panel.energyCounter = Text("EnergyCounter", go.transform);
            panel.energyFull = Icon("Full", Obj("FullIcons", go.transform).transform);
            panel.energyCaution = Icon("Caution", Obj("CautionIcons", go.transform).transform);
            panel.energyEmpty = Icon("Empty", Obj("EmptyIcons", go.transform).transform);
            panel.buyEnergyButton = ButtonObj("BuyEnergyButton", go.transform, "+");
            return panel;
        }

        /// <summary>The briefing node: BriefingPanel with its ChallengeMissionSlot, stars and energy cost.</summary>
        private static BriefingPanel BriefingNodeView(Transform map)
        {
            UINode node = Scenes.Node(map, BriefingNode);
            node.hideParent = true;
            node.trackHistory = true;
            GameObject go = Obj("BriefingPanel", node.view.transform);

            ChallengeMissionSlot slot = Add<ChallengeMissionSlot>(Obj("MissionSlot", go.transform));
            slot.okColor = Color.green;
            slot.warningColor = Color.yellow;
            slot.badColor = Color.red;
            GameObject progress = Obj("MissionProgress", slot.transform);
            Add<UIProgressBar>(progress);
            ProgressBarUnderMissionName bar = Add<ProgressBarUnderMissionName>(progress);
            Set(bar, "missionCounter", Add<UILabelExt>(Obj("ProgressCounter", progress.transform)));
            slot.progress = bar;
            slot.rewardCounter = Text("RewardCounter", slot.transform);
            slot.playOnlyButton = ButtonObj(StartButton, go.transform, "mainPlay", true);
            slot.weaponTrialTimer = TrialCountdown(Obj("WeaponTrialCountdown", slot.transform));
            Widgets(slot);

            BriefingPanel panel = Add<BriefingPanel>(go);
            panel.missionSlot = slot;
            panel.missionStartButton = slot.playOnlyButton;
            panel.missionLockedButton = ButtonObj(LockedButton, go.transform, "missionLocked", true);
            Add<UIButtonDelegate>(panel.missionLockedButton);
            panel.previousButton = ButtonObj("PreviousMissionButton", go.transform, "<");
            Add<TriggerAnimations>(panel.previousButton);
            panel.nextButton = ButtonObj("NextMissionButton", go.transform, ">");
            Add<TriggerAnimations>(panel.nextButton);

            GameObject starsGo = Obj("Stars", go.transform);
            MissionStarDisplay stars = Add<MissionStarDisplay>(starsGo);
            Set(stars, "briefingPanel", panel);
            Set(stars, "firstStar", Add<UISprite>(Obj("Star1", starsGo.transform)));
            Set(stars, "secondStar", Add<UISprite>(Obj("Star2", starsGo.transform)));
            Set(stars, "thirdStar", Add<UISprite>(Obj("Star3", starsGo.transform)));
            Set(stars, "starBox", Obj("StarBox", starsGo.transform).transform);
            Set(stars, "firstStarParticle", Add<ParticleSystem>(Obj("StarParticle", starsGo.transform)));
            panel.stars = stars;

            GameObject energyGo = Obj("EnergyCost", go.transform);
            MissionEnergyDisplay energy = Add<MissionEnergyDisplay>(energyGo);
            Set(energy, "firstEnergy", Icon("Energy1", energyGo.transform));
            Set(energy, "secondEnergy", Icon("Energy2", energyGo.transform));
            Set(energy, "thirdEnergy", Icon("Energy3", energyGo.transform));
            panel.energy = energy;
            return panel;
        }

        // ---------------- mission scene ----------------

        /// <summary>
        /// The mission scene's briefings, inactive until the PlayerManager shows one: the story
        /// briefing (missions with useStoryBriefing) and the weapon trial briefing.
        /// </summary>
        public static void BuildBriefings(GameObject uiRoot, PlayerManager manager)
        {
            GameObject story = Obj("StoryBriefing", uiRoot.transform);
            story.SetActive(false);
            Label("StoryText", story.transform, "STORY");
            InGameStoryBriefing storyBriefing = Add<InGameStoryBriefing>(story);
            storyBriefing.okButton = ButtonObj("StoryOkButton", story.transform, "okButton", true);
            manager.storyBriefing = story;

            GameObject trial = Obj("WeaponTrialBriefing", uiRoot.transform);
            trial.SetActive(false);
            AnimatorController rc = Controller(Add<Animator>(trial), "", "NewWeapon");
            AnimatorState idle = State(rc, "Idle"), reroll = State(rc, "Reroll", RerollLength, (0.25f, "SetRandomItem"), (RerollLength, "UnlockChangeWeaponButton"));
            Go(idle, reroll, "NewWeapon");
            Go(reroll, idle);
            InGameWeaponTrialBriefing b = Add<InGameWeaponTrialBriefing>(trial);
            foreach (string key in TrialWeapons)
                b.survivalWeapons.Add(Scenes.Data.weapons.Find(w => w.itemKey == key));
            b.weaponChanceMultiplier.AddRange(TrialWeights);
            b.playButton = Add<UIButtonDelegate>(ButtonObj("TrialPlayButton", trial.transform, "mainPlay", true));
            b.changeWeaponButton = Add<UIButtonDelegate>(ButtonObj("TrialRerollButton", trial.transform, "trialChangeWeapon", true));
            b.weaponIcon = Add<UITexture>(Obj("TrialWeaponIcon", trial.transform));
            b.weaponNameLabel = Add<UILabelExt>(Obj("TrialWeaponName", trial.transform));
            b.weaponTierLabel = Add<UILabelExt>(Obj("TrialWeaponTier", trial.transform));
            b.firepowerLabel = Add<UILabelExt>(Obj("TrialFirepower", trial.transform));
            b.accuracyLabel = Add<UILabelExt>(Obj("TrialAccuracy", trial.transform));
            b.firerateLabel = Add<UILabelExt>(Obj("TrialFirerate", trial.transform));
            b.clipSizeLabel = Add<UILabelExt>(Obj("TrialClipSize", trial.transform));
            b.reloadLabel = Add<UILabelExt>(Obj("TrialReload", trial.transform));
            manager.weaponTrialBriefing = trial;
        }
    }
}
