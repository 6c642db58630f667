using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The shooting range in the main menu: the defined range maps (assets of
    /// AllChallengeMissions, each played as its own mission in the Harbor scene), a UIMap node
    /// "shootingRange" holding PlayShootingRangeScreen with its panels, buttons, labels and the daily
    /// and weekly leaderboard views (rows from a registered score-view prefab), and the main screen's
    /// button that opens it.
    /// </summary>
    public static class ShootingRangeScene
    {
        public const string Node = "shootingRange";
        public const string OpenButton = "ShootingRangeButton";
        public static readonly string[] MapIds = { "range_docks", "range_yard", "range_roof" };

        public static void Build(Transform uiRoot, UIMap map)
        {
            Maps();
            UINode node = Scenes.Node(map.transform, Node);
            node.hideParent = true;
            node.trackHistory = true;
            Transform main = map.transform.Find(UIMapScreens.mainScreen.ToString());
            Scenes.Button<UIMapButton>(main.GetComponent<UINode>().view.transform, OpenButton, "shootingRange", b => Set(b, "viewName", Node), true);

            GameObject view = node.view;
            PlayShootingRangeScreen screen = Add<PlayShootingRangeScreen>(view);
            foreach (FieldInfo f in typeof(PlayShootingRangeScreen).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType == typeof(AlphaIntro))
                {
                    GameObject panel = Obj(f.Name, view.transform);
                    Add<UIWidget>(panel);
                    f.SetValue(screen, Add<AlphaIntro>(panel));
                }
                else if (f.FieldType == typeof(UIButtonDelegate))
                {
                    GameObject button = Obj(f.Name, view.transform);
                    Add<UISprite>(button);
                    f.SetValue(screen, Add<UIButtonDelegate>(button));
                }
                else if (f.FieldType == typeof(ShootingRangeLeaderboardView))
                    f.SetValue(screen, Leaderboard(view.transform, f.Name));
            }
            Widgets(screen);
            // As the screen is laid out: each button and label inside the panel that shows it.
            string[][] inside =
            {
                new[] { "playButton", "playButtonName" },
                new[] { "playButtonEnabler", "playButton" },
                new[] { "addFriendButtonEnabler", "addFriendButton" },
                new[] { "notSignedInPanelEnabler", "connectToFacebookButton" },
                new[] { "inviteFriendsPanelEnabler", "inviteFriendsButton", "noInviteButton" },
                new[] { "leaderboardToggleEnabler", "selectDailyButton", "selectWeeklyButton", "dailyActiveButton", "dailyInactiveButton", "weeklyActiveButton", "weeklyInactiveButton" },
                new[] { "triesAmountPanelEnabler", "triesLabel" },
                new[] { "outOfTriesAmountPanelEnabler", "buyMoreTriesButton", "moreTriesPriceLabel" },
                new[] { "dailyLevelPanelEnabler", "dailyLevelName", "dailyTimer", "dailyShootingRangeIcon" },
                new[] { "weeklyLevelPanelEnabler", "weeklyLevelName", "weeklyTimer", "weeklyShootingRangeIcon" },
                new[] { "dailyLeaderboardPanelEnabler", "dailyLeaderboard" },
                new[] { "weeklyLeaderboardPanelEnabler", "weeklyLeaderboard" },
            };
            foreach (string[] group in inside)
                for (int i = 1; i < group.Length; i++)
                    view.transform.Find(group[i]).SetParent(view.transform.Find(group[0]), false);
            foreach (AlphaIntro panel in view.GetComponentsInChildren<AlphaIntro>(true)) panel.gameObject.SetActive(false);
            Scenes.Button<UIMapBackButton>(view.transform, "ShootingRangeBackButton", "back", null, true);
        }

        /// <summary>The range maps, defined once per start (PersistentAssets hands out the same list).</summary>
        private static void Maps()
        {
            AllChallengeMissions all = Scenes.Data.worlds;
            if (all.ShootingRangeMissions.Count > 0) return;
            ChallengeMissionSet harbor = all.missionSets[0];
            ChallengeMission model = harbor.missions[0];
            for (int i = 0; i < MapIds.Length; i++)
            {
                string id = MapIds[i];
                ShootingRangeMissionScene.ShootingRangeMissionType type = i == 1
                    ? ShootingRangeMissionScene.ShootingRangeMissionType.byTime
                    : ShootingRangeMissionScene.ShootingRangeMissionType.byPoints;
                // The mission is played with the range itself as its scene (the analytics read it back from there).
                ShootingRangeMissionScene range = Asset<ShootingRangeMissionScene>("Missions/shootingRange/" + id + "Scene", s =>
                {
                    s.id = id;
                    s.set = harbor;
                    s.sceneName = model.missionScene.sceneName;
                    s.checkpointName = id;
                    s.missionName = id;
                    s.localizedNameKey = id + "Name";
                    s.description = id + "Desc";
                    s.mainTask = model.missionScene.mainTask;
                    s.missionSpriteName = id + "_icon";
                    s.missionType = type;
                });
                range.mission = Asset<ChallengeMission>("Missions/shootingRange/" + id, m =>
                {
                    m.missionScene = range;
                    m.missionType = ChallengeMission.Type.shootingRange;
                    m.missionSet = harbor;
                    m.energyRequired = 0;
                    m.globalBalance = model.globalBalance;
                    Set(m, "enemiesBalance", model.EnemiesBalance);
                    Set(m, "throwersBalance", model.ThrowersBalance);
                });
                all.ShootingRangeMissions.Add(range);
            }
        }

        /// <summary>Seconds of the HUD countdown clip before a run (its event ends the countdown).</summary>
        public const float CountdownClip = 3f;
        /// <summary>Seconds a points run lasts once the countdown is over.</summary>
        public const float RunSeconds = 30f;
        /// <summary>Where the boards stand (x), at z 15 (15 m ahead of the first firing position), at eye height; and what each scores.</summary>
        public static readonly float[] BoardX = { -3f, -1f, 1f, 3f };
        public static readonly float[] BoardScore = { 10f, 8f, 6f, 4f };
        public const float BoardZ = 15f, BoardY = 1.6f;

        /// <summary>
        /// The range in a mission scene loaded for a shooting range mission: the player's firing
        /// positions (no enemies), the run (ShootingRangeMissionBehaviour, started by the mission's start)
        /// with two waves of boards (two that pop up one at a time, then two standing), the score,
        /// the HUD's timer and countdown, the decal pool, and the result popup's prefab.
        /// </summary>
        public static void BuildMission(GameObject level)
        {
            ChallengeMission mission = ChallengeBalance.instance.currentMission;
            ShootingRangeMissionScene range = mission != null ? mission.missionScene as ShootingRangeMissionScene : null;
            if (range == null || mission.missionType != ChallengeMission.Type.shootingRange) return;
            // A firing position per wave of boards, then one to stand at until the run ends: each
            // point's wave stands (its one soldier is due after an hour; the run ends the mission long
            // before) until the boards of the range's wave are down ("ForceFinishEnemyWave"); then the
            // player walks on to the next. No other enemies.
            EnemyPath lane = MissionSceneBuilder.Level.transform.Find("PathWest").GetComponent<EnemyPath>();
            foreach (PlayerPath path in MissionSceneBuilder.Level.GetComponentsInChildren<PlayerPath>(true))
                for (int i = 0; i < path._points.Count; i++)
                {
                    PlayerPoint point = path._points[i];
                    point.enemyWave = i < Positions ? Hold(lane, "RangeHold" + i) : null;
                    point.waitForPreviousWave = true;
                    point.moveToNextPoint = false;
                }

            GameObject root = Root("ShootingRange");
            Add<ShootingRangeScore>(Obj("ShootingRangeScore", root.transform));
            GameObject decal = new GameObject("Decal");
            EngineLoop.RegisterAsset("Mission/ShootingRangeDecal", decal);
            Add<DynamicDecalPool>(Obj("DynamicDecalPool", root.transform))._DecalPrefab = decal;
            // The hit effects a board shot plays (sparks and smoke), pooled from their prefabs.
            ParticlesPool particles = Add<ParticlesPool>(Obj("ParticlesPool", root.transform));
            particles.metalSparkParticlesPrefab = Effect("MetalSparks");
            particles.metalSparkAroundPrefab = Effect("MetalSparksAround");
            particles.whiteSmokeParticlesPrefab = Effect("WhiteSmoke");
            particles.woodenSparkParticlesPrefab = Effect("WoodenSparks");

            GameObject runGo = Obj("ShootingRangeMission", root.transform);
            ShootingRangeMissionBehaviour run = Add<ShootingRangeMissionBehaviour>(runGo);
            run.startEvent = "ChallengeStarted";  // PlayerManager dispatches it when the briefing starts the mission
            run.type = range.missionType == ShootingRangeMissionScene.ShootingRangeMissionType.byPoints
                ? ShootingRangeMissionBehaviour.Type.highScore : ShootingRangeMissionBehaviour.Type.stopwatch;
            run.countdownDuration = RunSeconds;
            ShootingRangeWave first = Wave(runGo.transform, "Wave1", "Dynamic", 0, "", "ShootingRange.wave2");
            first.dynamicTargetsToTakeDown = 2;
            ShootingRangeWave second = Wave(runGo.transform, "Wave2", "Static", 2, "ShootingRange.wave2", "");
            second.amountOfSimultaneousTargets = 2;
            Set(run, "_AllWaves", new[] { first, second });
            run.lastWave = second;

            Transform hud = MissionSceneBuilder.Hud.transform;
            GameObject timerGo = Obj("MissionTimer", hud);
            Add<Animator>(timerGo);
            MissionTimer timer = Add<MissionTimer>(timerGo);
            timer.content = Obj("TimerContent", timerGo.transform);
            timer.content.SetActive(false);
            timer.secondsLabel = Label("TimerSeconds", timer.content.transform, "");
            timer.threeSecoundsLeftSound = Add<AudioSource>(timerGo);
            timer.twoSecoundsLeftSound = timer.oneSecoundLeftSound = timer.timesUpSound = timer.threeSecoundsLeftSound;

            // The pop-up of each hit's points ("+10", "miss!"), woken with the score.
            GameObject indicatorGo = Obj("ShootingRangeScoreIndicator", hud);
            Add<Animator>(indicatorGo);
            ShootingRangeScoreIndicator indicator = Add<ShootingRangeScoreIndicator>(indicatorGo);
            indicator.scoreLabel = Label("HitScore", indicatorGo.transform, "");
            indicator.scoreOutlineLabel = Label("HitScoreOutline", indicatorGo.transform, "");
            Add<HitPopClipEvent>(indicatorGo);

            GameObject countdownGo = Obj("HUDCountdown", hud);
            Animation anim = Add<Animation>(countdownGo);
            AnimationClip clip = new AnimationClip { name = "countdown", legacy = true };
            clip.SetCurve("", typeof(Transform), "localScale.x", AnimationCurve.Linear(0f, 1f, CountdownClip, 1f));
            anim.clip = clip;
            anim.AddClip(clip, clip.name);
            Add<HUDCountdown>(countdownGo);
            CountdownClipEvent end = countdownGo.AddComponent<CountdownClipEvent>();
            end.time = CountdownClip;
            end.function = "Evt_OnCountdownFinished";

            // The kill cam that follows the shot at the last board of a stopwatch run.
            CameraAnimations cams = MissionSceneBuilder.Player.GetComponentInChildren<CameraAnimations>(true);
            if (cams != null && cams.killanimCameraPrefab == null)
            {
                GameObject killCam = new GameObject("KillCam");
                EngineLoop.RegisterAsset("Mission/KillCam", killCam);
                Add<Camera>(killCam);
                Obj("container", killCam.transform);  // the parts the cam turns back to the player's view (none here)
                cams.killanimCameraPrefab = killCam;
            }

            // The weapons' shot sounds (silent here), which the result's target plays for each hole.
            foreach (WeaponObject weapon in MissionSceneBuilder.Player.GetComponentsInChildren<WeaponObject>(true))
                if (weapon.sounds != null && (weapon.sounds.shootSounds == null || weapon.sounds.shootSounds.Length == 0))
                    weapon.sounds.shootSounds = new[] { Resources.Load<AudioClip>("Sounds/" + weapon.name + "Shot") };

            SuccessPopup();
            Activate(root);
        }

        /// <summary>The player's points with a holding wave: one per wave of boards, and the last stand.</summary>
        public const int Positions = 3;

        private static EnemyWave Hold(EnemyPath lane, string name)
        {
            Spawn late = Spawn.InstantiateNew();
            late.prefab = MissionSceneBuilder.SoldierPrefab;
            late.path = lane.gameObject;
            late.spawnType = SpawnType.Enemy;
            late.spawnDelay = 3600f;
            return Asset<EnemyWave>("", w => { w.name = name; w.spawns = new List<Spawn> { late }; });
        }

        private static GameObject Effect(string name)
        {
            GameObject go = new GameObject(name);
            EngineLoop.RegisterAsset("Mission/Effects/" + name, go);
            Add<ParticleSystem>(go);
            return go;
        }

        private static ShootingRangeWave Wave(Transform parent, string name, string kind, int firstBoard, string startEvent, string endEvent)
        {
            GameObject go = Obj(name, parent);
            Transform boards = Obj(kind, go.transform).transform;
            for (int i = firstBoard; i < firstBoard + 2; i++) Board(boards, i);
            ShootingRangeWave wave = Add<ShootingRangeWave>(go);
            wave.startEvent = startEvent;
            if (endEvent.Length > 0) wave.sendEventsOnEnd.Add(endEvent);
            return wave;
        }

        /// <summary>A wooden board: its collider (on the default layer the bullets hit) scores its points.</summary>
        private static void Board(Transform parent, int i)
        {
            GameObject go = Obj("Board" + i, parent);
            go.tag = "TargetWoodenBoard";
            go.transform.position = new Vector3(BoardX[i], BoardY, BoardZ);
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(1f, 1f, 0.1f);
            AnimatedTargetBoard board = Add<AnimatedTargetBoard>(go);
            board.animator = Add<Animator>(go);
            board.colliders.Add(new AnimatedTargetBoard.TargetBoardCollider { collider = box, score = BoardScore[i] });
        }

        /// <summary>Seconds into the result popup's intro clip when the score and reward start counting up.</summary>
        public const float ResultCountUpAt = 0.5f;

        /// <summary>The run's result: score labels, the day's leaderboard, tries and the button to buy more.</summary>
        private static void SuccessPopup()
        {
            const string path = "ShootingRangeSuccessPopup-Prefab";
            GameObject go = new GameObject("ShootingRangeSuccessPopup");
            EngineLoop.RegisterAsset(path, go);
            Add<UIPanel>(go);
            Add<Animator>(go);
            ShootingRangeSuccessPopup popup = Add<ShootingRangeSuccessPopup>(go);
            Set(popup, "leaderboard", Leaderboard(go.transform, "ResultLeaderboard"));
            foreach (string button in new[] { "nextButton", "buyMoreTriesButton" })
            {
                GameObject b = Obj(button, go.transform);
                Add<UISprite>(b);
                Set(popup, button, Add<UIButtonDelegate>(b));
            }
            // Next also goes back to the menu's range screen.
            Add<SwitchSceneMapButton>(go.transform.Find("nextButton").gameObject).viewName = Node;
            GameObject tries = Obj("triesAmountPanelEnabler", go.transform);
            Add<UIWidget>(tries);
            Set(popup, "triesAmountPanelEnabler", Add<AlphaIntro>(tries));
            GameObject holes = Obj("targetHoleAnimation", go.transform);
            Add<Animator>(holes);
            // The target drawn on the result: a hole per recorded hit (from its prefab), its sparks,
            // and the popup's animator that it asks for the decision buttons.
            GameObject hole = new GameObject("TargetHole");
            EngineLoop.RegisterAsset("UI/ShootingRangeTargetHole", hole);
            Add<UISprite>(hole);
            Add<ParticleSystem>(Obj("HoleSparks", holes.transform));
            TargetHolesAnimation target = Add<TargetHolesAnimation>(holes);
            Set(target, "holePrefab", hole);
            Set(target, "mainAnimator", go.GetComponent<Animator>());
            Set(popup, "targetHoleAnimation", Widgets(target));
            Widgets(popup);
            // The popup's intro clip: its event starts the target's holes and the count-up of score and reward.
            ClipEvents clip = go.AddComponent<ClipEvents>();
            clip.times = new[] { ResultCountUpAt };
            clip.functions = new[] { "Evt_AnimateTargetHoles" };
        }

        private static ShootingRangeLeaderboardView Leaderboard(Transform parent, string name)
        {
            GameObject go = Obj(name, parent);
            ShootingRangeLeaderboardView view = Add<ShootingRangeLeaderboardView>(go);
            view.content = Add<UIGrid>(Obj("content", go.transform));
            view.scrollview = Add<UIScrollView>(Obj("scrollview", go.transform));
            view.loadingCircle = Obj("loadingCircle", view.content.transform);
            view.scoreViewPrefab = ScoreRowPrefab();
            return view;
        }

        /// <summary>A leaderboard row: place, name, score and rank labels, rank and weapon icons.</summary>
        private static GameObject ScoreRowPrefab()
        {
            const string path = "UI/ShootingRangeScoreRow";
            GameObject row = Resources.Load<GameObject>(path);
            if (row != null && row.GetComponent<ShootingRangeLeaderboardScoreView>() != null) return row;
            row = new GameObject("ShootingRangeScoreRow");
            EngineLoop.RegisterAsset(path, row);
            ShootingRangeLeaderboardScoreView v = Add<ShootingRangeLeaderboardScoreView>(row);
            v.placeLabel = Add<UILabel>(Obj("placeLabel", row.transform));
            v.nameLabel = Add<UILabel>(Obj("nameLabel", row.transform));
            v.scoreLabel = Add<UILabel>(Obj("scoreLabel", row.transform));
            v.rankLevelLabel = Add<UILabel>(Obj("rankLevelLabel", row.transform));
            v.rankIcon = Add<UITexture>(Obj("rankIcon", row.transform));
            v.weaponIcon = Add<UITexture>(Obj("weaponIcon", row.transform));
            v.background = Add<UISprite>(Obj("background", row.transform));
            return row;
        }
    }

    /// <summary>
    /// The score indicator's animator and the event at the end of its clips: the "Hit" or "Miss"
    /// trigger plays a pop-up clip whose last frame calls OnShowAnimationFinished on the object.
    /// </summary>
    public sealed class HitPopClipEvent : MonoBehaviour
    {
        public const float ClipLength = 0.5f;
        private static readonly int Hit = Animator.StringToHash("Hit"), Miss = Animator.StringToHash("Miss");
        private float _left = -1f;

        private void Update()
        {
            Animator animator = GetComponent<Animator>();
            if (_left < 0f && (animator.GetBool(Hit) || animator.GetBool(Miss)))
            {
                animator.ResetTrigger(Hit);
                animator.ResetTrigger(Miss);
                _left = ClipLength;
            }
            else if (_left >= 0f && (_left -= Time.deltaTime) < 0f)
                gameObject.SendMessage("OnShowAnimationFinished", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Unity's animation event at the end of the HUD countdown clip: once the object's Animation
    /// starts playing, the function is called on its scripts at that time on the clip (SendMessage).
    /// </summary>
    public sealed class CountdownClipEvent : MonoBehaviour
    {
        public float time;
        public string function = "";

        private float _played = -1f;

        private void Update()
        {
            Animation anim = GetComponent<Animation>();
            bool playing = anim != null && anim.isPlaying;
            if (_played < 0f && !playing) return;
            if (_played < 0f) _played = 0f;
            float before = _played;
            _played += Time.deltaTime;
            // An event at the clip's end fires in the frame the clip ends, too.
            if (before < time && (_played >= time || !playing)) gameObject.SendMessage(function, SendMessageOptions.DontRequireReceiver);
            if (!playing) _played = -1f;
        }
    }
}
