/*
 * Drives the PvP code through the game: a quick match started from the menu screen, the same
 * screen before sign-in, a write-and-read-back check for each multiplayer package kind, and the
 * common-targets duel scored through board-hit events. Each test runs inside Isolated.Run. UI and
 * event work is queued on the main thread with Frames.OnMainThread, and the test thread lets it
 * run with run.Wait, Frames.Run or Frames.Frame. Create MatchEvents before the action it should
 * observe, because it counts only events dispatched after its handlers are registered. Make and
 * Fields work as a pair: Make builds a filled or blank package of a kind, and Fields turns its
 * data into text so two packages can be compared with one equality.
 */
using System;
using GameHost;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using UnityHelpers;
using Xunit;
using static GameHost.Unity;

namespace Game.Tests
{
    /// <summary>
    /// PvP duel: the quick match on the multiplayer stand-in (no opponent) from the test screen
    /// the host puts in the main menu, the packages the match sends, and the duel's scoring rules.
    /// </summary>
    public class PvPTests
    {
        /// <summary>Counts the match's events (registered on the main thread).</summary>
        private sealed class MatchEvents
        {
            /// <summary>
            /// These are plain counters, bumped only by the handlers below. The test thread reads
            /// them after a wait has let the main thread run.
            /// </summary>
            public int canceled, found, started, ended;

            public MatchEvents()
            {
                // Events raised before this queued registration runs are not counted, so construct
                // this object just before the click or dispatch under test.
                Frames.OnMainThread(() =>
                {
                    Evt.Register(MultiplayerMatch.EVENT_MATCH_CANCELED, () => canceled++);
                    Evt.Register(MultiplayerMatch.EVENT_OPPONENT_FOUND, () => found++);
                    Evt.Register(MultiplayerMatch.EVENT_MATCH_STARTED, () => started++);
                    Evt.Register(MultiplayerMatch.EVENT_MATCH_ENDED, () => ended++);
                });
            }
        }

        [Fact]
        public void AQuickMatchFromTheMenuFindsNoOpponentAndAsksAgainOnceASecond()
        {
            Isolated.Run(() =>
            {
                // The sign-in asserted next is what lets the match ask for rooms; the second test
                // builds the screen without it.
                GameRun run = MenuPlay.Start();
                Assert.True(SocialManager.IsSignedIn);
                Assert.Equal("Idle", MenuPlay.Text("statusLabel"));
                MatchEvents events = new MatchEvents();

                run.Click("FindMatchButton");
                // With one retry a second, 3.5 seconds gives four attempts: one at the click, then
                // about 1, 2 and 3 seconds later.
                run.Wait(3.5f);
                // Each quick game fails at once (no other player); the room left resets the match
                // (a cancel) and the screen asks again a second later: four tries, one at a time.
                MultiplayerMatch match = MultiplayerMatch.Instance;
                // The cancel count and the log count must agree, so each failed attempt yields
                // exactly one cancel and one "no opponent found" line.
                Assert.Equal(4, events.canceled);
                Assert.Equal(4, run.Log.FindAll(l => l.Contains("no opponent found")).Count);
                // After the last cancel the match is idle again, with no opponent and not host, so
                // no attempt leaves state behind.
                Assert.Equal(MultiplayerMatch.Status.idle, match.MatchStatus);
                Assert.Equal("Idle", MenuPlay.Text("statusLabel"));
                Assert.Null(match.Opponent);
                Assert.False(match.IsHost);
                // The three counts are summed so that any found, started or ended event fails the
                // test.
                Assert.Equal(0, events.found + events.started + events.ended);
                // The cancels come while searching, so the screen stays searching: no second find button.
                Assert.False(MenuPlay.Active("FindMatchButton"));
                Assert.False(MenuPlay.Active("ReadyButton"));
                Assert.False(MenuPlay.Active("LeaveMatchButton"));

                // With no match going on, an arriving package is dropped: a hello sets no opponent.
                HelloPackage hello = new HelloPackage();
                hello.opponent.name = "Bob";
                // This calls the listener method directly, through the interface cast, with a
                // serialized hello from a named sender, as an arriving message would.
                Frames.OnMainThread(() => ((RealTimeMultiplayerListener)match).OnRealTimeMessageReceived(true, "bob", hello.Serialize()));
                Assert.Null(match.Opponent);
            });
        }

        [Fact]
        public void BeforeSignInTheScreenSearchesButTheMatchAsksForNoRoom()
        {
            Isolated.Run(() =>
            {
                // A new data directory and an engine reset start the run with no saved profile and
                // no scene, which leaves the player signed out, as asserted below.
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", GameRun.NewDataDir());
                Frames.OnMainThread(EngineLoop.Reset);
                Frames.OnMainThread(() =>
                {
                    // Only the PvP screen is built, under a bare UI root and panel, instead of
                    // starting the game up to its main menu.
                    GameObject ui = Root("UI Root", typeof(UIRoot), typeof(UIPanel));
                    PvPScene.Build(ui.transform);
                    Activate(ui);
                });
                // One frame of 1/30 s lets the new objects start before the events are hooked and
                // the button is clicked.
                Frames.Frame(1f / 30f);
                MatchEvents events = new MatchEvents();
                Assert.False(SocialManager.IsSignedIn);

                bool clicked = false;
                // Program.Click reports whether the click was delivered, so true shows that the
                // button did take it.
                Frames.OnMainThread(() => clicked = Program.Click("FindMatchButton"));
                Assert.True(clicked);
                Frames.Run(3.5f);
                // Zero cancels in 3.5 seconds means no room was asked for, against four in the
                // signed-in test, yet the find button is hidden because the screen went to
                // searching.
                Assert.Equal(0, events.canceled);
                Assert.Equal(MultiplayerMatch.Status.idle, MultiplayerMatch.Instance.MatchStatus);
                Assert.False(MenuPlay.Active("FindMatchButton"));
            });
        }

        [Theory]
        [InlineData("shoot")]
        [InlineData("hello")]
        [InlineData("start")]
        [InlineData("sync")]
        [InlineData("ping")]
        [InlineData("ready")]
        [InlineData("loaded")]
        public void EachPackageReadsBackWhatItWroteAndRefusesAnotherOrAShortOne(string kind)
        {
            Isolated.Run(() =>
            {
                MultiplayerDataPackage sent = Make(kind);
                // A nonzero sender checks that the shared header field survives as well as the
                // package's own data.
                sent.sender = 12345;
                byte[] data = sent.Serialize();
                // GetPackageType reads the kind from the bytes alone, and it must give back the
                // type id the package was written with.
                Assert.Equal((AvailableDataPackages)sent.packageTypeId, MultiplayerDataPackage.GetPackageType(data));

                // The receiver starts blank, so equal Fields can come only from Deserialize and
                // not from the values Make fills in.
                MultiplayerDataPackage got = Make(kind, blank: true);
                Assert.True(got.Deserialize(data));
                Assert.Equal(12345, got.sender);
                Assert.Equal(Fields(sent), Fields(got));

                // Another package's bytes, and bytes cut short, are refused.
                MultiplayerDataPackage other = kind == "ping" ? Make("shoot") : Make("ping");
                // A ping's bytes are the wrong kind for every package except ping, which is
                // checked against a shoot instead. A blank package must return false on them.
                Assert.False(Make(kind, blank: true).Deserialize(other.Serialize()));
                // Just the first two bytes of a valid package must also be refused.
                Assert.False(Make(kind, blank: true).Deserialize(new[] { data[0], data[1] }));
                // An empty array has no type to read, so it maps to invalidPackage.
                Assert.Equal(AvailableDataPackages.invalidPackage, MultiplayerDataPackage.GetPackageType(new byte[0]));
            });
        }

        /// <summary>
        /// The common-targets duel: every board hit scores for its shooter on the HUD's duel panel,
        /// and the hit that reaches the number of boards ends the mission with the winner (or a draw).
        /// </summary>
        [Theory]
        [InlineData(new[] { "Ann", "Bob", "Ann" }, new[] { 10f, 5f, 10f }, "Ann: 20\nBob: 5\n", "WINNER: Ann")]
        [InlineData(new[] { "Ann", "Bob", "Bob" }, new[] { 5f, 10f, 0f }, "Ann: 5\nBob: 10\n", "WINNER: Bob")]
        [InlineData(new[] { "Ann", "Bob", "Ann" }, new[] { 10f, 10f, 0f }, "Ann: 10\nBob: 10\n", "DRAW")]
        [InlineData(new[] { "Ann", "Ann", "Ann" }, new[] { 0f, 0f, 0f }, "Ann: 0\n", "DRAW")]
        public void TheDuelScoresEachHitForItsShooterAndTheLastBoardDecides(string[] shooters, float[] points, string panel, string result)
        {
            Isolated.Run(() =>
            {
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", GameRun.NewDataDir());
                Frames.OnMainThread(EngineLoop.Reset);
                GameObject pause = null, health = null;
                UILabel score = null;
                Task task = null;
                Frames.OnMainThread(() =>
                {
                    // A TaskMissionTime becomes the main task, so the duel's result and finish
                    // land on an object the test can read.
                    task = ScriptableObject.CreateInstance<TaskMissionTime>();
                    MonoSingleton<ChallengeBalance>.instance.mainTask = task;
                    GameObject hud = Root("HUD");
                    GameHud gameHud = Add<GameHud>(hud);
                    pause = Obj("Pause", hud.transform);
                    health = Obj("Healthbar", hud.transform);
                    GameObject panelGo = Obj("PvPDuelScoreDisplay", hud.transform);
                    // The panel starts inactive. Its label being active after one frame shows that
                    // the HUD switched it on.
                    panelGo.SetActive(false);
                    score = Widgets(Add<PvPDuelScoreDisplay>(panelGo)).GetComponentInChildren<UILabel>(true);
                    // Private fields are wired by name so that GameHud can hide the pause button
                    // and health bar and show the duel panel.
                    Set(Set(Set(gameHud, "_Pause", pause), "_Healthbar", health), "_PvPDuelScoreDisplay", panelGo.GetComponent<PvPDuelScoreDisplay>());
                    Add<GooglePlayGamesMultiplayerMatch>(Obj("MultiplayerMatch", hud.transform));
                    Activate(hud);

                    GameObject level = Root("Level");
                    GameObject shooter = Obj("VirtualShooter", level.transform);
                    Add<BulletEmitter>(shooter);
                    Add<VirtualShooter>(shooter);
                    GameObject duelGo = Obj("CommonTargetsDuel", level.transform);
                    // The duel object starts inactive, before the activation event is dispatched
                    // below.
                    duelGo.SetActive(false);
                    Add<PlayerShootingDispatcher>(duelGo);
                    PvPCommonTargetsDuel duel = Add<PvPCommonTargetsDuel>(duelGo);
                    Set(duel, "_VirtualShooterGO", shooter);
                    // With three boards, the third hit reaches the board count, so in every data
                    // row the last hit decides.
                    AbstractTargetBoard[] boards = new AbstractTargetBoard[3];
                    for (int i = 0; i < boards.Length; i++) boards[i] = Add<TargetBoardHitProxy>(Obj("Board" + i, level.transform));
                    Set(duel, "_targets", boards);
                    // The duel reaches the mission only as one of the manager's custom behaviours.
                    Set(Add<CustomMissionBehavioursManager>(level), "_CustomMissionBehaviours", new CustomMissionBehaviour[] { duel });
                    Activate(level);
                    // The mission turns the duel on by this event (no code of the game sends it yet).
                    Evt.Dispatch(PvPCommonTargetsDuel.ACTIVATE_PVP_COMMON_TARGETS_DUEL);
                });
                // One frame applies the activation: the pause button and health bar are hidden and
                // the duel panel is shown.
                Frames.Frame(1f / 30f);
                Assert.False(pause.activeSelf);
                Assert.False(health.activeSelf);
                Assert.True(score.gameObject.activeInHierarchy);

                // First row traced: Ann 10, Bob 5, Ann 10 makes Ann 20 and Bob 5, so Ann wins. The
                // third row ties at 10 for a draw, and a lone shooter with 0 points is a draw, not
                // a win.
                for (int i = 0; i < shooters.Length; i++)
                {
                    // Checked before every hit, so a result or a finished task after the first or
                    // second hit fails the test.
                    Assert.Equal("", task.PvPResult);
                    Assert.Equal(Task.ConfirmStatus.New, task.ProgressStatus());
                    // Copying i keeps each queued lambda on its own hit, even if it runs after the
                    // loop has moved on.
                    int hit = i;
                    Frames.OnMainThread(() => Evt<float, GameObject, string>.Dispatch(AbstractTargetBoard.Events.TARGET_SHOT, points[hit], null, shooters[hit]));
                }
                // The panel holds one "name: points" line per shooter, each line ending with a
                // newline.
                Assert.Equal(panel, score.text);
                Assert.Equal(result, task.PvPResult);
                // The deciding hit both marks the task Done and sets finishImmediately.
                Assert.Equal(Task.ConfirmStatus.Done, task.ProgressStatus());
                Assert.True(task.finishImmediately);
            });
        }

        /// <summary>
        /// Builds one package of the given kind. With blank, the data is left unset (an empty name
        /// for hello) so the package can be a Deserialize target. Any other kind, "loaded"
        /// included, falls to LevelLoadedPackage, and "ready" and "loaded" carry no data here.
        /// </summary>
        private static MultiplayerDataPackage Make(string kind, bool blank = false)
        {
            switch (kind)
            {
                case "shoot":
                    PlayerShootPackage shoot = new PlayerShootPackage();
                    if (!blank) { shoot.bulletOrigin = new Vector3(1.5f, -2f, 30f); shoot.bulletDirection = new Vector3(0.1f, 0.2f, 0.97f); }
                    return shoot;
                case "hello":
                    HelloPackage hello = new HelloPackage();
                    // A name with a non-ASCII letter checks that text survives the byte encoding.
                    hello.opponent.name = blank ? "" : "Żaneta the Sniper";
                    return hello;
                case "start":
                    StartMatchPackage start = new StartMatchPackage();
                    if (!blank) start.delay = 2.75f;
                    return start;
                case "sync":
                    SyncGameTimerPackage sync = new SyncGameTimerPackage();
                    if (!blank) { sync.ping = 0.125f; sync.hostGameTime = 42.5f; }
                    return sync;
                case "ping":
                    PingPackage ping = new PingPackage();
                    // The value is above the int range, so the full 64 bits must be carried.
                    if (!blank) ping.timeStamp = 1797232147123L;
                    return ping;
                case "ready": return new ReadyToPlayPackage();
                default: return new LevelLoadedPackage();
            }
        }

        /// <summary>The package's own data, as text.</summary>
        private static string Fields(MultiplayerDataPackage p)
        {
            if (p is PlayerShootPackage s) return s.bulletOrigin + " " + s.bulletDirection;
            if (p is HelloPackage h) return h.opponent.name;
            // The "R" format prints a float so it reads back exactly, so any drift through the
            // bytes changes the text.
            if (p is StartMatchPackage st) return st.delay.ToString("R");
            if (p is SyncGameTimerPackage sy) return sy.ping.ToString("R") + " " + sy.hostGameTime.ToString("R");
            if (p is PingPackage pi) return pi.timeStamp.ToString();
            // A package with no data compares by its type id alone.
            return p.packageTypeId.ToString();
        }
    }
}
