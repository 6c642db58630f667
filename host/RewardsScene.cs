/*
 * Builds the main menu's reward screens into an existing UIMap and registers the popups they load.
 * Build first creates the shared menu atlas, which Icon reads from the static field, then finds
 * the main screen's view. Each screen builder puts its opening button on that view and its content
 * in a new map node. The notification markers go under the UI root instead. RegisterPopups is
 * separate and needs no map: it creates root objects, mostly inactive, and registers them with
 * EngineLoop under the asset names the game loads them by.
 */
using System.Collections.Generic;
using UnityEditor.Animations;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// Main-menu content: the daily tasks screen (cards, day indicators, the
    /// complete-all and weekly rewards), the ranks screen, the crates shop with the free crate timer
    /// and the star box, the achievements and leaderboards tabs, and the popups their code asks
    /// PopupLoader for. Each screen is a UIMap node opened by a UIMapButton on the main screen.
    /// </summary>
    public static class RewardsScene
    {
        public const string DailyTasksNode = "dailyTasks";
        public const string RanksNode = "ranks";
        public const string CratesNode = "crates";
        public const string AchievementsNode = "playerAchievementsTab";
        public const string LeaderboardsNode = "playerLeaderboardsTab";

        /// <summary>
        /// Null until MakeAtlas runs. Every Icon call assigns it, so any builder that uses Icon
        /// must run after MakeAtlas. Each Build call replaces it with a new atlas.
        /// </summary>
        private static UIAtlas atlas;

        public static void Build(Transform uiRoot, UIMap map)
        {
            // Must come before DailyTasks and Crates, because both call Icon, which reads the
            // atlas set here.
            MakeAtlas();
            // The map must already hold a child named after UIMapScreens.mainScreen that carries a
            // UINode. If it does not, Find returns null and the GetComponent call throws. Every
            // opening button, the free crate and the star box go under this view.
            Transform main = map.transform.Find(UIMapScreens.mainScreen.ToString()).GetComponent<UINode>().view.transform;
            DailyTasks(map, main);
            Ranks(map, main);
            Crates(map, main);
            Achievements(map, main);
            Leaderboards(map, main);
            Markers(uiRoot);
        }

        /// <summary>
        /// The menu's notification markers (free crate, star box, daily tasks to claim, achievements
        /// to claim, ...): one per type the controller polls, each with its counter.
        /// </summary>
        private static void Markers(Transform uiRoot)
        {
            GameObject go = Obj("NotificationMarkers", uiRoot);
            List<NotificationMarkerView> views = new List<NotificationMarkerView>();
            // Walks the enum by integer value from MainMenuHub to NewSpecops inclusive. Every
            // value numbered in that range gets a marker, and values outside it get none.
            for (NotificationType t = NotificationType.MainMenuHub; t <= NotificationType.NewSpecops; t++)
            {
                // Each marker is named after its enum value, e.g. Marker_MainMenuHub, with a
                // counter label Marker_MainMenuHubCount, so show and click can reach it.
                GameObject m = Obj("Marker_" + t, go.transform);
                Add<UISprite>(m);
                NotificationMarkerView view = Add<NotificationMarkerView>(m);
                Set(view, "notificationType", t);
                Set(view, "counterLabel", Label("Marker_" + t + "Count", m.transform, ""));
                views.Add(view);
            }
            // The controller is added only after the loop, so the list it gets already holds every
            // view.
            Set(Add<NotificationMarkersController>(go), "notificationViews", views);
        }

        // ---------------- small builders ----------------

        /// <summary>The menu atlas (its material carries the saturation the icons switch).</summary>
        private static void MakeAtlas()
        {
            // A root object with no parent. Registering it under this path lets code that loads
            // "Atlases/MenuAtlas" receive this object.
            GameObject go = new GameObject("MenuAtlas");
            EngineLoop.RegisterAsset("Atlases/MenuAtlas", go);
            atlas = Add<UIAtlas>(go);
            atlas.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
        }

        private static UISprite Icon(GameObject go)
        {
            // Uses whatever atlas is in the static field at call time, which is null before
            // MakeAtlas.
            UISprite s = Add<UISprite>(go);
            s.atlas = atlas;
            return s;
        }

        /// <summary>An NGUI button with a UIButtonDelegate; caption: its label's localization key.</summary>
        private static UIButtonDelegate Tap(string name, Transform parent, string caption = null)
        {
            GameObject go = Obj(name, parent);
            // The UIButton goes on first. When a caption is given, its localized label is a child
            // named after the button plus "Label", e.g. ClaimDayRewardLabel.
            Add<UIButton>(go);
            if (caption != null) Localized(name + "Label", go.transform, caption);
            return Add<UIButtonDelegate>(go);
        }

        private static UIMapButton MapButton(string name, Transform parent, string view)
        {
            GameObject go = Obj(name, parent);
            Add<UIButton>(go);
            UIMapButton b = Add<UIMapButton>(go);
            // viewName holds the target node's name, so clicking this button opens that node.
            Set(b, "viewName", view);
            return b;
        }

        private static UINode Screen(UIMap map, Transform main, string node, string openButton)
        {
            UINode n = Scenes.Node(map.transform, node);
            // Both flags are set on every screen built here. The back button is a child of the
            // view named after the node plus "Back", e.g. ranksBack.
            n.hideParent = true;
            n.trackHistory = true;
            // The opening button lands on the main screen's view, not inside the node it opens.
            MapButton(openButton, main, node);
            Add<UIMapBackButton>(Obj(node + "Back", n.view.transform));
            return n;
        }

        private static CurrencyParticles Particles(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            // Starts inactive. The particle system sits on the same object as CurrencyParticles
            // and is handed to its currencyParticleSystem field.
            go.SetActive(false);
            CurrencyParticles p = Add<CurrencyParticles>(go);
            Set(p, "currencyParticleSystem", Add<ParticleSystem>(go));
            return p;
        }

        private static Animator Anim(string name, Transform parent)
        {
            return Add<Animator>(Obj(name, parent));
        }

        private static AlphaIntro Fade(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            // AlphaIntro is added to an object that already has a UIWidget.
            Add<UIWidget>(go);
            return Add<AlphaIntro>(go);
        }

        // ---------------- daily tasks ----------------

        private static void DailyTasks(UIMap map, Transform main)
        {
            // The menu button with the day's progress, then the screen.
            GameObject buttonObj = MapButton("DailyTasksButton", main, DailyTasksNode).gameObject;
            // Unity holds back Awake on components added to an inactive object until it is
            // activated. Keeping the button inactive until it is reactivated below lets its
            // components start only after every field has been filled.
            buttonObj.SetActive(false);
            DailyTasksScreenButton button = Add<DailyTasksScreenButton>(buttonObj);
            button.mainIcon = Icon(Obj("DailyTasksIcon", buttonObj.transform));
            // Both labels start empty.
            button.progressLabel = Label("DailyTasksProgress", buttonObj.transform, "");
            button.timer = Label("DailyTasksTimer", buttonObj.transform, "");
            Widgets(button);
            button.timerPanel = Fade("timerPanel", buttonObj.transform);
            GameObject glow = Obj("glow", buttonObj.transform);
            Add<UISprite>(glow);
            button.glow = Add<PulsingGlow>(glow);
            buttonObj.SetActive(true);

            // Adds a second button, OpenDailyTasks, that opens the same node as DailyTasksButton.
            UINode node = Screen(map, main, DailyTasksNode, "OpenDailyTasks");
            Transform v = node.view.transform;
            DailyTasksScreen screen = Widgets(Add<DailyTasksScreen>(node.view));
            screen.closeButton = Tap("DailyTasksClose", v);
            screen.coinParticles = Particles("CoinParticles", v);
            screen.eagleParticles = Particles("EagleParticles", v);
            screen.claimAllDailyTasksRewardButton = Tap("ClaimDayReward", v, "taskClaimDay");
            screen.claimWeeklyRewardButton = Tap("ClaimWeekReward", v, "taskClaimWeek");
            screen.dailyCompletedReward = Anim("DayRewardAnim", v);
            screen.completedCard = Anim("CompletedCard", v);
            screen.weeklyReward = Anim("WeekRewardAnim", v);
            // The card's go button leads to the mission set selection view, passed as that
            // screen's name.
            screen.goToViewOnGoButtonClicked = UIMapScreens.missionsSetSelection.ToString();

            // Six cards (five tasks and the complete-all task), each under its own container.
            for (int i = 1; i <= 6; i++)
            {
                // Each card sits inside its own CardSlot container, so the cards are reached as
                // Card1 to Card6.
                GameObject cardObj = Obj("Card" + i, Obj("CardSlot" + i, v).transform);
                Add<Animator>(cardObj);
                DailyTasksScreenCard card = Add<DailyTasksScreenCard>(cardObj);
                card.taskName = Label("Card" + i + "Task", cardObj.transform, "");
                Widgets(card);
                // One-element arrays: each card gets a single reward icon and a single amount
                // label.
                card.rewardIcons = new[] { Add<UISprite>(Obj("Card" + i + "RewardIcon", cardObj.transform)) };
                card.rewardAmountLabels = new[] { Label("Card" + i + "Reward", cardObj.transform, "") };
                card.impactSound = Add<AudioSource>(cardObj);
                card.goButton = Tap("Card" + i + "Go", cardObj.transform, "taskGo");
                card.claimButton = Tap("Card" + i + "Claim", cardObj.transform, "taskClaim");
            }
            // The week: one indicator per day counted towards the weekly reward, and the reward day.
            for (int d = 1; d <= DailyTaskManager.daysRequiredToClaimWeeklyReward + 1; d++)
            {
                // Each day gets three child panels: Today, Later and Done, assigned to its active,
                // inactive and completed slots.
                DailyTasksScreenDayIndicator day = Add<DailyTasksScreenDayIndicator>(Obj("Day" + d, v));
                day.activePanel = Obj("Day" + d + "Today", day.transform);
                day.inactivePanel = Obj("Day" + d + "Later", day.transform);
                day.completedPanel = Obj("Day" + d + "Done", day.transform);
            }
        }

        // ---------------- ranks ----------------

        private static void Ranks(UIMap map, Transform main)
        {
            UINode node = Screen(map, main, RanksNode, "OpenRanks");
            GameObject v = node.view;
            RanksScreenController ranks = Add<RanksScreenController>(v);
            // Fields are set by name. The icon slot takes the widget's Transform, not the widget
            // itself.
            Set(ranks, "rankIconCurrentContainerT", Add<UIWidget>(Obj("RanksScreenIcon", v.transform)).transform);
            Set(ranks, "rankLevelDescriptionText", Add<UILabelExt>(Obj("RanksScreenLevel", v.transform)));
            Set(ranks, "rankNameCurrentText", Add<UILabelExt>(Obj("RanksScreenName", v.transform)));
            Set(ranks, "nextRankXp", Add<UILabelExt>(Obj("RanksScreenXp", v.transform)));
            // The progress bar is one of the bars that show lists.
            Set(ranks, "rankProgressBar", Add<UIProgressBar>(Obj("RanksScreenProgress", v.transform)));
        }

        // ---------------- crates and the star box ----------------

        private static void Crates(UIMap map, Transform main)
        {
            // The free crate timer on the main screen; a click opens the crates shop.
            GameObject free = Obj("FreeCrateButton", main);
            // Kept inactive while its components are filled, for the same Awake reason as the
            // daily tasks button, and activated again at the end.
            free.SetActive(false);
            Icon(free);
            Add<Animator>(free);
            DailyRewardController daily = Add<DailyRewardController>(free);
            Set(daily, "timer", Label("FreeCrateTimer", free.transform, ""));
            Set(daily, "circlePercentageSprite", Add<UISprite>(Obj("FreeCrateCircle", free.transform)));
            // The Animator added just above on the same object.
            Set(daily, "anim", free.GetComponent<Animator>());
            Set(daily, "timerPanel", Fade("FreeCrateTimerPanel", free.transform));
            free.SetActive(true);

            // The star box: the clock with the stars counter, and the box a click opens.
            GameObject box = Obj("StarBonusButton", main);
            // Kept inactive while being filled, like the free crate button.
            box.SetActive(false);
            Icon(box);
            Add<Animator>(box);
            Add<IconStarBonus>(box);
            Widgets(Add<GlowStarBonus>(box));
            ClockStarBonus clock = Add<ClockStarBonus>(box);
            clock.timer = Label("StarBonusTimer", box.transform, "");
            clock.starsCounter = Label("StarBonusStars", box.transform, "");
            clock.timerPanel = Fade("StarBonusTimerPanel", box.transform);
            // Every star box component, including StarBonusManager, shares this one object.
            Add<StarBonusManager>(box);
            box.SetActive(true);

            UINode node = Screen(map, main, CratesNode, "OpenCrates");
            // Only the basic crate gets a timer label. The special and weapon crates leave that
            // field unset.
            Crate(node.view.transform, "BasicCrate", BonusCrateType.basic, true);
            Crate(node.view.transform, "SpecialCrate", BonusCrateType.special, false);
            Crate(node.view.transform, "WeaponCrate", BonusCrateType.weapon, false);
        }

        private static void Crate(Transform parent, string name, BonusCrateType type, bool withTimer)
        {
            GameObject go = Obj(name, parent);
            BuyCrateButton crate = Add<BuyCrateButton>(go);
            crate.crateType = type;
            crate.itemName = name;
            // The description key is the name plus "Dsc", e.g. BasicCrateDsc.
            crate.itemDescription = name + "Dsc";
            crate.priceLabel = Label(name + "Price", go.transform, "");
            crate.buyButton = Tap(name + "Buy", go.transform, "buy");
            // The price label's own object doubles as the price object.
            crate.priceObject = crate.priceLabel.gameObject;
            crate.FreeLabel = Localized(name + "Free", go.transform, "arsenalFree").gameObject;
            // The free label starts hidden next to the price.
            crate.FreeLabel.SetActive(false);
            crate.blink = Obj(name + "Blink", go.transform);
            crate.crateAnimator = Anim(name + "Anim", go.transform);
            if (withTimer) crate.timer = Label(name + "Timer", go.transform, "");
        }

        // ---------------- achievements ----------------

        private static readonly AchievementManager.AchievementKeys[][] AchievementRows =
        {
            new[] { AchievementManager.AchievementKeys.kill50, AchievementManager.AchievementKeys.kill100, AchievementManager.AchievementKeys.kill500 },
            new[] { AchievementManager.AchievementKeys.stars20, AchievementManager.AchievementKeys.stars100, AchievementManager.AchievementKeys.stars500 },
            new[] { AchievementManager.AchievementKeys.tutorialCompleted },
            new[] { AchievementManager.AchievementKeys.harbourCompleted },
            new[] { AchievementManager.AchievementKeys.metroCompleted },
            new[] { AchievementManager.AchievementKeys.firstSpecialOpsCompleted },
        };

        /// <summary>
        /// Builds one AchievementView per row of AchievementRows, six in all. The first two rows
        /// have three levels each and the other four have one.
        /// </summary>
        private static void Achievements(UIMap map, Transform main)
        {
            OpenAchievementsButton(main);
            // Built by hand rather than with Screen: the node gets the same flags and back button
            // but no UIMapButton, because OpenAchievements opens it.
            UINode node = Scenes.Node(map.transform, AchievementsNode);
            node.hideParent = true;
            node.trackHistory = true;
            Add<UIMapBackButton>(Obj(AchievementsNode + "Back", node.view.transform));
            AchievementsTab tab = Add<AchievementsTab>(node.view);
            tab.LoadingCircle = Obj("AchievementsLoading", node.view.transform);
            Set(tab, "SignInWidget", Obj("AchievementsSignIn", node.view.transform));
            for (int i = 0; i < AchievementRows.Length; i++)
            {
                // Row names count from 1: Achievement1 to Achievement6.
                string n = "Achievement" + (i + 1);
                GameObject go = Obj(n, node.view.transform);
                AchievementView view = Widgets(Add<AchievementView>(go));
                // A new list copied from the row, so changing the view's list leaves the shared
                // array unchanged.
                view.achievementLevels = new List<AchievementManager.AchievementKeys>(AchievementRows[i]);
                view.claimRewardButton = Tap(n + "Claim", go.transform, "taskClaim");
                view.coinParticles = Particles(n + "Coins", go.transform);
                view.eagleParticles = Particles(n + "Eagles", go.transform);
                view.alphaIntro = Fade(n + "Intro", go.transform);
                // These label fields are read here, not assigned, so they must already be set when
                // Widgets returns. Renaming them per row gives each one a distinct name, such as
                // Achievement3Name, for show and click.
                view.achievementName.name = n + "Name";
                view.achievementDescription.name = n + "Description";
                view.achievementProgressLabel.name = n + "Progress";
                view.achievementRewardAmount.name = n + "Reward";
                view.achievementLevel.name = n + "Level";
            }
        }

        /// <summary>The profile menu's achievements button (AchievementsButton shows the tab itself).</summary>
        private static void OpenAchievementsButton(Transform main)
        {
            GameObject go = Obj("OpenAchievements", main);
            Add<UIButton>(go);
            Add<AchievementsButton>(go);
        }

        // ---------------- leaderboards ----------------

        private static void Leaderboards(UIMap map, Transform main)
        {
            // The leaderboards node uses the Screen helper: map button, flags and back button.
            UINode node = Screen(map, main, LeaderboardsNode, "OpenLeaderboards");
            Transform v = node.view.transform;

            // One row of the list, as a prefab the views clone.
            GameObject row = new GameObject("LeaderboardRow");
            // A root object, never placed under the view. Both boards get this same object as
            // their row template.
            EngineLoop.RegisterAsset("Leaderboards/LeaderboardRow", row);
            LeaderboardScoreView rowView = Add<LeaderboardScoreView>(row);
            rowView.placeLabel = Label("Place", row.transform, "");
            rowView.nameLabel = Label("Name", row.transform, "");
            rowView.scoreLabel = Label("Score", row.transform, "");
            rowView.rankLevelLabel = Label("Rank", row.transform, "");
            rowView.rankIcon = Add<UITexture>(Obj("RankIcon", row.transform));

            LeaderboardsTab tab = Widgets(Add<LeaderboardsTab>(node.view));
            // Like the achievement labels, this field must already be set when Widgets returns; it
            // is only renamed here.
            tab.leaderboardNameLabel.name = "LeaderboardName";
            // The daily board covers TimeScope.Today and the lifetime board covers
            // TimeScope.AllTime.
            tab.dailyLeaderboard = Board(v, "DailyBoard", TimeScope.Today, row);
            tab.lifetimeLeaderboard = Board(v, "LifetimeBoard", TimeScope.AllTime, row);
            tab.globalToggle = Tap("GlobalToggle", v, "leaderboardGlobal");
            tab.friendsToggle = Tap("FriendsToggle", v, "leaderboardFriends");
            // These two buttons use "<" and ">" as captions, passed the same way as the
            // localization keys.
            tab.nextLeaderboardButton = Tap("NextLeaderboard", v, ">");
            tab.previousLeaderboardButton = Tap("PreviousLeaderboard", v, "<");
            // The tab starts on the global scope, and its list holds two leaderboards: lifetime
            // kills, then lifetime headshots.
            tab.currentUserScope = UserScope.Global;
            tab.availableLeaderboards = new List<LeaderboardManager.Leaderboards>
            {
                LeaderboardManager.Leaderboards.lifetimeKills,
                LeaderboardManager.Leaderboards.lifetimeHeadshots,
            };
        }

        private static LeaderboardView Board(Transform parent, string name, TimeScope scope, GameObject row)
        {
            GameObject go = Obj(name, parent);
            LeaderboardView view = Add<LeaderboardView>(go);
            // A vertical grid of rows 40 units high, sorted alphabetically by the rows' names.
            view.content = Add<UIGrid>(Obj(name + "Content", go.transform));
            view.content.arrangement = UIGrid.Arrangement.Vertical;
            view.content.sorting = UIGrid.Sorting.Alphabetic;
            view.content.cellHeight = 40f;
            view.scrollview = Add<UIScrollView>(go);
            // The loading circle is a child of the content grid itself.
            view.loadingCircle = Obj(name + "Loading", view.content.transform);
            view.scoreViewPrefab = row;
            view.timeScope = scope;
            // Scores arrive in batches of ten.
            view.scoreBatchSize = 10;
            return view;
        }

        // ---------------- popups ----------------

        /// <summary>The popups these screens and the missions' ends get from PopupLoader, as the popup bundle holds them from the start.</summary>
        public static void RegisterPopups()
        {
            // Saved inactive: the box appears when the game's Show activates it.
            GameObject rewards = new GameObject("RewardsController");
            rewards.SetActive(false);
            // Registered under the name the game loads the rewards box by.
            EngineLoop.RegisterAsset("RewardsController-Prefab", rewards);
            Add<UIPanel>(rewards);
            // The Animator gets the box's state machine described in BoxController.
            BoxController(Add<Animator>(rewards));
            Add<AudioSource>(rewards);
            RewardsController rc = Add<RewardsController>(rewards);
            rc.RankUpMessage = Add<UILabelExt>(Obj("RankUpMessage", rewards.transform));
            rc.RankUpDescription = Add<UILabelExt>(Obj("RankUpDescription", rewards.transform));
            rc.RewardLabel = Add<UILabelExt>(Obj("RewardName", rewards.transform));
            rc.RewardsButton = Tap("OpenBox", rewards.transform, "boxOpen");
            rc.CollectButton = Tap("CollectReward", rewards.transform, "boxCollect");
            // Each reward template is an inactive child of the popup, built by RewardItem.
            rc.EaglesRewardPrefab = RewardItem("EaglesReward", rewards.transform);
            rc.EnergyRewardPrefab = RewardItem("EnergyReward", rewards.transform);
            rc.MedkitRewardPrefab = RewardItem("MedkitReward", rewards.transform);
            rc.GrenadeRewardPrefab = RewardItem("GrenadeReward", rewards.transform);
            rc.AdrenalineRewardPrefab = RewardItem("AdrenalineReward", rewards.transform);
            rc.CoinRewardPrefab = RewardItem("CoinReward", rewards.transform);
            rc.GunRewardPrefab = RewardItem("GunReward", rewards.transform);
            // Three blank 4x4 textures.
            rc.crateTextures = new Texture[] { new Texture2D(4, 4), new Texture2D(4, 4), new Texture2D(4, 4) };
            rc.crateRenderer = Add<MeshRenderer>(Obj("Crate", rewards.transform));
            // The crate renderer gets its own Standard material.
            rc.crateRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
            Widgets(rc);

            GameObject note = new GameObject("DailyTasksNotificationPopup");
            // Unlike the rewards box, this popup is registered active.
            EngineLoop.RegisterAsset("DailyTasksNotificationPopup-Prefab", note);
            Add<UIPanel>(note);
            // The "Show" clip slides the banner in, holds it and out again, sending its events on the way.
            AnimatorController nc = Controller(Add<Animator>(note), "", "Show");
            AnimatorState noteIdle = State(nc, "Idle"), noteShow = State(nc, "Show", 3f,
                (0f, "PlayTaskCompletedSoundAnimevent"), (0.5f, "OnShowAnimFinished"), (3f, "OnHideAnimFinished"));
            // The Show condition moves Idle to Show. Show returns to Idle with no condition.
            Go(noteIdle, noteShow, "Show");
            Go(noteShow, noteIdle);
            Add<AudioSource>(note);
            Add<DailyTasksNotificationPopup>(note).descriptionLabel = Label("TaskCompleted", note.transform, "");

            GameObject story = new GameObject("StoryPopup");
            EngineLoop.RegisterAsset("StoryPopup-Prefab", story);
            Add<UIPanel>(story);
            AnimatorController sc = Controller(Add<Animator>(story), "Show ShowButton", "");
            // Shown and Hiding last 0.3 seconds each. Hidden has no length given.
            AnimatorState hidden = State(sc, "Hidden"), shown = State(sc, "Shown", 0.3f), hiding = State(sc, "Hiding", 0.3f);
            Go(hidden, shown, "Show");
            // Either Show or ShowButton moves Hidden to Shown.
            Go(hidden, shown, "ShowButton");
            // Shown moves to Hiding only with both negated conditions, and Hiding returns to
            // Hidden with no condition.
            Go(shown, hiding, "!Show", "!ShowButton");
            Go(hiding, hidden);
            StoryPopup sp = Add<StoryPopup>(story);
            // All four buttons are plain taps without captions. Their text comes from the
            // UILabelExt fields.
            Set(sp, "_Button", Tap("StoryButton", story.transform));
            Set(sp, "_ButtonText", Add<UILabelExt>(Obj("StoryButtonText", story.transform)));
            Set(sp, "_CloseButton", Tap("StoryClose", story.transform));
            Set(sp, "_TapToCloseButton", Tap("StoryTapToClose", story.transform));
            Set(sp, "tapToContinueAnimator", Anim("StoryTapAnim", story.transform));
            Set(sp, "_Title", Add<UILabelExt>(Obj("StoryTitle", story.transform)));
            Set(sp, "_Description", Add<UILabelExt>(Obj("StoryDescription", story.transform)));

            GameObject info = new GameObject("BonusInfoMonit");
            EngineLoop.RegisterAsset("BonusInfoMonit-Prefab", info);
            Add<UIPanel>(info);
            BonusInfoMonit bim = Widgets(Add<BonusInfoMonit>(info));
            // confirmButton must already be set when Widgets returns. The delegate is added to it
            // and the object is renamed BonusInfoOk so click can reach it.
            Add<UIButtonDelegate>(bim.confirmButton);
            bim.confirmButton.name = "BonusInfoOk";

            GameObject bonus = new GameObject("CurrencyBonusPopup");
            EngineLoop.RegisterAsset("CurrencyBonusPopup-Prefab", bonus);
            Add<UIPanel>(bonus);
            CurrencyBonusPopup cb = Widgets(Add<CurrencyBonusPopup>(bonus));
            // The same pattern: the existing confirm object gets a delegate and is renamed
            // CollectBonus, and its amount label is renamed BonusAmount.
            Add<UIButtonDelegate>(cb.confirmButtonGO);
            cb.confirmButtonGO.name = "CollectBonus";
            cb.currencyAmountText.name = "BonusAmount";
        }

        /// <summary>
        /// The box's controller: the rank-up or the box flies in (a tap skips it), opens, and each
        /// collect passes through NextReward to the next reward, or to the fade out.
        /// </summary>
        private static void BoxController(Animator animator)
        {
            // The last string lists the six conditions the transitions below use.
            AnimatorController c = Controller(animator, "", "Start OnlyBox Skip OpenBox Collect FadeOut");
            // Lengths in seconds: RankUp 1.5, BoxFlyIn 1, BoxOpen 1, NextReward 0.3, FadeOut 0.5.
            // Idle, BoxClosed and Reward have none.
            AnimatorState idle = State(c, "Idle"), rank = State(c, "RankUp", 1.5f), flyIn = State(c, "BoxFlyIn", 1f), closed = State(c, "BoxClosed"),
                open = State(c, "BoxOpen", 1f), reward = State(c, "Reward"), next = State(c, "NextReward", 0.3f), fade = State(c, "FadeOut", 0.5f);
            // Start enters through the rank-up and OnlyBox enters through the fly-in. Both reach
            // BoxClosed.
            Go(idle, rank, "Start");
            Go(idle, flyIn, "OnlyBox");
            // Skip jumps from the rank-up or the fly-in straight to BoxClosed. Without it, RankUp
            // goes on to BoxFlyIn and BoxFlyIn to BoxClosed.
            Go(rank, closed, "Skip");
            Go(rank, flyIn);
            Go(flyIn, closed, "Skip");
            Go(flyIn, closed);
            Go(closed, open, "OpenBox");
            Go(open, reward);
            // Each Collect goes through NextReward. From there FadeOut ends the sequence, and the
            // unconditional transition returns to Reward for the next item.
            Go(reward, next, "Collect");
            Go(next, fade, "FadeOut");
            Go(next, reward);
            // After the fade the box is back in Idle, ready for another Start or OnlyBox.
            Go(fade, idle);
        }

        /// <summary>A reward item the box reveals (a prefab the popup clones; it keeps one child for the icon).</summary>
        private static GameObject RewardItem(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            // Starts inactive. Its one child, named after it plus "Icon", holds a UITexture.
            go.SetActive(false);
            Add<UITexture>(Obj(name + "Icon", go.transform));
            return go;
        }
    }
}
