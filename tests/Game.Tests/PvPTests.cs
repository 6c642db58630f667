using System.Collections.Generic;
using GameHost;
using UnityEngine;
using Xunit;
using static GameHost.Unity;

namespace Game.Tests
{
    /// <summary>Job 15, PvP duel: the quick match on the multiplayer stand-in (no opponent), and the packages the match sends.</summary>
    public class PvPTests
    {
        /// <summary>The multiplayer test screen as its scene holds it: the match object, status labels, the find / ready / leave buttons.</summary>
        private static MultiplayerTestUi BuildMatchScreen()
        {
            GameObject root = Root("PvPTest");
            Add<GooglePlayGamesMultiplayerMatch>(root);
            MultiplayerTestUi ui = Widgets(Add<MultiplayerTestUi>(root));
            ui.shootingRange = Add<Animator>(Obj("ShootingRangeAnim", root.transform));
            ui.readyButton = Add<UIButtonDelegate>(Obj("ReadyButton", root.transform));
            ui.findMatchButton = Add<UIButtonDelegate>(Obj("FindMatchButton", root.transform));
            ui.leaveMatchButton = Add<UIButtonDelegate>(Obj("LeaveMatchButton", root.transform));
            ui.uiCamera = Add<Camera>(Obj("PvPCamera", root.transform));
            Activate(root);
            return ui;
        }

        [Fact]
        public void AQuickMatchFindsNoOpponentAndKeepsSearchingIdle()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                Assert.True(SocialManager.IsSignedIn);
                MultiplayerTestUi ui = null;
                Frames.OnMainThread(() => ui = BuildMatchScreen());
                int found = 0, started = 0;
                EvtDelegate onFound = () => found++, onStarted = () => started++;
                Frames.OnMainThread(() => { Evt.Register("pvp.opponentFound", onFound); Evt.Register("pvp.matchStarted", onStarted); });
                run.Wait(0.1f);
                Assert.Equal("Idle", ui.statusLabel.text);

                run.Click("FindMatchButton");
                Assert.False(MenuPlay.Active("FindMatchButton"));
                run.Wait(3.5f);
                // Every quick game fails at once (no other player): the match goes back to idle and asks again.
                MultiplayerMatch match = MultiplayerMatch.Instance;
                Assert.Equal(MultiplayerMatch.Status.idle, match.MatchStatus);
                Assert.Equal("Idle", ui.statusLabel.text);
                Assert.Null(match.Opponent);
                Assert.False(match.IsHost);
                Assert.Equal(0, found);
                Assert.Equal(0, started);
                Assert.False(MenuPlay.Active("ReadyButton"));

                // A package sent with no room goes nowhere and changes nothing.
                Frames.OnMainThread(() => match.SendDataPackage(new PlayerShootPackage(), false));
                Assert.Equal(MultiplayerMatch.Status.idle, match.MatchStatus);
                Frames.OnMainThread(() => { Evt.Unregister("pvp.opponentFound", onFound); Evt.Unregister("pvp.matchStarted", onStarted); });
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
                sent.sender = 12345;
                byte[] data = sent.Serialize();
                Assert.Equal((AvailableDataPackages)sent.packageTypeId, MultiplayerDataPackage.GetPackageType(data));

                MultiplayerDataPackage got = Make(kind, blank: true);
                Assert.True(got.Deserialize(data));
                Assert.Equal(12345, got.sender);
                Assert.Equal(Fields(sent), Fields(got));

                // Another package's bytes, and bytes cut short, are refused.
                MultiplayerDataPackage other = kind == "ping" ? Make("shoot") : Make("ping");
                Assert.False(Make(kind, blank: true).Deserialize(other.Serialize()));
                Assert.False(Make(kind, blank: true).Deserialize(new[] { data[0], data[1] }));
                Assert.Equal(AvailableDataPackages.invalidPackage, MultiplayerDataPackage.GetPackageType(new byte[0]));
            });
        }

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
            if (p is StartMatchPackage st) return st.delay.ToString("R");
            if (p is SyncGameTimerPackage sy) return sy.ping.ToString("R") + " " + sy.hostGameTime.ToString("R");
            if (p is PingPackage pi) return pi.timeStamp.ToString();
            return p.packageTypeId.ToString();
        }
    }
}
