using System.Linq;
using Facebook.Unity;
using GameHost;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Facebook: login linked to Firebase, the login button's label, the daily share reward, invite, like.</summary>
    public class FacebookTests
    {
        internal static string Label(string name) { return SettingsTests.Find<UILabel>(name).text; }

        /// <summary>The Firebase user that the database links to a Facebook id (null when none).</summary>
        internal static string LinkedFirebaseUser(GameRun run, string facebookId)
        {
            string linked = null;
            Frames.OnMainThread(() => FirebaseManager.Instance.Db.GetFacebookUser(facebookId, id => linked = id));
            run.Wait(0.5f);
            return linked;
        }

        /// <summary>
        /// The time server's answer (no server is reachable here): the current Unix time, handed to
        /// GetTimeStamp's own handler as its request would.
        /// </summary>
        internal static void TimeServerAnswers()
        {
            long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            GetTimeStamp time = UnityHelpers.MonoSingleton<GetTimeStamp>.instance;
            Frames.OnMainThread(() => typeof(GetTimeStamp).GetMethod("HandleServerTimeStamp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(time, new object[] { GetTimeStamp.UnixTimeStampToDateTime(now), now }));
        }

        [Fact]
        public void LoginLinksTheFacebookUserToFirebaseAndTheButtonFollowsTheState()
        {
            Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu();
                run.Wait(1f);
                Assert.Equal("LOG IN", Label("FacebookLoginLabel"));
                Assert.False(FB.IsLoggedIn);

                run.Click("FacebookLoginButton");
                run.Wait(2f);
                Assert.True(FB.IsLoggedIn);
                Assert.False(FacebookManager.Instance.IsSigningIn);
                string facebookId = AccessToken.CurrentAccessToken.UserId;
                Assert.Equal(FirebaseManager.Instance.UserId, LinkedFirebaseUser(run, facebookId));
                // The profile's name from the Graph answer, and friends counted (none here).
                Assert.False(string.IsNullOrEmpty(FacebookManager.Instance.User.name));
                Assert.True(FacebookManager.Instance.FriendsUpdated);
                Assert.Equal(0, FacebookManager.Instance.FriendsCount);
                Assert.Equal("LOG OUT", Label("FacebookLoginLabel"));

                // The same button logs out.
                run.Click("FacebookLoginButton");
                run.Wait(1f);
                Assert.False(FB.IsLoggedIn);
                Assert.Equal("LOG IN", Label("FacebookLoginLabel"));
            });
        }

        [Fact]
        public void AShareOnceADayPaysTheConfiguredEagles()
        {
            string dataDir = Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu(eagles: 2f);
                TimeServerAnswers();
                Assert.True(DailyChallengeController.isSync);
                Assert.Equal(" +     5", Label("FacebookShareEagles"));

                // Not logged in: the share signs in and shares.
                run.Click("FacebookShareButton");
                run.Wait(2f);
                Assert.Equal(2f + UserPreferences.defaultFacebookShareEagleReward, UserPreferences.HardCurrency);
                Assert.Null(Program.FindActive("FacebookShareButton"));
                run.Quit();
                return run.DataDir;
            });

            // The next start on the same day: no second reward offered.
            Isolated.Run(() =>
            {
                SettingsTests.StartInMenu(dataDir, open: false);
                Assert.Equal(7f, UserPreferences.HardCurrency);
                Assert.Null(Program.FindActive("FacebookShareButton"));
            });
        }

        [Fact]
        public void AShareWithoutServerTimeIsRefused()
        {
            Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu(eagles: 2f);
                // No time server reached here: the daily limit cannot be checked.
                Assert.False(DailyChallengeController.isSync);
                run.Click("FacebookShareButton");
                run.Wait(2f);
                Assert.Equal(2f, UserPreferences.HardCurrency);
                Assert.Equal("NO INTERNET", StoreTests.Shown<ConfirmMonit>()[0]);
                Assert.NotNull(Program.FindActive("FacebookShareButton"));
            });
        }

        [Fact]
        public void InviteNeedsALoginAndLikeOpensThePage()
        {
            Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu();
                int Invites() { lock (GoogleAnalyticsV4.Recorded) return GoogleAnalyticsV4.Recorded.Count(c => c.Contains("OnInvitesSent")); }

                // Logged out, the invite button sends nothing.
                run.Click("FacebookInviteButton");
                Assert.Equal(0, Invites());

                run.Click("FacebookLoginButton");
                run.Wait(2f);
                run.Click("FacebookInviteButton");
                Assert.Equal(1, Invites());

                run.Click("FacebookLikeButton");
                Assert.Contains(run.Log, l => l.Contains("https://www.facebook.com/ExampleGamePage/"));
            });
        }
    }
}
