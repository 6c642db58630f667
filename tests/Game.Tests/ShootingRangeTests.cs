using System.Linq;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The shooting range: the day's and week's maps stored in the Firebase stand-in, tries
    /// and buying them, a run of target-board waves scored and posted to the leaderboard.
    /// </summary>
    public class ShootingRangeTests
    {
        /// <summary>
        /// The menu with the time server answered, the range screen opened, signed in through its
        /// own Facebook button and past the invite prompt ("no"): the main panel.
        /// </summary>
        internal static GameRun OpenRange(float eagles = 0f, int dailyTries = -1, System.Action beforeOpening = null)
        {
            GameRun run = MenuPlay.Start(eagles);
            ServerAnswers();
            if (dailyTries >= 0)
            {
                UserPreferences.ShootingRangeLastDayPlayed = FirebaseManager.Instance.Db.GetServerTime().ToString("yyy-MM-dd");
                UserPreferences.ShootingRangeTriesLeftDaily = dailyTries;
            }
            if (beforeOpening != null) Frames.OnMainThread(beforeOpening);
            run.Click(ShootingRangeScene.OpenButton);
            run.Wait(1f);
            run.Click("connectToFacebookButton");
            run.Wait(3f);
            WithTimeServer(run, 0.5f);
            run.Click("noInviteButton");
            run.Wait(1f);
            return run;
        }

        /// <summary>
        /// The time server's answer, pinned to a Monday noon (2026-12-14 12:00 UTC) whose day map is
        /// a points map and whose week map is the stopwatch map, so the runs do not change with the date.
        /// </summary>
        internal const long ServerNow = 1797249600;

        internal static void ServerAnswers()
        {
            GetTimeStamp time = MonoSingleton<GetTimeStamp>.instance;
            Frames.OnMainThread(() => typeof(GetTimeStamp).GetMethod("HandleServerTimeStamp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(time, new object[] { GetTimeStamp.UnixTimeStampToDateTime(ServerNow), ServerNow }));
        }

        /// <summary>A label of the screen, shown or not.</summary>
        private static string ScreenLabel(string path)
        {
            return Program.FindActive("shootingRangeView").transform.Find(path).GetComponent<UILabel>().text;
        }

        private static string Map(bool daily)
        {
            string id = null;
            Frames.OnMainThread(() =>
            {
                if (daily) FirebaseManager.Instance.Db.GetDailyMap(m => id = m);
                else FirebaseManager.Instance.Db.GetWeeklyMap(m => id = m);
            });
            Frames.Run(0.2f);
            return id;
        }

        [Fact]
        public void TheScreenPicksAndStoresTheDaysMapsAndPlayUsesATry()
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenRange();
                Assert.True(MenuPlay.Active("mainPanelEnabler"));
                Assert.False(MenuPlay.Active("notSignedInPanelEnabler"));

                // The maps are the ones the manager picks for the server's day and week, stored for the other players.
                System.DateTime now = FirebaseManager.Instance.Db.GetServerTime();
                ShootingRangeMissionScene weekly = ShootingRangeMapManager.GetWeeklyMission(now);
                ShootingRangeMissionScene daily = ShootingRangeMapManager.GetDailyMission(now, weekly);
                Assert.NotSame(weekly, daily);
                Assert.Equal(daily.id, Map(true));
                Assert.Equal(weekly.id, Map(false));
                Assert.Equal(Localization.Get(daily.id + "Name"), MenuPlay.Text("dailyLevelName"));
                Assert.Equal(Localization.Get(weekly.id + "Name"), ScreenLabel("weeklyLevelPanelEnabler/weeklyLevelName"));
                Assert.Same(daily, PlayShootingRangeScreen.SelectedMission);
                Assert.Equal("5 / 5", MenuPlay.Text("triesLabel"));
                Assert.Equal(daily.missionSpriteName, Program.FindActive("dailyShootingRangeIcon").GetComponent<UISprite>().spriteName);

                // The weekly tab: its own tries and map.
                run.Click("selectWeeklyButton");
                Assert.Same(weekly, PlayShootingRangeScreen.SelectedMission);
                Assert.True(MenuPlay.Active("weeklyLevelPanelEnabler"));
                Assert.False(MenuPlay.Active("dailyLevelPanelEnabler"));
                run.Click("selectDailyButton");

                // Play: one daily try used, the day's map launched as its mission.
                run.Click("playButton");
                run.Wait(4f);
                Assert.Equal(4, UserPreferences.ShootingRangeTriesLeftDaily);
                Assert.Equal(5, UserPreferences.ShootingRangeTriesLeftWeekly);
                Assert.Equal(FirebaseManager.Instance.Db.GetServerDay(), daily.missionStartedDate);
                Assert.Same(daily.mission, MonoSingleton<ChallengeBalance>.instance.currentMission);
                Assert.Equal(daily.sceneName, GameRun.ActiveScene);
                Assert.False(PlayShootingRangeScreen.Playtest);
            });
        }

        [Fact]
        public void ADayMapNoLocalMissionHasFallsBackToTheManagersPick()
        {
            Isolated.Run(() =>
            {
                // Before the screen opens and reads the maps, the day's map stored is one no local mission has.
                OpenRange(beforeOpening: () => FirebaseManager.Instance.Db.SaveDailyMap("range_not_in_build"));
                Assert.False(MenuPlay.Active("initializingPanelEnabler"));  // not left loading
                System.DateTime now = FirebaseManager.Instance.Db.GetServerTime();
                ShootingRangeMissionScene daily = ShootingRangeMapManager.GetDailyMission(now, ShootingRangeMapManager.GetWeeklyMission(now));
                Assert.True(MenuPlay.Active("mainPanelEnabler"));
                Assert.Same(daily, PlayShootingRangeScreen.SelectedMission);
                Assert.Equal(Localization.Get(daily.id + "Name"), MenuPlay.Text("dailyLevelName"));
                Assert.Equal("range_not_in_build", Map(true));  // the shared map is left as stored
            });
        }

        [Theory]
        [InlineData(30f, 0, 5, 25f, false)]   // out of tries, enough eagles: the tries are filled up for the price
        [InlineData(2f, 0, 0, 2f, true)]      // out of tries, too few eagles: the purchase popup, nothing taken
        [InlineData(30f, 2, 2, 30f, false)]   // tries left: buying is not offered
        public void BuyingTriesFillsThemForHardCurrencyOnlyWhenOut(float eagles, int tries, int triesAfter, float eaglesAfter, bool popup)
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenRange(eagles, tries);
                Assert.Equal(tries > 0, MenuPlay.Active("playButtonEnabler"));
                Assert.Equal(tries == 0, MenuPlay.Active("outOfTriesAmountPanelEnabler"));
                Assert.Equal(tries == 0, MenuPlay.Active("buyMoreTriesButton"));
                if (tries == 0)
                {
                    Assert.Equal("5", MenuPlay.Text("moreTriesPriceLabel"));
                    run.Click("buyMoreTriesButton");
                    run.Wait(0.5f);
                }
                Assert.Equal(triesAfter, UserPreferences.ShootingRangeTriesLeftDaily);
                Assert.Equal(eaglesAfter, UserPreferences.HardCurrency);
                Assert.Equal(triesAfter + " / 5", ScreenLabel("triesAmountPanelEnabler/triesLabel"));
                Assert.Equal(triesAfter > 0, MenuPlay.Active("playButton"));
                PurchasePopup shown = MissionPlay.Popup<PurchasePopup>();
                Assert.Equal(popup, shown != null && shown.gameObject.activeInHierarchy);
            });
        }

        /// <summary>Played from the screen: the day's map launched, its briefing's OK starts the run.</summary>
        internal static GameRun PlayRange(bool weekly = false)
        {
            GameRun run = OpenRange();
            if (weekly) run.Click("selectWeeklyButton");
            run.Click("playButton");
            run.Wait(4f);
            Assert.Equal(PlayShootingRangeScreen.SelectedMission.sceneName, GameRun.ActiveScene);
            ServerAnswers();
            run.Click("BriefingOkButton");
            run.Wait(0.5f);
            return run;
        }

        private static Vector3 BoardAt(int i) { return new Vector3(ShootingRangeScene.BoardX[i], ShootingRangeScene.BoardY, ShootingRangeScene.BoardZ); }

        private static AnimatedTargetBoard Board(int i) { return GameObject.Find("Board" + i).GetComponent<AnimatedTargetBoard>(); }

        /// <summary>
        /// Time passing with the time server answering (here no request reaches one, and each failed
        /// request unsyncs the clock: the day's board is named after the server's day).
        /// </summary>
        private static void WithTimeServer(GameRun run, float seconds)
        {
            for (float t = 0f; t < seconds; t += 1f / 30f)
            {
                ServerAnswers();
                Assert.True(DailyChallengeController.isSync);
                Frames.Frame(1f / 30f);
            }
        }

        /// <summary>Shoots the boards in the given order, each when it is up (aimed at, one tap a shot).</summary>
        private static void ShootBoards(GameRun run, params int[] order)
        {
            foreach (int i in order)
            {
                for (float w = 0f; w < 10f && !Board(i).CanShootDown; w += 0.1f) run.Wait(0.1f);
                Assert.True(Board(i).CanShootDown, "board " + i + " never came up");
                MissionTouch.TapAt(run, () => BoardAt(i), () => !Board(i).CanShootDown);
                Assert.False(Board(i).CanShootDown, "board " + i + " still up");
            }
        }

        /// <summary>The last board of a stopwatch run: the shot at it plays the kill cam (the HUD hides while the bullet flies).</summary>
        private static void ShootLastBoard(GameRun run)
        {
            for (float w = 0f; w < 10f && !Board(3).CanShootDown; w += 0.1f) run.Wait(0.1f);
            MissionTouch.AimAt(BoardAt(3));
            MissionTouch.Press(MissionSceneBuilder.FireButton);
            Assert.True(CameraAnimations.anyIsPlaying);
            if (Program.FindActive(MissionSceneBuilder.FireButton) != null) MissionTouch.Release(MissionSceneBuilder.FireButton);
            for (float w = 0f; w < 20f && Board(3).CanShootDown; w += 0.1f) WithTimeServer(run, 0.1f);
            Assert.False(Board(3).CanShootDown);
        }

        /// <summary>A score as another player's game writes it into this player's board of the day (a friend's save).</summary>
        private static void OtherPlayersScore(string userId, string name, int score, bool daily)
        {
            FirebaseDbHandler db = FirebaseManager.Instance.Db;
            string board = daily
                ? db.MakeDailyShootingRangeLeaderboardId(db.GetServerDay(), FirebaseManager.Instance.UserId)
                : db.MakeWeeklyShootingRangeLeaderboardId(db.GetServerWeek(), FirebaseManager.Instance.UserId);
            FirebaseDbNodes.LeaderboardScore entry = new FirebaseDbNodes.LeaderboardScore(userId, score, name, "ak-47", "", 2, "points");
            Frames.OnMainThread(() => Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference
                .Child(daily ? "leaderboardSocialDaily" : "leaderboardSocialWeekly").Child(board).Child(userId)
                .SetRawJsonValueAsync(JsonUtility.ToJson(entry)));
        }

        [Fact]
        public void ARunCountsDownScoresTheBoardsAndPostsToTheDailyLeaderboard()
        {
            Isolated.Run(() =>
            {
                GameRun run = PlayRange();
                ShootingRangeMissionScene map = PlayShootingRangeScreen.SelectedMission;
                Assert.Equal(ShootingRangeMissionScene.ShootingRangeMissionType.byPoints, map.missionType);
                OtherPlayersScore("friend-1", "Rival", 12, true);

                // The countdown: nothing is up yet but the standing boards, the timer not running.
                Assert.False(Board(0).CanShootDown);
                Assert.True(Board(2).CanShootDown && Board(3).CanShootDown);
                run.Wait(ShootingRangeScene.CountdownClip);
                Assert.True(Board(0).CanShootDown);  // the first wave: one board at a time
                Assert.False(Board(1).CanShootDown);
                Assert.True(MissionTimer.ActiveInstance.Time > ShootingRangeScene.RunSeconds - 1f);

                // Both waves shot down; each board scores its points. Each wave's end finishes the
                // enemy wave at the player's firing position: the player walks on to the next.
                ShootBoards(run, 0, 1);
                Assert.Equal("+8", MissionTouch.Label("HitScore"));  // each hit's points pop up on the HUD
                run.Wait(1.5f);
                Assert.Equal(4f, MissionTouch.View.position.z, 1);
                ShootBoards(run, 2, 3);
                run.Wait(2.5f);
                Assert.Equal(8f, MissionTouch.View.position.z, 1);  // the last stand: no further point
                Assert.Equal(28f, ShootingRangeScore.ActiveInstance.Score);
                Assert.Equal(4, ShootingRangeMissionBehaviour.LastStartedMission.RecordedHits.Count);

                // The run ends with the timer: the score posted to the day's board, the result shown.
                WithTimeServer(run, ShootingRangeScene.RunSeconds);
                ShootingRangeSuccessPopup popup = MissionPlay.Popup<ShootingRangeSuccessPopup>();
                Assert.True(popup != null && popup.gameObject.activeInHierarchy);
                Assert.Equal(28f, UserPreferences.SoftCurrency);  // the points paid as coins

                FirebaseDbNodes.Leaderboard board = null;
                Frames.OnMainThread(() => FirebaseManager.Instance.Db.GetShootingRangeDailySocialLeaderboard(l => board = l));
                run.Wait(0.5f);
                Assert.NotNull(board);
                FirebaseDbNodes.LeaderboardScore mine = board.scores.Single(x => x.userId == FirebaseManager.Instance.UserId);
                Assert.Equal(28, mine.score);
                Assert.Equal("points", mine.type);
                Assert.Contains(board.scores, x => x.userId == "friend-1" && x.score == 12);
                Assert.Equal(1, ShootingRangeLeaderboardView.LastLocalUserPlace);

                // The result's leaderboard lists both, best first.
                UIGrid rows = popup.transform.Find("ResultLeaderboard/content").GetComponent<UIGrid>();
                ShootingRangeLeaderboardScoreView[] shown = rows.GetComponentsInChildren<ShootingRangeLeaderboardScoreView>();
                Assert.Equal(new[] { "28", "12" }, shown.Select(r => r.scoreLabel.text).ToArray());
                Assert.Equal("Rival", shown[1].nameLabel.text);
                Assert.Equal("2.", shown[1].placeLabel.text);

                // The result's target counts the score and the reward up; Next goes back to the range screen.
                run.Wait(ShootingRangeScene.ResultCountUpAt + 1f);
                Assert.Equal("28", popup.transform.Find("mainScore").GetComponent<UILabel>().text);
                Assert.Equal("28", popup.transform.Find("rewardLabel").GetComponent<UILabel>().text);
                run.Click("nextButton");
                run.Wait(3f);
                WithTimeServer(run, 1f);
                Assert.Equal("MainMenu", GameRun.ActiveScene);
                Assert.Equal(ShootingRangeScene.Node, MonoSingleton<UIMap>.instance.CurrentView);
                Assert.Equal("4 / 5", MenuPlay.Text("triesLabel"));
            });
        }

        [Fact]
        public void TheRunSendsItsBeginEventsOnceAsItStarts()
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenRange();
                run.Click("playButton");
                run.Wait(4f);
                // The scene's run lists one begin event (the host's lists none), counted by a listener.
                ShootingRangeMissionBehaviour mission = GameObject.Find("ShootingRangeMission").GetComponent<ShootingRangeMissionBehaviour>();
                mission.sendEventsOnBegin = new System.Collections.Generic.List<string> { "Test.rangeBegun" };
                int sent = 0;
                Evt.Register("Test.rangeBegun", () => sent++);
                ServerAnswers();
                run.Click("BriefingOkButton");
                run.Wait(0.5f);
                Assert.Same(mission, ShootingRangeMissionBehaviour.LastStartedMission);
                Assert.Equal(1, sent);
            });
        }

        [Fact]
        public void TheWeeksStopwatchRunPostsItsTimeToTheWeeklyLeaderboardForAWeeklyTry()
        {
            Isolated.Run(() =>
            {
                GameRun run = PlayRange(weekly: true);
                Assert.Equal(ShootingRangeMissionScene.ShootingRangeMissionType.byTime, PlayShootingRangeScreen.SelectedMission.missionType);
                Assert.Equal(4, UserPreferences.ShootingRangeTriesLeftWeekly);
                Assert.Equal(5, UserPreferences.ShootingRangeTriesLeftDaily);
                run.Wait(ShootingRangeScene.CountdownClip);
                ShootBoards(run, 0, 1, 2);
                ShootLastBoard(run);
                int ms = Mathf.RoundToInt(MissionTimer.ActiveInstance.Time * 1000);
                WithTimeServer(run, 2f);
                ShootingRangeSuccessPopup popup = MissionPlay.Popup<ShootingRangeSuccessPopup>();
                Assert.True(popup != null && popup.gameObject.activeInHierarchy);

                FirebaseDbNodes.Leaderboard weekly = null, daily = null;
                Frames.OnMainThread(() =>
                {
                    FirebaseManager.Instance.Db.GetShootingRangeWeeklySocialLeaderboard(l => weekly = l);
                    FirebaseManager.Instance.Db.GetShootingRangeDailySocialLeaderboard(l => daily = l);
                });
                run.Wait(0.5f);
                FirebaseDbNodes.LeaderboardScore mine = weekly.scores.Single(x => x.userId == FirebaseManager.Instance.UserId);
                Assert.Equal(ms, mine.score);
                Assert.Equal("time", mine.type);
                Assert.DoesNotContain(daily.scores, x => x.userId == FirebaseManager.Instance.UserId && x.score > 0);
            });
        }

        [Theory]
        [InlineData(5f, 5, 0f, false)]   // enough eagles: the tries filled up for the price
        [InlineData(3f, 0, 3f, true)]    // too few: the purchase popup, nothing taken
        public void TheLastTryPlayedTheResultOffersToBuyMore(float eagles, int triesAfter, float eaglesAfter, bool purchasePopup)
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenRange(eagles, 1);
                run.Click("playButton");
                run.Wait(4f);
                ServerAnswers();
                run.Click("BriefingOkButton");
                WithTimeServer(run, ShootingRangeScene.CountdownClip + ShootingRangeScene.RunSeconds + 1.5f);
                ShootingRangeSuccessPopup popup = MissionPlay.Popup<ShootingRangeSuccessPopup>();
                Assert.True(popup != null && popup.gameObject.activeInHierarchy);
                Assert.Equal("0 / 5", popup.transform.Find("triesLabel").GetComponent<UILabel>().text);
                Assert.True(popup.transform.Find("triesAmountPanelEnabler").gameObject.activeSelf);

                run.Click("buyMoreTriesButton");
                run.Wait(0.5f);
                Assert.Equal(triesAfter, UserPreferences.ShootingRangeTriesLeftDaily);
                Assert.Equal(eaglesAfter, UserPreferences.HardCurrency);
                Assert.Equal(triesAfter + " / 5", popup.transform.Find("triesLabel").GetComponent<UILabel>().text);
                Assert.Equal(triesAfter == 0, popup.transform.Find("triesAmountPanelEnabler").gameObject.activeSelf);
                PurchasePopup shown = MissionPlay.Popup<PurchasePopup>();
                Assert.Equal(purchasePopup, shown != null && shown.gameObject.activeInHierarchy);
            });
        }

        [Fact]
        public void AStopwatchPlaytestEndsWithTheLastWaveAndPostsNothing()
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenRange();
                ShootingRangeMissionScene yard = Scenes.Data.worlds.ShootingRangeMissions.Single(m => m.id == "range_yard");
                Assert.Equal(ShootingRangeMissionScene.ShootingRangeMissionType.byTime, yard.missionType);
                Frames.OnMainThread(() => PlayShootingRangeScreen.StartPlaytest(yard));
                run.Wait(4f);
                Assert.Equal(yard.sceneName, GameRun.ActiveScene);
                Assert.Equal(5, UserPreferences.ShootingRangeTriesLeftDaily);  // a playtest uses no try
                run.Click("BriefingOkButton");
                run.Wait(ShootingRangeScene.CountdownClip + 0.5f);

                // The stopwatch runs up from the end of the countdown until the last board is down.
                Assert.InRange(MissionTimer.ActiveInstance.Time, 0.3f, 0.7f);
                ShootBoards(run, 0, 1, 2);
                Assert.Null(MissionPlay.Popup<ShootingRangeSuccessPopup>());
                ShootLastBoard(run);
                float time = MissionTimer.ActiveInstance.Time;
                WithTimeServer(run, 2f);
                Assert.Equal(time, MissionTimer.ActiveInstance.Time);  // stopped
                Assert.True(time > 1f);
                ShootingRangeSuccessPopup popup = MissionPlay.Popup<ShootingRangeSuccessPopup>();
                Assert.True(popup != null && popup.gameObject.activeInHierarchy);

                FirebaseDbNodes.Leaderboard board = null;
                Frames.OnMainThread(() => FirebaseManager.Instance.Db.GetShootingRangeDailySocialLeaderboard(l => board = l));
                run.Wait(0.5f);
                Assert.DoesNotContain(board.scores, x => x.userId == FirebaseManager.Instance.UserId && x.score > 0);
            });
        }

        [Fact]
        public void SignedOutTheScreenAsksToConnectAndOffersNoPlay()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                ServerAnswers();
                run.Click(ShootingRangeScene.OpenButton);
                run.Wait(1f);
                Assert.True(MenuPlay.Active("notSignedInPanelEnabler"));
                Assert.False(MenuPlay.Active("mainPanelEnabler"));
                Assert.False(MenuPlay.Active("playButtonEnabler"));

                // Signed in with no friends: the invite prompt first; "no" remembers the choice.
                run.Click("connectToFacebookButton");
                run.Wait(3f);
                WithTimeServer(run, 0.5f);
                Assert.True(MenuPlay.Active("inviteFriendsPanelEnabler"));
                Assert.False(MenuPlay.Active("mainPanelEnabler"));
                run.Click("noInviteButton");
                Assert.True(MenuPlay.Active("mainPanelEnabler"));
                Assert.False(MenuPlay.Active("inviteFriendsPanelEnabler"));
                Assert.True(Galnovia.PersistentData.GetBool("HasInvitedFriends", false, Galnovia.PersistentData.StartTrackMode.notEncrypted));
            });
        }
    }
}
