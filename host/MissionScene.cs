using System.Collections.Generic;
using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// A mission scene as Unity would load it, built from plain objects with no art: the player rig
    /// (camera controller, PlayerWeapon with one object per weapon and its baked-in knife and grenade,
    /// PlayerHealth), the managers the mission runs through (PlayerManager, EnemiesPool, BulletsPool,
    /// ScoreManager, HeadshotRibbons, UIManager), the level (a PlayerPath whose points carry the enemy
    /// waves, EnemyPaths with waypoints and commands), enemy prefabs with colliders (body and head) on
    /// the Enemies layer, the HUD with the game's input buttons, and an inactive MissionFailedScreen.
    /// Other parts (mission end, items, pause, briefings) add their objects to the roots exposed here.
    /// </summary>
    public static class MissionSceneBuilder
    {
        /// <summary>Names of the HUD's input objects, for `click` (and NGUI press on the fire button).</summary>
        public const string FireButton = "FireButton";
        public const string SwitchWeaponButton = "WeaponSwapButton";
        public const string ZoomButton = "ZoomButton";
        public const string ZoomSlider = "ZoomSlider";
        public const string KnifeButton = "KnifeButton";
        public const string SwipeArea = "SwipeArea";

        /// <summary>The player object of the last built mission (tag Player): CameraController, PlayerWeapon, PlayerHealth.</summary>
        public static GameObject Player { get; private set; }
        /// <summary>The managers' object: PlayerManager, EnemiesPool, BulletsPool, HeadshotRibbons, UIManager.</summary>
        public static GameObject Managers { get; private set; }
        /// <summary>The HUD root (GameHud); UIManager hides and shows its children.</summary>
        public static GameObject Hud { get; private set; }
        /// <summary>The UI root holding the HUD and the mission screens.</summary>
        public static GameObject UiRoot { get; private set; }
        /// <summary>The level: the player path with its waves, the enemy paths.</summary>
        public static GameObject Level { get; private set; }

        /// <summary>Enemy prefabs (registered assets "Enemies/Soldier", "Enemies/Sniper").</summary>
        public static GameObject SoldierPrefab { get; private set; }
        public static GameObject SniperPrefab { get; private set; }
        /// <summary>The melee enemy of the third wave ("Enemies/Brute"): walks up to the player, taunts and strikes.</summary>
        public static GameObject BrutePrefab { get; private set; }

        /// <summary>Seconds a waypoint's "shoot" stop lasts before the enemy walks on.</summary>
        public const float ShootingStop = 8f;

        /// <summary>
        /// Builds the mission scene's objects (inactive), then wakes them in Unity's load order: score
        /// and managers first, the player, the level, the UI. Returns the level root.
        /// </summary>
        public static GameObject BuildMission(string sceneName)
        {
            ChallengeBalance balance = ChallengeBalance.instance;
            if (balance.currentMission == null)
            {
                Debug.LogWarning("Host: mission scene " + sceneName + " loaded with no mission chosen");
            }

            MakeSharedAssets();
            GameObject score = Root("ScoreManager", typeof(ScoreManager));
            Managers = BuildManagers();
            GameObject playerContainer = BuildPlayer();
            Level = BuildLevel(sceneName);
            UiRoot = BuildUi();

            // Woken in Unity's load order; the other parts' builders (mission end, items, briefings)
            // add their objects after this.
            Activate(score, Managers, playerContainer, Level, UiRoot);
            return Level;
        }

        /// <summary>
        /// The touches a mission needs besides `click`, sent the way NGUI's UICamera sends them:
        /// `press NAME` (OnPress(true): the fire button starts firing), `release NAME` (OnPress(false)),
        /// `drag NAME DX DY` (OnDrag with that delta in pixels: the swipe area turns the view).
        /// Each is followed by one frame. False when the verb is none of these.
        /// </summary>
        public static bool Command(string verb, string arg, System.IO.TextWriter output)
        {
            if (verb != "press" && verb != "release" && verb != "drag") return false;
            string[] parts = arg.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            Vector2 delta = Vector2.zero;
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            if (parts.Length == 0 || (verb == "drag" && (parts.Length < 3
                || !float.TryParse(parts[1], System.Globalization.NumberStyles.Float, inv, out delta.x)
                || !float.TryParse(parts[2], System.Globalization.NumberStyles.Float, inv, out delta.y))))
            {
                output.WriteLine(verb == "drag" ? "drag: NAME DX DY expected" : verb + ": NAME expected");
                return true;
            }
            bool found = false;
            Frames.OnMainThread(() =>
            {
                GameObject go = Program.FindActive(parts[0]);
                found = go != null;
                if (!found) return;
                if (verb == "drag") UICamera.Notify(go, "OnDrag", delta);
                else UICamera.Notify(go, "OnPress", verb == "press");
            });
            if (!found) output.WriteLine(verb + ": no active object named " + parts[0]);
            Frames.Frame(1f / 30f);
            return true;
        }

        /// <summary>
        /// The shooting values of an enemy balance (the mission data's enemies and throwers): rate of
        /// fire, series, aiming times before the first and later hits, reload, bullet speeds.
        /// EnemyShooting reads these from the mission's balance first.
        /// </summary>
        public static void ShootingBalance(BalanceEnemy b, float difficulty)
        {
            Prop(b.prop_shotsPerSecond, 4f);
            Prop(b.prop_serieDuration, 0.5f);
            Prop(b.prop_delayBetweenSeries, 0.6f);
            Prop(b.prop_accurancy, 1f);
            Prop(b.prop_startDelay, 0.2f);
            Prop(b.prop_reloadingDuration, 2f);
            Prop(b.prop_bulletVelocityRPG, 20f);
            Prop(b.prop_bulletVelocityGrenade, 15f);
            Prop(b.prop_startHitMin, 8f / difficulty);
            Prop(b.prop_startHitMax, 10f / difficulty);
            Prop(b.prop_continueHitMin, 5f / difficulty);
            Prop(b.prop_continueHitMax, 8f / difficulty);
            if (b.prop_damage.Count == 0) Prop(b.prop_damage, 5f * difficulty);
        }

        /// <summary>
        /// A weapon's recoil curves (kick up and sideways, camera push, zoom sway), flat: the recoil
        /// still widens the spread and dies away, the view is not thrown.
        /// </summary>
        public static void RecoilCurves(RecoilParameters r)
        {
            if (r.recoilCurveX == null) r.recoilCurveX = new AnimationCurve();
            if (r.recoilCurveY == null) r.recoilCurveY = new AnimationCurve();
            if (r.positionOffsetCurve == null) r.positionOffsetCurve = new AnimationCurve();
            if (r.zoomShakeCurveX == null) r.zoomShakeCurveX = new AnimationCurve();
            if (r.zoomShakeCurveY == null) r.zoomShakeCurveY = new AnimationCurve();
        }

        private static void Prop(List<BalanceProperty> list, float value)
        {
            if (list.Count == 0) list.Add(new BalanceProperty { _value = value, _from = 1 });
        }

        // ---------------- shared assets ----------------

        private static AnimationStateSet s_emptyStates;
        private static GameObject s_bulletPrefab, s_enemyBulletPrefab, s_decalsPrefab, s_shadowPrefab, s_grenadePrefab;
        private static GrenadeItem s_grenadeItem;
        private static AimingUpgradeSet s_aimSet;
        private static Camera s_playerCamera;
        private static GearItem s_knifeItem;

        private static void MakeSharedAssets()
        {
            s_emptyStates = Asset<AnimationStateSet>("");
            s_bulletPrefab = Prefab("Mission/PlayerBullet", typeof(TrailRenderer));
            s_enemyBulletPrefab = Prefab("Mission/EnemyBullet", typeof(TrailRenderer));
            s_decalsPrefab = Prefab("Mission/Decals", typeof(Edelweiss.DecalSystem.DS_Decals));
            s_shadowPrefab = Prefab("Mission/EnemyShadow", typeof(Projector), typeof(EnemyShadowDisabler));
            s_shadowPrefab.GetComponent<Projector>().fieldOfView = 30f;
            s_shadowPrefab.GetComponent<EnemyShadowDisabler>().animationScale = 60f;
            s_grenadePrefab = GrenadePrefab();
            s_grenadeItem = Asset<GrenadeItem>("Mission/Gears/grenade", g => { g.itemKey = "grenade"; g.gearName = "Grenade"; });
            s_knifeItem = Asset<GearItem>("Mission/Gears/knife", g => { g.itemKey = "knife"; g.gearName = "Knife"; });
            SoldierPrefab = EnemyPrefab("Enemies/Soldier", "rifle", false);
            SniperPrefab = EnemyPrefab("Enemies/Sniper", "sniper", true);
            BrutePrefab = MeleePrefab("Enemies/Brute");
        }

        /// <summary>The hand grenade: a body to throw, a fuse, and the effects it leaves when it explodes.</summary>
        private static GameObject GrenadePrefab()
        {
            GameObject go = Prefab("Mission/HandGrenade", typeof(Rigidbody));
            go.GetComponent<Rigidbody>().isKinematic = true;   // held in the hand until thrown
            HandGrenade grenade = Add<HandGrenade>(go);
            // Thrown level, it comes down 18 units ahead (where the first wave stands) as the fuse ends.
            grenade.throwVelocity = 12f;
            grenade.yVelocityBoost = 6f;
            grenade.explosionDelay = 1.5f;
            grenade.explosionRadius = 5f;
            grenade.damageMultiplier = 2f;
            grenade.mesh = Add<MeshRenderer>(Obj("Mesh", go.transform));
            grenade.glow = Add<ParticleEmitter>(Obj("Glow", go.transform));
            grenade.sparks = Add<ParticleEmitter>(Obj("Sparks", go.transform));
            grenade.smoke = Add<ParticleSystem>(Obj("Smoke", go.transform));
            grenade.audioSource = Add<AudioSource>(Obj("Boom", go.transform));
            return go;
        }

        /// <summary>A prefab registered before its components are added, so nothing on it wakes.</summary>
        private static GameObject Prefab(string path, params System.Type[] components)
        {
            GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            EngineLoop.RegisterAsset(path, go);
            foreach (System.Type t in components) Fill(go.AddComponent(t));
            return go;
        }

        private static GameObject EnemyPrefab(string path, string tool, bool helmet)
        {
            GameObject go = Prefab(path);
            go.layer = LayerMask.NameToLayer("Enemies");
            go.tag = "Enemy";
            Add<Animation>(go);
            AnimationStateController anim = Add<AnimationStateController>(go);
            anim.stateSet = s_emptyStates;
            Enemy enemy = Add<Enemy>(go);
            enemy.type = Enemy.Type.enemy;
            enemy.tool = tool;
            enemy.helmet = helmet;
            enemy.hit = Asset<AnimationMix>("", m => m.animationSet = s_emptyStates);
            enemy.shadow = s_shadowPrefab;
            enemy.velocityWalk = 2f;
            Add<SimpleHitController>(go);
            Add<Rigidbody>(go);
            EnemyShooting shooting = Add<EnemyShooting>(go);
            shooting.bullet = s_enemyBulletPrefab;
            shooting.damage = 10f;

            // Colliders on the Enemies layer, each pointing back at its enemy: body and head.
            Part(go, "Body", "Enemy", new Vector3(0f, 0.9f, 0f), new Vector3(0.6f, 1.4f, 0.4f), enemy);
            Part(go, "Head", "EnemyHead", new Vector3(0f, 1.75f, 0f), new Vector3(0.3f, 0.3f, 0.3f), enemy);
            GameObject gun = Obj("Gun_bone", go.transform);
            gun.transform.localPosition = new Vector3(0.3f, 1.3f, 0.3f);
            Obj("bulletSpawnPoint", gun.transform);
            if (helmet)
            {
                GameObject h = Obj("Helmet", go.transform);
                h.tag = "Helmet";
            }
            return go;
        }

        /// <summary>A melee enemy: no gun, EnemyHitting strikes the player twice per attack (two hits of half its damage), then taunts.</summary>
        private static GameObject MeleePrefab(string path)
        {
            GameObject go = Prefab(path);
            go.layer = LayerMask.NameToLayer("Enemies");
            go.tag = "Enemy";
            Add<Animation>(go);
            Add<AnimationStateController>(go).stateSet = s_emptyStates;
            Enemy enemy = Add<Enemy>(go);
            enemy.type = Enemy.Type.enemy;
            enemy.tool = "knife";
            enemy.hit = Asset<AnimationMix>("", m => m.animationSet = s_emptyStates);
            enemy.shadow = s_shadowPrefab;
            enemy.velocityWalk = 3f;
            Add<SimpleHitController>(go);
            Add<Rigidbody>(go);
            EnemyHitting hitting = Add<EnemyHitting>(go);
            hitting.damage = 6f;
            hitting.hitsBeforeBreak = 2;
            hitting.breakDuration = 1f;
            hitting.attackVariants = new[] { new EnemyAttackVariant { animationLength = 1.2f, hitDelays = new[] { 0.4f, 0.4f }, audioClips = new AudioClip[0] } };
            hitting.tauntVariants = new[] { new EnemyTauntVariant { tauntChance = 1f, animationDuration = 1f } };
            Part(go, "Body", "Enemy", new Vector3(0f, 0.9f, 0f), new Vector3(0.7f, 1.5f, 0.5f), enemy);
            Part(go, "Head", "EnemyHead", new Vector3(0f, 1.8f, 0f), new Vector3(0.3f, 0.3f, 0.3f), enemy);
            return go;
        }

        private static void Part(GameObject enemy, string name, string tag, Vector3 center, Vector3 size, Enemy owner)
        {
            GameObject part = Obj(name, enemy.transform);
            part.tag = tag;
            part.layer = LayerMask.NameToLayer("Enemies");
            part.transform.localPosition = center;
            BoxCollider box = part.AddComponent<BoxCollider>();
            box.size = size;
            Add<EnemyPointer>(part).enemyPointer = owner;
        }

        // ---------------- managers ----------------

        private static GameObject BuildManagers()
        {
            GameObject managers = Root("Managers");
            Add<PlayerManager>(managers);
            Add<EnemiesPool>(managers);
            BulletsPool bullets = Add<BulletsPool>(managers);
            bullets._PlayerBulletPrefab = s_bulletPrefab;
            bullets._EnemyBulletPrefab = s_enemyBulletPrefab;
            Add<HeadshotRibbons>(managers);
            Add<UIManager>(managers);
            Obj("Dynamic");
            return managers;
        }

        // ---------------- player ----------------

        private static GameObject BuildPlayer()
        {
            GameObject container = Root("Player container", typeof(EnemySwapPrefabs));
            GameObject player = Obj("Player", container.transform);
            player.tag = "Player";
            Player = player;

            GameObject cameraGo = Obj("Camera - Main", player.transform);
            Camera camera = Add<Camera>(cameraGo);
            camera.fieldOfView = 60f;
            CameraZoomController zoom = Add<CameraZoomController>(cameraGo);
            Set(zoom, "cameraSet", new[] { camera });

            GameObject body = Obj("PlayerBody", player.transform);
            Add<Animation>(body);
            Add<AnimationStateController>(body).stateSet = s_emptyStates;
            Obj("hand", body.transform);
            BakedGear("grenade", body.transform);
            BakedGear("knife", body.transform);
            foreach (WeaponItem item in Resources.LoadAll<WeaponItem>("Weapons")) WeaponObjectFor(item, body.transform);

            GameObject aim = Obj("AimSign", player.transform);
            AimingUpgradeSet aimSet = Add<AimingUpgradeSet>(aim);
            aimSet.left = SpriteObj("left", aim.transform);
            aimSet.right = SpriteObj("right", aim.transform);
            aimSet.top = SpriteObj("top", aim.transform);
            aimSet.down = SpriteObj("down", aim.transform);
            aimSet.sightSizeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            aimSet.movementSightSizeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            s_aimSet = aimSet;
            s_playerCamera = camera;

            GameObject grenadeBone = Obj("GrenadeBone", body.transform);
            GameObject adrenaline = Obj("Syringe", body.transform);
            GameObject knife = Obj("Knife", body.transform);
            GameObject knifeCollider = Obj("KnifeCollider", knife.transform, typeof(KnifeCollider));
            // The blade's reach: a box from the body to 2.25 units ahead, where a melee enemy stands to strike.
            knifeCollider.transform.localPosition = new Vector3(0f, 0f, 1f);
            BoxCollider blade = knifeCollider.AddComponent<BoxCollider>();
            blade.isTrigger = true;
            blade.size = new Vector3(1f, 2f, 2.5f);

            Add<AudioSource>(player);
            PlayerSoundSet sounds = PlayerSounds();
            Add<Fx_MuzzleFlash>(player);
            CameraRecoil recoil = Add<CameraRecoil>(player);
            recoil.AimingUpgradeSet = aimSet;
            recoil.cameraZoomController = zoom;
            Add<CameraShaker>(player);
            Add<Fx_GrenadeHit>(player);
            Add<ProjectileHitResolver>(player);
            Set(player.GetComponent<ProjectileHitResolver>(), "_ProjectileImpactAudioSource", player.GetComponent<AudioSource>());
            Add<BulletEmitter>(player);
            Add<BloodDecals>(player).decalsPrefab = s_decalsPrefab;
            Add<PlayerBulletDecals>(player).decalsPrefab = s_decalsPrefab;
            // The kill-cam cinematics (movie cameras, the slow bullet) are not built here: the last kill
            // of a mission plays out as any other kill.
            Add<CameraAnimations>(player).finalKillCamEnabled = false;
            Add<OpenDiveController>(player);

            PlayerWeapon weapon = Add<PlayerWeapon>(player);
            Set(weapon, "cameraZoomController", zoom);
            Set(weapon, "playerBody", body);
            Set(weapon, "playerCamera", camera);
            Set(weapon, "aimSign", aim);
            Set(weapon, "playerSoundSet", sounds);
            Set(weapon, "grenadePrefab", s_grenadePrefab);
            Set(weapon, "grenadeBone", grenadeBone);
            Set(weapon, "adrenalineRenderer", adrenaline);
            Set(weapon, "knifeRenderer", knife);
            Set(weapon, "knifeCollider", knifeCollider);
            Set(weapon, "bakedInGears", new GearItem[] { s_grenadeItem, s_knifeItem });

            PlayerHealth health = Add<PlayerHealth>(player);
            health.CameraControllerOwner = player;
            health.playerSoundSet = sounds;
            health.kevlarItem = Resources.Load<KevlarItem>("Items/kevlar");

            CameraControllerInitializer init = Add<CameraControllerInitializer>(player);
            init.playerWeapon = player;
            init.playerWeaponComponent = weapon;
            init.PlayerBody = body;

            PlayerManager manager = Managers.GetComponent<PlayerManager>();
            manager.CameraControllerOwner = player;
            manager.playerWeapon = weapon;
            manager.playerHealth = health;
            return container;
        }

        /// <summary>The player's voice set: one silent sound in each list the code picks from.</summary>
        private static PlayerSoundSet PlayerSounds()
        {
            AudioClip clip = AudioClip.Create("silence", 4410, 1, 44100, false);
            return Asset<PlayerSoundSet>("Mission/PlayerSounds", s =>
            {
                foreach (System.Reflection.FieldInfo f in typeof(PlayerSoundSet).GetFields())
                {
                    if (f.FieldType == typeof(SoundAsset[]))
                        f.SetValue(s, new[] { Asset<SoundAsset>("", a => { a.name = f.Name; a.clip = clip; a.volume = 0.5f; }) });
                    else if (f.FieldType == typeof(AudioClip[]))
                        f.SetValue(s, new[] { clip });
                }
            });
        }

        private static GameObject SpriteObj(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            Add<UISprite>(go);
            return go;
        }

        /// <summary>A baked-in gear's object (grenade, knife) under the player body, named after its key.</summary>
        private static void BakedGear(string key, Transform body)
        {
            GearObject gear = Add<GearObject>(Obj(key, body));
            gear.animations = s_emptyStates;
            gear.meshObject = Obj("Mesh", gear.transform, typeof(SkinnedMeshRenderer));
        }

        /// <summary>The weapon's object under the player body, named after its key as PlayerWeapon looks it up.</summary>
        private static void WeaponObjectFor(WeaponItem item, Transform body)
        {
            GameObject go = Obj(item.itemKey, body);
            WeaponObject wo = Add<WeaponObject>(go);
            wo.animations = s_emptyStates;
            wo.meshObject = Obj("Mesh", go.transform, typeof(SkinnedMeshRenderer));
            wo.sounds = Asset<WeaponSoundsSet>("");
            wo.bulletSource = Obj("BulletSource", go.transform);
            wo.bulletSourceZoom = Obj("BulletSourceZoom", go.transform);
            wo.muzzleFX = Obj("MuzzleFx", go.transform);
            wo.muzzleFXZoom = Obj("MuzzleFxZoom", go.transform);
        }

        // ---------------- level ----------------

        private static GameObject BuildLevel(string sceneName)
        {
            GameObject level = Root("Level");

            // Enemy paths: each starts 20-30 units ahead of the player, walks closer, stops to shoot.
            EnemyPath west = EnemyPathAt(level.transform, "PathWest", new Vector3(-4f, 0f, 25f), new Vector3(-3f, 0f, 18f));
            EnemyPath east = EnemyPathAt(level.transform, "PathEast", new Vector3(4f, 0f, 25f), new Vector3(3f, 0f, 18f));
            EnemyPath roof = EnemyPathAt(level.transform, "PathRoof", new Vector3(0f, 4f, 30f), new Vector3(1f, 4f, 30f));

            GameObject pathGo = Obj("PlayerPath", level.transform);
            PlayerPath path = Add<PlayerPath>(pathGo);
            path.startingPath = true;
            EnemyWave first = Wave("wave1", Spawn(SoldierPrefab, west, 0f), Spawn(SoldierPrefab, east, 1f));
            EnemyWave second = Wave("wave2", Spawn(SniperPrefab, roof, 0f), Spawn(SoldierPrefab, west, 0.5f));
            EnemyPath melee = MeleePathAt(level.transform, "PathMelee", new Vector3(0f, 0f, 22f), new Vector3(0f, 0f, 9.5f));
            EnemyWave third = Wave("wave3", Spawn(BrutePrefab, melee, 0f));
            ChallengeMission mission = ChallengeBalance.instance.currentMission;
            string start = mission != null && mission.missionScene != null ? mission.CheckpointName : "start";
            path._points = new List<PlayerPoint>
            {
                Point(path, new Vector3(0f, 1.6f, 0f), start, first, true),
                Point(path, new Vector3(0f, 1.6f, 4f), "", second, true),
                Point(path, new Vector3(0f, 1.6f, 8f), "", third, true),
                Point(path, new Vector3(0f, 1.6f, 8.5f), "finish", null, false),
            };
            path._points[0].startingPoint = true;
            return level;
        }

        private static PlayerPoint Point(PlayerPath path, Vector3 position, string checkpoint, EnemyWave wave, bool waitForWave)
        {
            return Asset<PlayerPoint>("", p =>
            {
                p.container = path;
                p.position = position;
                p.rotation = Quaternion.identity;
                p.rotationEnabled = true;
                p.shootingEnabled = true;
                p.reloadingEnabled = true;
                p.moveToNextPoint = !waitForWave;
                p.waitForPreviousWave = waitForWave;
                p.velocityToNext = 4f;
                p.checkpointName = checkpoint;
                p.enemyWave = wave;
            });
        }

        private static EnemyWave Wave(string name, params Spawn[] spawns)
        {
            return Asset<EnemyWave>("", w =>
            {
                w.name = name;
                w.spawns = new List<Spawn>(spawns);
                w.maxUnitsLimit = 4;
            });
        }

        private static Spawn Spawn(GameObject prefab, EnemyPath path, float delay)
        {
            Spawn s = global::Spawn.InstantiateNew();
            s.prefab = prefab;
            s.path = path.gameObject;
            s.spawnType = SpawnType.Enemy;
            s.spawnDelay = delay;
            return s;
        }

        /// <summary>An enemy path: appear at from, walk to to, start shooting, taunt, keep shooting.</summary>
        private static EnemyPath EnemyPathAt(Transform parent, string name, Vector3 from, Vector3 to)
        {
            return PathAt(parent, name, from, to, Command(name + "_shoot", Asset<EnemyCommandStand>(""), Asset<EnemyCommandStartShooting>(""),
                Asset<EnemyCommandDelay>("", d => d.duration = ShootingStop)));
        }

        /// <summary>A melee path: appear at from (sending the grenade reminder's event), walk up to the player at to, taunt, attack.</summary>
        private static EnemyPath MeleePathAt(Transform parent, string name, Vector3 from, Vector3 to)
        {
            EnemyPath path = PathAt(parent, name, from, to, Command(name + "_attack", Asset<EnemyCommandStand>(""), Asset<EnemyCommandTaunt>(""),
                Asset<EnemyCommandMeleeAttack>("")));
            path._points[0].command._commands.Insert(0, Asset<EnemyCommandEvent>("", e => e.eventName = "ShowGrenadeReminder"));
            return path;
        }

        /// <summary>A path of two waypoints: walk from from to to, then run the stop's commands.</summary>
        private static EnemyPath PathAt(Transform parent, string name, Vector3 from, Vector3 to, EnemyCommandCustom stop)
        {
            GameObject go = Obj(name, parent);
            EnemyPath path = Add<EnemyPath>(go);
            path._points = new List<WayPoint>
            {
                WayPointAt(path, from, Command(name + "_walk", Asset<EnemyCommandWalk>(""))),
                WayPointAt(path, to, stop),
            };
            return path;
        }

        private static WayPoint WayPointAt(EnemyPath path, Vector3 position, EnemyCommandCustom command)
        {
            return Asset<WayPoint>("", w =>
            {
                w.container = path;
                w.position = position - path.transform.position;
                w.command = command;
            });
        }

        private static EnemyCommandCustom Command(string name, params EnemyCommand[] commands)
        {
            return Asset<EnemyCommandCustom>("", c =>
            {
                c.name = name;
                c._commands = new List<EnemyCommand>(commands);
            });
        }

        // ---------------- UI ----------------

        private static GameObject BuildUi()
        {
            GameObject ui = Root("UI Root", typeof(UIRoot), typeof(UIPanel));
            Camera uiCamera = Obj("Camera", ui.transform, typeof(Camera), typeof(UICamera)).GetComponent<Camera>();
            s_aimSet.enemyHealthBars = HealthBars(ui.transform, "EnemyHealthBars", true, uiCamera);
            s_aimSet.allyHealthBars = HealthBars(ui.transform, "AllyHealthBars", false, uiCamera);

            GameObject hud = Obj("GameHud", ui.transform);
            Hud = hud;
            GameHud gameHud = Add<GameHud>(hud);
            Set(gameHud, "_Pause", Obj("PauseSlot", hud.transform));
            Set(gameHud, "_Healthbar", Obj("Healthbar", hud.transform));
            Managers.GetComponent<UIManager>().hudRoot = hud;

            PlayerHealthBar healthBar = Add<PlayerHealthBar>(gameHud.transform.Find("Healthbar").gameObject);
            healthBar.HealthBar = Add<UIProgressBar>(healthBar.gameObject);
            healthBar.HealthBar.foregroundWidget = Add<UISprite>(Obj("HealthFill", healthBar.transform));

            Add<ShootButton>(Button(FireButton, hud.transform)).PlayerWeaponOwner = Player;
            WeaponSwap(hud.transform);
            GameObject zoom = Button(ZoomButton, hud.transform);
            Add<SwitchZoomButton>(zoom).sprite = zoom.GetComponent<UISprite>();
            ZoomSliderAt(hud.transform);
            Add<UseKnifeButton>(Button(KnifeButton, hud.transform)).weapon = Player.GetComponent<PlayerWeapon>();
            Add<SwipeAreaButton>(Button(SwipeArea, hud.transform)).CameraControllerOwner = Player;
            // The headshot ribbons, each shown for a moment on the event HeadshotRibbons sends.
            GameObject ribbons = Obj("HeadshotRibbons", hud.transform);
            Add<BadassMessages>(ribbons).events = new[] { Ribbon(ribbons.transform, "Basic", "ribbonHeadshot", 1),
                Ribbon(ribbons.transform, "Good", "ribbonHeadshotStreak", 2), Ribbon(ribbons.transform, "Awesome", "ribbonDominating", 3) };

            GameObject failed = Obj("MissionFailedScreen", ui.transform);
            failed.SetActive(false);
            Widgets(Add<MissionFailedScreen>(failed));
            Managers.GetComponent<PlayerManager>().missionFailedScreen = failed.GetComponent<MissionFailedScreen>();
            return ui;
        }

        private static BadassMessages.MessageLink Ribbon(Transform parent, string kind, string key, int priority)
        {
            UILabel label = Localized("HeadshotRibbon" + kind, parent, key);
            label.gameObject.SetActive(false);
            return new BadassMessages.MessageLink { sprite = label, eventName = "ShowHeadshotRibbon" + kind, priority = priority, showAdditionalTime = 1f };
        }

        /// <summary>
        /// The zoom slider of the weapons whose scope zooms in steps: a vertical scroll view from 1.5x
        /// (at -100) to 15x (at +100), dragged by its collider.
        /// </summary>
        private static void ZoomSliderAt(Transform hud)
        {
            GameObject drag = Button(ZoomSlider, hud);
            GameObject go = Obj("ZoomSliderView", hud, typeof(UIPanel));
            UIScrollView view = Add<UIScrollView>(go);
            view.movement = UIScrollView.Movement.Vertical;
            Add<UIDragScrollView>(drag).scrollView = view;
            ZoomSlider slider = Add<ZoomSlider>(go);
            slider.sliderCollider = drag;
            slider.sliderSafetyZoneCollider = Obj("ZoomSliderSafetyZone", hud, typeof(BoxCollider));
            slider.sprite = Add<UISprite>(Obj("Sprite", go.transform));
            slider.thumb = Obj("Thumb", go.transform).transform;
            slider.oneAndHalfXZoomPosition = -100f;
            slider.fifteenZoomPosition = 100f;
        }

        /// <summary>
        /// The weapon swap widget: two slots (equipped weapon on top, pistol slot below) with their
        /// ammo counters and weapon icons, and the button that swaps them.
        /// </summary>
        private static void WeaponSwap(Transform hud)
        {
            GameObject go = Obj("WeaponSwap", hud);
            SwapWeapons swap = Add<SwapWeapons>(go);
            swap.playerWeapon = Player.GetComponent<PlayerWeapon>();
            swap.topSlot = Slot(go.transform, "TopSlot");
            swap.bottomslot = Slot(go.transform, "BottomSlot");
            swap.colliderContainer = Add<UIButtonDelegate>(Button(SwitchWeaponButton, go.transform));
        }

        private static GameWeaponSlot Slot(Transform parent, string name)
        {
            GameObject go = Obj(name, parent);
            Add<UIWidget>(go);
            GameWeaponSlot slot = Add<GameWeaponSlot>(go);
            slot.ammoCounter = Add<UILabelExt>(Obj(name + "Ammo", go.transform));
            slot.weaponIcons = Obj(name + "Icons", go.transform);
            List<GameObject> icons = new List<GameObject>();
            foreach (WeaponItem item in Resources.LoadAll<WeaponItem>("Weapons"))
            {
                GameObject icon = Obj(item.itemKey, slot.weaponIcons.transform);
                Add<UISprite>(icon).spriteName = item.iconPath;
                icons.Add(icon);
            }
            Add<BehaviorArray>(slot.weaponIcons).array = icons.ToArray();
            return slot;
        }

        /// <summary>A pool of health bars shown over the targeted enemies (or allies), from a blueprint bar.</summary>
        private static EnemyHealthBarManager HealthBars(Transform parent, string name, bool enemies, Camera uiCamera)
        {
            GameObject go = Obj(name, parent);
            EnemyHealthBarManager manager = Add<EnemyHealthBarManager>(go);
            manager.enemyHealthbars = enemies;
            manager.healthBarPoolSize = 2;
            GameObject bar = Obj(enemies ? "EnemyHealthBar" : "AllyHealthBar", go.transform);
            Add<UIWidget>(bar);
            Add<Animator>(bar);
            EnemyHealthBar health = Add<EnemyHealthBar>(bar);
            health.slider = Add<UISlider>(Obj("Slider", bar.transform));
            health.gameCamera = s_playerCamera;
            health.uiCamera = uiCamera;
            health.crosshair = s_aimSet;
            health.enemyNameLabel = Add<UILabel>(Obj(enemies ? "EnemyName" : "AllyName", bar.transform));
            return manager;
        }

        private static GameObject Button(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            Add<UISprite>(go);
            go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
