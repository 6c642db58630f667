/*
 * Drives a mission scene the way a player would, then checks shooting against the game's state,
 * events and HUD. MissionTouch turns swipes, taps and holds into NGUI notifications on the main
 * thread, advancing one frame after each. It then reads back the weapon, HUD labels and living
 * enemies. ListeningTest registers game-event handlers and keeps an undo for each, so Dispose can
 * unregister them once the test ends. Each test runs inside Isolated.Run, starts a mission with a
 * profile callback, and lets the game play by waiting on the GameRun. Listeners must be registered
 * before the action they count; a few are registered in the profile callback, during
 * MissionPlay.Start.
 */
using System.Collections.Generic;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>The player's touches in a mission, as NGUI sends them: swipe to aim, hold the fire button, tap the HUD buttons.</summary>
    internal static class MissionTouch
    {
        /// <summary>Degrees the view turns per pixel swiped at the unzoomed field of view, with the default swipe sensitivity.</summary>
        private const float DegreesPerPixel = 0.15f;

        /// <summary>
        /// Press and Release send NGUI's OnPress with true and false. A tap is a Press followed by
        /// a Release, each taking its own frame.
        /// </summary>
        public static void Press(string name) { Notify(name, "OnPress", true); }
        public static void Release(string name) { Notify(name, "OnPress", false); }

        /// <summary>One swipe on the swipe area, then a frame without one (the next swipe starts afresh).</summary>
        public static void Drag(float dx, float dy)
        {
            // The swipe delta goes to the swipe area as an OnDrag argument, so dx and dy are in
            // screen pixels.
            Notify(MissionSceneBuilder.SwipeArea, "OnDrag", new Vector2(dx, dy));
            Frames.Frame(1f / 30f);
        }

        /// <summary>A drag on the zoom slider, up (positive) or down.</summary>
        public static void SlideZoom(float dy) { Notify(MissionSceneBuilder.ZoomSlider, "OnDrag", new Vector2(0f, dy)); }

        /// <summary>
        /// Each notification runs on the main thread and fails the test at once if no active object
        /// has that name. It then advances one 1/30 s frame so the game can react before the caller
        /// reads its state.
        /// </summary>
        private static void Notify(string name, string message, object arg)
        {
            Frames.OnMainThread(() =>
            {
                GameObject go = Program.FindActive(name);
                Assert.True(go != null, "no active object named " + name);
                UICamera.Notify(go, message, arg);
            });
            Frames.Frame(1f / 30f);
        }

        /// <summary>
        /// The view is the camera under the player, so its position and euler angles are what AimAt
        /// steers.
        /// </summary>
        public static Transform View { get { return MissionSceneBuilder.Player.GetComponentInChildren<Camera>().transform; } }

        /// <summary>Swipes until the view's centre points at the world point (as a player lines up the crosshair).</summary>
        public static void AimAt(Vector3 point)
        {
            // Each pass measures the remaining angle and swipes the whole of it, at most six
            // times, since the result of a swipe may not match the DegreesPerPixel estimate
            // exactly. If it has not converged after six passes it returns quietly, and the test's
            // later asserts catch the miss.
            for (int i = 0; i < 6; i++)
            {
                Vector3 to = point - View.position;
                // Atan2(x, z) gives the heading about the vertical axis, so a point straight ahead
                // on +z has a yaw of 0.
                float yaw = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
                // The pitch is negated because a positive rotation about the camera's x axis tips
                // the view down.
                float pitch = -Mathf.Atan2(to.y, new Vector2(to.x, to.z).magnitude) * Mathf.Rad2Deg;
                // DeltaAngle gives the shortest signed turn in the range -180 to 180, so a view at
                // 350° aiming at 10° turns +20° rather than -340°.
                float dYaw = Mathf.DeltaAngle(View.eulerAngles.y, yaw);
                float dPitch = Mathf.DeltaAngle(View.eulerAngles.x, pitch);
                // Within 0.05° on both axes the crosshair counts as lined up.
                if (Mathf.Abs(dYaw) < 0.05f && Mathf.Abs(dPitch) < 0.05f) return;
                // The angles are converted to pixels at 0.15° per pixel, so 3° of yaw is a 20 px
                // swipe. The dy sign is flipped, so a positive dy turns the view upward.
                Drag(dYaw / DegreesPerPixel, -dPitch / DegreesPerPixel);
            }
        }

        /// <summary>Holds the fire button until the condition holds (or the time runs out), then lets go.</summary>
        public static void FireUntil(GameRun run, System.Func<bool> done, float maxSeconds = 10f)
        {
            // The fire button stays pressed while the condition is polled. The condition is
            // checked every 0.1 s, so the default of 10 s allows up to 100 polls.
            Press(MissionSceneBuilder.FireButton);
            for (float t = 0f; t < maxSeconds && !done(); t += 0.1f) run.Wait(0.1f);
            // Release runs whether or not the condition was met, so the button is never left held
            // down.
            Release(MissionSceneBuilder.FireButton);
        }

        /// <summary>
        /// Taps the fire button once per shot, lining the crosshair up on the target before each tap
        /// (a hit on the player shakes the view), until the condition holds or the shots run out.
        /// </summary>
        public static void TapAt(GameRun run, System.Func<Vector3> target, System.Func<bool> done, int maxShots = 12)
        {
            // The condition is checked before each shot, so a target that is already dead costs no
            // shots.
            for (int i = 0; i < maxShots && !done(); i++)
            {
                // The target is recomputed for every shot because the enemy moves and hits shake
                // the view.
                AimAt(target());
                // Before tapping, it waits up to 5 s in 0.1 s steps for the weapon to be able to
                // shoot and not be reloading. Without this wait a tap could be swallowed.
                for (float w = 0f; w < 5f && (!Weapon.CanShoot || Weapon.IsReloading); w += 0.1f) run.Wait(0.1f);
                Press(MissionSceneBuilder.FireButton);
                Release(MissionSceneBuilder.FireButton);
                run.Wait(0.6f);  // the bullet's flight, and the weapon ready for the next shot
            }
        }

        /// <summary>
        /// Reads through PlayerManager every time, so after a switch it reflects the player's
        /// weapon as it is then.
        /// </summary>
        public static PlayerWeapon Weapon { get { return PlayerManager.instance.playerWeapon; } }

        /// <summary>A label of the HUD (shown or hidden).</summary>
        public static string Label(string name)
        {
            // Passing true includes inactive labels. The first label with a matching name wins,
            // and null means no label has that name.
            foreach (UILabel l in MissionSceneBuilder.Hud.GetComponentsInChildren<UILabel>(true))
                if (l.name == name) return l.text;
            return null;
        }

        /// <summary>The living enemy of the running waves nearest to x (the east one at +3, the west one at -3).</summary>
        public static Enemy EnemyAt(float x)
        {
            // Only the x distance counts. On a tie the earlier enemy is kept, and when no enemies
            // are alive the result is null.
            Enemy best = null;
            foreach (Enemy e in MissionPlay.LivingEnemies())
                if (best == null || Mathf.Abs(e.transform.position.x - x) < Mathf.Abs(best.transform.position.x - x)) best = e;
            return best;
        }

        /// <summary>
        /// Looks up the child transform by name, such as "Head" or "Body", and returns its world
        /// position. An unknown part name fails with a null reference.
        /// </summary>
        public static Vector3 Part(Enemy e, string part) { return e.transform.Find(part).position; }
    }

    /// <summary>Game events a test listens to, unregistered when the test ends (the game's Evt is one static registry).</summary>
    public abstract class ListeningTest : System.IDisposable
    {
        /// <summary>
        /// Holds one undo action per registration, in the order the registrations were made.
        /// </summary>
        private readonly List<System.Action> _unregister = new List<System.Action>();

        /// <summary>
        /// Each overload registers the handler under the given name. The undo closure captures that
        /// same name and delegate, so Unregister removes exactly what was added.
        /// </summary>
        protected void On(string name, EvtDelegate d) { EvtBase<EvtDelegate>.Register(name, d); _unregister.Add(() => EvtBase<EvtDelegate>.Unregister(name, d)); }
        protected void On<T>(string name, EvtDelegate<T> d) { EvtBase<EvtDelegate<T>>.Register(name, d); _unregister.Add(() => EvtBase<EvtDelegate<T>>.Unregister(name, d)); }
        protected void On<T1, T2>(string name, EvtDelegate<T1, T2> d) { EvtBase<EvtDelegate<T1, T2>>.Register(name, d); _unregister.Add(() => EvtBase<EvtDelegate<T1, T2>>.Unregister(name, d)); }
        protected void On<T1, T2, T3>(string name, EvtDelegate<T1, T2, T3> d) { EvtBase<EvtDelegate<T1, T2, T3>>.Register(name, d); _unregister.Add(() => EvtBase<EvtDelegate<T1, T2, T3>>.Unregister(name, d)); }
        protected void On<T1, T2, T3, T4>(string name, EvtDelegate<T1, T2, T3, T4> d) { EvtBase<EvtDelegate<T1, T2, T3, T4>>.Register(name, d); _unregister.Add(() => EvtBase<EvtDelegate<T1, T2, T3, T4>>.Unregister(name, d)); }

        /// <summary>
        /// xUnit disposes the test class after each test, which runs every undo, so handlers from
        /// one test never count events in the next.
        /// </summary>
        public void Dispose() { foreach (System.Action u in _unregister) u(); }
    }

    /// <summary>Shooting in a mission — aim, fire, damage through the aim ray, headshots, kills and their score, reload, switch, knife.</summary>
    public class MissionShootingTests : ListeningTest
    {
        /// <summary>The first Metro mission, on a profile whose player holds out (100 HP) while these tests shoot.</summary>
        private static GameRun StartMetro(System.Action profile = null)
        {
            // The profile callback sets 100 HP first and runs the caller's profile afterwards, so
            // a caller may override the HP, as the mega-clip test does with 1000.
            GameRun run = MissionPlay.Start(1, 0, () =>
            {
                UserPreferences.PlayerHP = 100f;
                if (profile != null) profile();
            });
            // Waiting here means the enemies are in place before a test looks them up by position.
            run.Wait(4f);  // the first wave's soldiers walk to their shooting spots
            return run;
        }

        [Fact]
        public void AimedHeadshotsKillTheEnemyScoreTheKillAndShowTheRibbon()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro();
                List<bool> kills = new List<bool>();
                int ribbons = 0;
                // Records whether each kill was a headshot, so both the count and the kind of
                // every kill can be checked.
                On<WeaponItem, bool>("EnemyKilled", (w, headshot) => kills.Add(headshot));
                On("ShowHeadshotRibbonBasic", () => ribbons++);
                int heads = 0;
                // Counts hits flagged as headshots on any enemy. At least one is expected, because
                // every shot is aimed at the head.
                On<WeaponItem, Enemy, bool, bool>("EnemyGotHit", (w, e, headshot, barrel) => { if (headshot) heads++; });

                Enemy enemy = MissionTouch.EnemyAt(3f);
                // The wave has exactly two soldiers, and the east one at +3 is the target.
                Assert.Equal(2, MissionPlay.LivingEnemies().Count);
                MissionTouch.AimAt(MissionTouch.Part(enemy, "Head"));
                // After aiming, the aiming upgrades must report this enemy as targeted, which
                // confirms the crosshair is really on it.
                Assert.Same(enemy, Object.FindObjectOfType<AimingUpgradeSet>().TargetedEnemy);  // the crosshair turns on it
                // The clip size is read before firing so the number of bullets left can be bounded
                // afterwards.
                int clip = MissionTouch.Weapon.CurrentWeaponClipCapacity;
                MissionTouch.TapAt(run, () => MissionTouch.Part(enemy, "Head"), () => !enemy.alive);

                // The kill, scored once; a killing shot in the head (the aim's usual result, though the
                // spread can drop a shot onto the body) is a headshot kill with its ribbon.
                Assert.False(enemy.alive);
                Assert.Equal(1, ScoreManager.Instance.KillCount);
                Assert.Single(kills);
                // Turns the killing shot's kind into 0 or 1. The headshot score, the ribbon count
                // and the ribbon's visibility must all agree with it.
                int headshotKills = kills[0] ? 1 : 0;
                Assert.Equal(headshotKills, ScoreManager.Instance.headshotKillCount);
                Assert.Equal(headshotKills, ribbons);
                Assert.Equal(headshotKills == 1, Program.FindActive("HeadshotRibbonBasic") != null);
                Assert.True(heads > 0);
                // Of the two soldiers, one remains in the wave.
                Assert.Equal(1, PlayerManager.instance.EnemiesLeftInCurrentWave);
                int left = MissionTouch.Weapon.CurrentWeaponBulletsLeft;
                // At least one bullet was fired and the clip was not refilled, so the count lies
                // between 0 and clip minus 1.
                Assert.InRange(left, 0, clip - 1);
                Assert.Equal(left.ToString(), MissionTouch.Label("TopSlotAmmo"));  // the HUD's ammo counter
            });
        }

        /// <summary>
        /// Runs once for the body at ×1 and once for the head at ×2.
        /// </summary>
        [Theory]
        [InlineData("Body", 1f)]
        [InlineData("Head", 2f)]
        public void EachShotDamagesThePartTheAimRayMeets(string part, float multiplier)
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro();
                Enemy enemy = MissionTouch.EnemyAt(-3f);
                List<bool> hits = new List<bool>();
                // Only hits on this enemy are recorded, each with its headshot flag.
                On<WeaponItem, Enemy, bool, bool>("EnemyGotHit", (w, e, headshot, barrel) => { if (e == enemy) hits.Add(headshot); });
                float hp = enemy.currentHp;
                // Tapping stops at three hits, which is still short of a kill.
                MissionTouch.TapAt(run, () => MissionTouch.Part(enemy, part), () => hits.Count >= 3);

                // Each hit takes the weapon's damage times its part's multiplier (the spread may move a
                // shot onto the neighbouring part): the aimed part is hit.
                Assert.Equal(3, hits.Count);
                // Counts the hits that landed on the aimed part: headshots when aiming at the
                // head, non-headshots when aiming at the body.
                int aimed = hits.FindAll(headshot => headshot == (part == "Head")).Count;
                Assert.True(aimed > 0);
                // Stray hits take the other part's multiplier. Aiming at the head with 2 of 3 hits
                // landing gives damage × (2×2 + 1×1) = 5× damage. Aiming at the body with all 3
                // landing gives 3× damage.
                float expected = MissionTouch.Weapon.CurrentDamage * (aimed * multiplier + (3 - aimed) * (part == "Head" ? 1f : 2f));
                // Compared to two decimal places so float rounding in the hit points does not fail
                // the test.
                Assert.Equal(expected, hp - enemy.currentHp, 2);
                Assert.True(enemy.alive);
            });
        }

        [Fact]
        public void AnEmptyClipReloadsByItselfAndShotsIntoTheSkyAreMisses()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro();
                int misses = 0;
                On("PlayerWeapon.ShotMissed", () => misses++);
                // A 200 px upward swipe turns the view roughly 30° up at the default sensitivity.
                MissionTouch.Drag(0f, 200f);  // up at the sky: no enemy on the ray
                int clip = MissionTouch.Weapon.CurrentWeaponClipCapacity;

                // Holds fire until the weapon starts reloading by itself, which happens only once
                // the clip has run dry.
                MissionTouch.FireUntil(run, () => MissionTouch.Weapon.IsReloading);
                Assert.True(MissionTouch.Weapon.IsReloading);
                Assert.Equal(0, MissionTouch.Weapon.CurrentWeaponBulletsLeft);
                // Every bullet of the clip reported a miss, so not one hit anything.
                Assert.Equal(clip, misses);
                Assert.Equal(0, ScoreManager.Instance.KillCount);

                // Firing while reloading waits for the reload: no shot leaves.
                MissionTouch.Press(MissionSceneBuilder.FireButton);
                // The press during the reload fires nothing, because the count is still 0.
                Assert.Equal(0, MissionTouch.Weapon.CurrentWeaponBulletsLeft);
                MissionTouch.Release(MissionSceneBuilder.FireButton);

                // Waits the current weapon's Cooldown plus 0.2 s. By then the reload must have
                // ended with a full clip, and the HUD must show it.
                run.Wait(MissionTouch.Weapon.CurrentWeapon.Cooldown + 0.2f);
                Assert.False(MissionTouch.Weapon.IsReloading);
                Assert.Equal(clip, MissionTouch.Weapon.CurrentWeaponBulletsLeft);
                Assert.Equal(clip.ToString(), MissionTouch.Label("TopSlotAmmo"));
            });
        }

        [Fact]
        public void TheSwapButtonSwitchesBetweenTheTwoEquippedWeaponsEachKeepingItsClip()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro(() =>
                {
                    // The profile grants the ak-47 for free and equips it into the "pistol" slot,
                    // giving the player two weapons.
                    PersistentDataAccessors.AddItemFree(EquipmentManager.Instance.GetAllAvailableWeapons().Find(w => w.itemKey == "ak-47"));
                    PersistentDataAccessors.EquipItemToSlot("pistol", "ak-47");
                });
                string first = MissionTouch.Weapon.CurrentWeapon.itemKey;
                List<string> switched = new List<string>();
                On<string>("PlayerWeapon.WeaponSwitch", k => switched.Add(k));
                // Aiming at the sky first means the test shot below hits no one.
                MissionTouch.Drag(0f, 200f);
                MissionTouch.Press(MissionSceneBuilder.FireButton);
                MissionTouch.Release(MissionSceneBuilder.FireButton);
                // The first weapon's count after one shot, to compare after switching back.
                int firstLeft = MissionTouch.Weapon.CurrentWeaponBulletsLeft;

                run.Click(MissionSceneBuilder.SwitchWeaponButton);
                run.Wait(0.5f);
                Assert.Equal("ak-47", MissionTouch.Weapon.CurrentWeapon.itemKey);
                // Exactly one switch event, carrying the new weapon's key.
                Assert.Equal(new List<string> { "ak-47" }, switched);
                // The ak-47 starts with its own full clip, untouched by the shot fired from the
                // first weapon.
                Assert.Equal(MissionTouch.Weapon.CurrentWeaponClipCapacity, MissionTouch.Weapon.CurrentWeaponBulletsLeft);
                Assert.Equal(MissionTouch.Weapon.CurrentWeaponBulletsLeft.ToString(), MissionTouch.Label("BottomSlotAmmo"));

                run.Click(MissionSceneBuilder.SwitchWeaponButton);
                run.Wait(0.5f);
                Assert.Equal(first, MissionTouch.Weapon.CurrentWeapon.itemKey);
                // Switching back restores the first weapon's own count, so each weapon keeps its
                // clip.
                Assert.Equal(firstLeft, MissionTouch.Weapon.CurrentWeaponBulletsLeft);
            });
        }

        [Fact]
        public void ASwitchToAWeaponNotEquippedIsRefusedAndLeavesTheSwitchUnderWayWhole()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro(() =>
                {
                    PersistentDataAccessors.AddItemFree(EquipmentManager.Instance.GetAllAvailableWeapons().Find(w => w.itemKey == "ak-47"));
                    PersistentDataAccessors.EquipItemToSlot("pistol", "ak-47");
                });
                MissionTouch.Drag(0f, 200f);
                // The click starts a switch to the ak-47. The next line tries to switch again
                // while that switch is still under way.
                run.Click(MissionSceneBuilder.SwitchWeaponButton);
                // "m60" is not equipped, so SwitchTo returns false.
                Assert.False(MissionTouch.Weapon.SwitchTo("m60"));
                run.Wait(0.5f);

                // The switch under way ends on the ak-47, which fires.
                Assert.Equal("ak-47", MissionTouch.Weapon.CurrentWeapon.itemKey);
                int left = MissionTouch.Weapon.CurrentWeaponBulletsLeft;
                MissionTouch.Press(MissionSceneBuilder.FireButton);
                MissionTouch.Release(MissionSceneBuilder.FireButton);
                // One tap uses exactly one bullet, which shows the ak-47 is ready to fire after
                // the refused switch.
                Assert.Equal(left - 1, MissionTouch.Weapon.CurrentWeaponBulletsLeft);
            });
        }

        [Fact]
        public void AfterAMegaClipUsedAcrossSwitchesEachWeaponHasItsOwnClipBack()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro(() =>
                {
                    // 1000 HP replaces the 100 set by StartMetro, so the player survives the
                    // longer wait below.
                    UserPreferences.PlayerHP = 1000f;
                    // The profile holds exactly one mega clip, which is used from the powerup menu
                    // below.
                    PersistentDataAccessors.SetItemAmount("mega_clip", 1);
                    PersistentDataAccessors.AddItemFree(EquipmentManager.Instance.GetAllAvailableWeapons().Find(w => w.itemKey == "ak-47"));
                    PersistentDataAccessors.EquipItemToSlot("pistol", "ak-47");
                });
                MissionTouch.Drag(0f, 200f);
                MissionTouch.Press(MissionSceneBuilder.FireButton);
                MissionTouch.Release(MissionSceneBuilder.FireButton);
                int firstLeft = MissionTouch.Weapon.CurrentWeaponBulletsLeft;

                // The mega clip on the first weapon, then to the ak-47 and back while it lasts.
                run.Click("PowerupButton");
                run.Click("Use_mega_clip");
                run.Wait(0.5f);
                // Two switches go to the ak-47 and back, leaving the first weapon in hand while
                // the mega clip is active.
                for (int i = 0; i < 2; i++)
                {
                    run.Click(MissionSceneBuilder.SwitchWeaponButton);
                    run.Wait(0.5f);
                }
                // Waiting the mega clip's Duration plus 1 s means the effect is over before counts
                // are checked.
                run.Wait(MissionEndScene.Items.megaClip.Duration + 1f);
                // The first weapon is back at its count from before the mega clip.
                Assert.Equal(firstLeft, MissionTouch.Weapon.CurrentWeaponBulletsLeft);

                run.Click(MissionSceneBuilder.SwitchWeaponButton);
                run.Wait(0.5f);
                Assert.Equal("ak-47", MissionTouch.Weapon.CurrentWeapon.itemKey);
                // The ak-47 has its full clip.
                Assert.Equal(MissionTouch.Weapon.CurrentWeaponClipCapacity, MissionTouch.Weapon.CurrentWeaponBulletsLeft);
            });
        }

        [Fact]
        public void WithOneWeaponTheSwapButtonChangesNothing()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro();
                string weapon = MissionTouch.Weapon.CurrentWeapon.itemKey;
                // The top slot's alpha is captured before the click to check that the slot in use
                // keeps its look.
                GameWeaponSlot top = Object.FindObjectOfType<SwapWeapons>().topSlot;
                float alpha = top.GetComponent<UIWidget>().alpha;

                run.Click(MissionSceneBuilder.SwitchWeaponButton);
                run.Wait(0.5f);
                Assert.Equal(weapon, MissionTouch.Weapon.CurrentWeapon.itemKey);
                Assert.Equal(alpha, top.GetComponent<UIWidget>().alpha);  // the slot in use stays lit
            });
        }

        [Fact]
        public void TheZoomButtonZoomsAFixedScopeInAndOutAndDoesNothingForOtherWeapons()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro(() =>
                {
                    // The mk11's scope has one zoom: its narrowest field of view is its widest.
                    WeaponItem mk11 = EquipmentManager.Instance.GetAllAvailableWeapons().Find(w => w.itemKey == "mk11");
                    // Setting the narrowest field of view to the widest leaves the mk11 with a
                    // single zoom level.
                    mk11.zoomFovMin = mk11.ZoomFovMax;
                    PersistentDataAccessors.AddItemFree(mk11);
                    PersistentDataAccessors.EquipItemToSlot("pistol", "mk11");
                });
                Camera view = MissionSceneBuilder.Player.GetComponentInChildren<Camera>();
                GameObject aimSign = MissionSceneBuilder.Player.transform.Find("AimSign").gameObject;

                // The uzi has no fixed scope: the button does nothing.
                run.Click(MissionSceneBuilder.ZoomButton);
                run.Wait(1f);
                Assert.False(MissionTouch.Weapon.IsInZoomMode);
                // The unzoomed view keeps a field of view of 60°, checked to one decimal place.
                Assert.Equal(60f, view.fieldOfView, 1);

                run.Click(MissionSceneBuilder.SwitchWeaponButton);
                run.Wait(0.5f);
                // The switch landed on the mk11, so the next zoom click applies to the fixed
                // scope.
                Assert.Equal("mk11", MissionTouch.Weapon.CurrentWeapon.itemKey);
                run.Click(MissionSceneBuilder.ZoomButton);
                run.Wait(1f);
                Assert.True(MissionTouch.Weapon.IsInZoomMode);
                // Zoomed in, the view narrows to the mk11's ZoomFovMax.
                Assert.Equal(MissionTouch.Weapon.CurrentWeapon.ZoomFovMax, view.fieldOfView, 1);
                Assert.False(aimSign.activeSelf);  // the scope replaces the crosshair

                run.Click(MissionSceneBuilder.ZoomButton);
                run.Wait(1f);
                Assert.False(MissionTouch.Weapon.IsInZoomMode);
                Assert.Equal(60f, view.fieldOfView, 1);
                Assert.True(aimSign.activeSelf);
            });
        }

        [Fact]
        public void TheKnifeSlashHidesTheWeaponOpensTheBladeAndComesBack()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro();
                List<GearItem> bonuses = new List<GearItem>();
                // Records each bonus activated, which is expected to be a single "knife".
                On<GearItem>("activateBonus", g => bonuses.Add(g));
                GameObject blade = MissionSceneBuilder.Player.transform.Find("PlayerBody/Knife/KnifeCollider").gameObject;

                run.Click(MissionSceneBuilder.KnifeButton);
                bool bladeOpened = false;
                // Samples the blade in each of 15 frames (0.5 s) and remembers whether it was ever
                // active, because it is only open for part of the slash.
                for (int i = 0; i < 15; i++) { run.Wait(1f / 30f); bladeOpened |= blade.activeSelf; }
                // After another second the slash is over, so the blade must be closed again.
                run.Wait(1f);

                Assert.True(bladeOpened);
                Assert.False(blade.activeSelf);
                Assert.Single(bonuses);
                Assert.Equal("knife", bonuses[0].itemKey);

                // Back to the weapon: it fires again.
                MissionTouch.Drag(0f, 200f);
                int left = MissionTouch.Weapon.CurrentWeaponBulletsLeft;
                MissionTouch.Press(MissionSceneBuilder.FireButton);
                MissionTouch.Release(MissionSceneBuilder.FireButton);
                Assert.Equal(left - 1, MissionTouch.Weapon.CurrentWeaponBulletsLeft);
            });
        }

        [Fact]
        public void TheKnifeKillsTheBruteThatWalkedUpToStrike()
        {
            Isolated.Run(() =>
            {
                int knifeKills = 0;
                // Registering the listener in the profile callback puts it in place before the
                // mission starts.
                GameRun run = MissionPlay.Start(1, 2, () =>
                {
                    UserPreferences.PlayerHP = 1000f;
                    On("KnifeCollider.knifeKill", () => knifeKills++);
                });
                run.Wait(1.5f);
                MissionEndTests.KillEnemies(run, 2, true);
                // Waits up to 24 × 0.25 s = 6 s for the living count to reach two.
                for (int i = 0; i < 24 && MissionPlay.LivingEnemies().Count != 2; i++) run.Wait(0.25f);
                MissionEndTests.KillEnemies(run, 4, true);
                Enemy brute = null;
                // Polls for up to 60 × 0.25 s = 15 s until the brute exists and has come within z
                // 9.6. The knife is used only after that.
                for (int i = 0; i < 60 && (brute == null || brute.transform.position.z > 9.6f); i++)
                {
                    run.Wait(0.25f);
                    brute = MissionPlay.LivingEnemies().Find(e => e.name == "Brute(Clone)");
                }

                run.Click(MissionSceneBuilder.KnifeButton);
                run.Wait(1f);

                // The knife killed the brute. It counts once as a knife kill and brings the total
                // to five kills.
                Assert.False(brute.alive);
                Assert.Equal(1, knifeKills);
                Assert.Equal(5, ScoreManager.Instance.KillCount);
            });
        }

        [Fact]
        public void AThrownGrenadeFliesAndHitsTheEnemiesNearWhereItBursts()
        {
            Isolated.Run(() =>
            {
                List<int> predictedKills = new List<int>();
                GameRun run = StartMetro(() =>
                {
                    PersistentDataAccessors.SetItemAmount("grenade", 1);
                    // The listener is registered in the profile, during MissionPlay.Start. It
                    // records how many kills the explosion's list holds.
                    On<List<Enemy>, float, Transform>("HandGrenade.Explode", (kills, damage, at) => predictedKills.Add(kills.Count));
                });
                // The wave is captured before the throw so the same enemies can be checked after
                // the blast.
                List<Enemy> wave = MissionPlay.LivingEnemies();
                MissionTouch.AimAt(new Vector3(0f, 1.6f, 18f));  // level, between the two soldiers

                run.Click("GrenadeButton");
                // Three seconds cover the grenade's flight and burst.
                run.Wait(3f);

                Assert.Single(predictedKills);
                // Every enemy captured in the wave lost hit points.
                Assert.All(wave, e => Assert.True(e.currentHp < e.Hp));
                // The dead enemies match the count the explosion reported.
                Assert.Equal(predictedKills[0], wave.FindAll(e => !e.alive).Count);
            });
        }

        [Fact]
        public void ZoomedInTheViewSwaysOnEachAxisByThatAxisCurve()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro(() =>
                {
                    // The uzi's scope sways on the second axis only.
                    RecoilParameters sway = EquipmentManager.Instance.GetAllAvailableWeapons().Find(w => w.itemKey == "uzi").recoilParameters;
                    // An empty curve leaves the first axis still, while the constant curve at 1
                    // gives the second axis a steady sway.
                    sway.zoomShakeCurveX = new AnimationCurve();
                    sway.zoomShakeCurveY = new AnimationCurve(new Keyframe(0f, 1f));
                    // Both sway cycles last 2 s, and the magnitude is 1.
                    sway.zoomShakeCycleDuration = new Vector2(2f, 2f);
                    sway.zoomShakeMagnitude = 1f;
                });
                CameraRecoil recoil = Object.FindObjectOfType<CameraRecoil>();

                // A 30 px slide up is enough to enter zoom mode.
                MissionTouch.SlideZoom(30f);
                run.Wait(1f);
                Assert.True(MissionTouch.Weapon.IsInZoomMode);
                // The first axis offset is 0 to three decimal places, and the second axis offset
                // is positive.
                Assert.Equal(0f, recoil.RotationOffset.x, 3);
                Assert.True(recoil.RotationOffset.y > 0f);
            });
        }

        [Fact]
        public void TheZoomSliderZoomsASteppedScopeUpToItsMaximumAndBackOut()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartMetro();
                Camera view = MissionSceneBuilder.Player.GetComponentInChildren<Camera>();
                WeaponItem uzi = MissionTouch.Weapon.CurrentWeapon;
                Transform slider = Program.FindActive("ZoomSliderView").transform;
                // The slider runs from y -100 to 100 for zoom 1.5 to 15. A zoom z sits at -100 +
                // (z - 1.5)/13.5 × 200, so z 4.2 gives -60.
                float maxAt = -100f + (WeaponItem.FovToZoom(uzi.ZoomFovMax) - 1.5f) / 13.5f * 200f;

                MissionTouch.SlideZoom(30f);
                run.Wait(1f);
                // This is the inverse of the mapping above: y -100 gives zoom 1.5, and y 100 gives
                // 15.
                float zoom = -13.5f * ((-100f - slider.localPosition.y) / 200f) + 1.5f;
                Assert.True(MissionTouch.Weapon.IsInZoomMode);
                Assert.True(view.fieldOfView < 60f);
                // ZoomFactor is the slider zoom's fraction of the scope's range from zoomFovMin to
                // ZoomFovMax. A zoom halfway between the two gives 0.5.
                Assert.Equal((zoom - WeaponItem.FovToZoom(uzi.zoomFovMin)) / (WeaponItem.FovToZoom(uzi.ZoomFovMax) - WeaponItem.FovToZoom(uzi.zoomFovMin)), CameraZoomController.ZoomFactor, 3);

                // Past the scope's maximum the slider stops there.
                MissionTouch.SlideZoom(400f);
                run.Wait(1f);
                Assert.Equal(maxAt, slider.localPosition.y, 2);
                Assert.Equal(1f, CameraZoomController.ZoomFactor, 3);

                // Down to the bottom: out of the scope.
                MissionTouch.SlideZoom(-400f);
                run.Wait(1f);
                Assert.False(MissionTouch.Weapon.IsInZoomMode);
                Assert.Equal(-100f, slider.localPosition.y, 2);
            });
        }
    }
}
