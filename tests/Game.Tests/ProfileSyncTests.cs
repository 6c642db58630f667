using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Firebase.Auth;
using Firebase.Database;
using Galnovia;
using Galnovia.dataSynchro;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Cloud profile sync (PersistentDataSynchro through FirebaseSynchroBridge on the Firebase
    /// stand-in), and quit (ApplicationQuit). Devices are data folders started one after the
    /// other in this process: the Firebase stand-in keeps its database; each device signs in as the
    /// same Play Games player.
    /// </summary>
    public class ProfileSyncTests : IDisposable
    {
        private const long ServerNow = 1765700000;   // seconds since 1970: mid-December 2025

        public ProfileSyncTests() { ClearCloud(); }

        public void Dispose() { ClearCloud(); }

        /// <summary>The cloud profiles are removed so that no other test pulls one.</summary>
        private static void ClearCloud()
        {
            ProfileRun.Do(() => FirebaseDatabase.DefaultInstance.RootReference.Child("profiles").RemoveValueAsync());
        }

        /// <summary>
        /// No time server runs here: its answer is handed to GetTimeStamp's own handler, as its request
        /// coroutine would on a reply (the retry loop is stopped first). The synchro picks it up on its
        /// next poll (every 5 s).
        /// </summary>
        private static void TimeServerAnswers(GameRun run, long unixSeconds)
        {
            ProfileRun.Do(() =>
            {
                GetTimeStamp time = MonoSingleton<GetTimeStamp>.instance;
                time.StopAllCoroutines();
                typeof(GetTimeStamp).GetMethod("HandleServerTimeStamp", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(time, new object[] { GetTimeStamp.UnixTimeStampToDateTime(unixSeconds), unixSeconds });
            });
            run.Wait(6f);
            Assert.True(MonoSingleton<PersistentDataSynchro>.instance.IsReady);
        }

        private static object Cloud(string key)
        {
            DataSnapshot image = FirebaseDatabase.DefaultInstance.RootReference.Child("profiles")
                .Child(FirebaseManager.Instance.UserId).Child("dataimage").GetValueAsync().Result;
            return image.Child(key).Value;
        }

        /// <summary>The synchro's own log lines, for a failure's message.</summary>
        private static string Synchro(GameRun run)
        {
            return string.Join("\n", run.Log.FindAll(l => l.Contains("ynchro") || l.Contains("imestamp") || l.StartsWith("------") || l.StartsWith("Trying")));
        }

        private static WeaponItem Weapon(string key) { return Scenes.Data.weapons.Find(w => w.itemKey == key); }

        private static string Type(params string[] lines)
        {
            StringWriter output = new StringWriter();
            foreach (string line in lines) Program.Command(line, output);
            return output.ToString();
        }

        /// <summary>Device A plays with the server time known: buys (which pushes), then changes more later on.</summary>
        private static GameRun DeviceAPushes(string dirA)
        {
            GameRun a = ProfileRun.StartInMenu(dirA);
            TimeServerAnswers(a, ServerNow);
            ProfileRun.Do(() =>
            {
                UserPreferences.SoftCurrency = 3000f;
                Assert.True(PersistentDataAccessors.BuyItem(Weapon("ak-47")));
                PersistentDataAccessors.EquipItemToPrimarySlot("ak-47");
            });
            a.Wait(2f);
            Assert.True(a.Log.Exists(l => l.StartsWith("------ finished pushing")), Synchro(a));
            Assert.Equal(500.0, Convert.ToDouble(Cloud("softCurrencyKey_fe")));
            return a;
        }

        [Fact]
        public void AProfilePushedFromOneDeviceIsPulledIntoANewDataFolder()
        {
            Isolated.Run(() =>
            {
                GameRun a = DeviceAPushes(GameRun.NewDataDir());
                Assert.Equal("ak-47", Cloud("pistol_s"));
                string uid = FirebaseManager.Instance.UserId;
                a.Quit();

                // A new device: nothing saved in its folder; the boot finds the cloud profile and pulls it,
                // so the tutorial passed on the first device is passed here too.
                GameRun b = ProfileRun.Start(GameRun.NewDataDir());
                b.Wait(30f);
                Assert.Contains(b.Log, l => l.EndsWith("SplashSceneSynchroDataResult: externalDataImagePulled"));
                // The same Play Games player is the same Firebase user, not an anonymous one of this install.
                Assert.Equal(uid, FirebaseManager.Instance.UserId);
                Assert.False(FirebaseAuth.DefaultInstance.CurrentUser.IsAnonymous);
                Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
                Assert.Equal(500f, UserPreferences.SoftCurrency);
                Assert.True(PersistentDataAccessors.ItemIsBought(Weapon("ak-47")));
                Assert.Equal("ak-47", PersistentDataAccessors.GetEquippedItemInSlot("pistol"));
                b.Quit();

                // Its next start finds both sides the same.
                GameRun again = ProfileRun.Start(b.DataDir);
                again.Wait(30f);
                Assert.Contains(again.Log, l => l.EndsWith("SplashSceneSynchroDataResult: dataAlreadySynchronized"));
                Assert.Equal(500f, UserPreferences.SoftCurrency);
            });
        }

        [Theory]
        [InlineData(true, PersistentDataSynchro.SynchroResult.externalDataImagePulled, 500f)]
        [InlineData(false, PersistentDataSynchro.SynchroResult.failedExternalDataEmpty, 0f)]
        public void APullNotToldTheCloudsTimestampAsksForItThenPullsOrReportsNoProfile(bool cloudProfile, PersistentDataSynchro.SynchroResult expected, float soft)
        {
            Isolated.Run(() =>
            {
                if (cloudProfile) DeviceAPushes(GameRun.NewDataDir()).Quit();
                GameRun b = ProfileRun.StartInMenu();
                List<PersistentDataSynchro.SynchroResult> results = new List<PersistentDataSynchro.SynchroResult>();
                ProfileRun.Do(() => MonoSingleton<PersistentDataSynchro>.instance.PullAppDataFromExternalDataStore(results.Add, 15f));
                b.Wait(20f);
                Assert.Equal(new[] { expected }, results);
                Assert.Equal(soft, UserPreferences.SoftCurrency);
            });
        }

        [Fact]
        public void APulledImageWithAValueNotOfItsKeysTypeIsReportedAsAFailedRead()
        {
            Isolated.Run(() =>
            {
                DeviceAPushes(GameRun.NewDataDir()).Quit();
                GameRun b = ProfileRun.StartInMenu();
                // The equipped pistol's key holds a string; the cloud now holds a number there.
                ProfileRun.Do(() => FirebaseDatabase.DefaultInstance.RootReference.Child("profiles")
                    .Child(FirebaseManager.Instance.UserId).Child("dataimage").Child("pistol_s").SetValueAsync(5));
                List<PersistentDataSynchro.SynchroResult> results = new List<PersistentDataSynchro.SynchroResult>();
                ProfileRun.Do(() => MonoSingleton<PersistentDataSynchro>.instance.PullAppDataFromExternalDataStore(results.Add, 15f));
                b.Wait(20f);
                Assert.Equal(new[] { PersistentDataSynchro.SynchroResult.failedExternalRead }, results);
            });
        }

        [Fact]
        public void ASyncThatShouldPushButHasNoServerTimeAnswersOnceAndTheNextSyncRuns()
        {
            Isolated.Run(() =>
            {
                // A change made and stamped while the server time was known, never sent up.
                GameRun run = ProfileRun.StartInMenu();
                TimeServerAnswers(run, ServerNow);
                ProfileRun.Do(() => UserPreferences.SoftCurrency = 4321f);
                run.Wait(45f);
                run.Quit();

                // The next start has no server time: the splash's sync can't push and says so, once.
                run = ProfileRun.StartInMenu(run.DataDir);
                Assert.Equal(new[] { "SplashSceneSynchroDataResult: failedNoTimestamp" },
                    run.Log.FindAll(l => l.Contains("SplashSceneSynchroDataResult")).Select(l => l.Substring(l.IndexOf("Splash"))));

                // The quit's own sync runs and answers as well.
                Type("click QuitButton", "click confirmButton");
                Assert.Contains(run.Log, l => l.EndsWith(QuitSynchro + "failedNoTimestamp"));
                Assert.True(EngineLoop.HasQuit);
            });
        }

        // ---------------- quit ----------------

        private const string QuitSynchro = "On exit button clicked profile synchro result: ";

        [Fact]
        public void QuitAsksForConfirmationSavesTheProfileToTheCloudThenQuits()
        {
            Isolated.Run(() =>
            {
                GameRun run = ProfileRun.StartInMenu();
                TimeServerAnswers(run, ServerNow);
                ProfileRun.Do(() => UserPreferences.SoftCurrency = 4321f);

                Type("click QuitButton");
                Assert.NotNull(Program.FindActive("ConfirmRejectMonit(Clone)"));
                Assert.False(EngineLoop.HasQuit);
                // Confirmed while the sync is still on its way: the game waits for it, then quits.
                Type("click confirmButton");
                Assert.Contains(run.Log, l => l.EndsWith(QuitSynchro + "localDataImagePushed"));
                Assert.True(EngineLoop.HasQuit);
                Assert.Equal(4321.0, Convert.ToDouble(Cloud("softCurrencyKey_fe")));
            });
        }

        [Theory]
        [InlineData(new[] { "click QuitButton", "click cancelButton", "wait 2" }, false, 1)]                     // cancelled: the game goes on
        [InlineData(new[] { "click QuitButton", "click cancelButton", "click QuitButton", "click confirmButton" }, true, 2)]   // asked again after a cancel
        [InlineData(new[] { "click QuitButton", "click QuitButton", "wait 2", "click confirmButton" }, true, 1)]  // a second click while asking is ignored
        public void QuitOnlyOnConfirmationAndOnceTheSyncAnswered(string[] lines, bool quit, int syncs)
        {
            Isolated.Run(() =>
            {
                GameRun run = ProfileRun.StartInMenu();   // no server time: each sync answers without pushing
                Type(lines);
                run.Wait(1f);
                Assert.Equal(quit, EngineLoop.HasQuit);
                Assert.Equal(syncs, run.Log.FindAll(l => l.Contains(QuitSynchro)).Count);
                Assert.DoesNotContain(run.Log, l => l.StartsWith("Trying to synchronize app data but there is already"));
            });
        }

        [Fact]
        public void QuitWhileOfflineWaitsForTheSyncsTimeoutThenQuitsWithNothingSent()
        {
            Isolated.Run(() =>
            {
                GameRun run = ProfileRun.StartInMenu();
                TimeServerAnswers(run, ServerNow);
                EngineLoop.SetInternetReachability(NetworkReachability.NotReachable);
                ProfileRun.Do(() => UserPreferences.SoftCurrency = 4321f);

                // The cloud never answers: the sync's own 10 s timeout ends the wait.
                Type("click QuitButton", "click confirmButton", "wait 9");
                Assert.False(EngineLoop.HasQuit);
                Assert.DoesNotContain(run.Log, l => l.Contains(QuitSynchro));
                run.Wait(2f);
                Assert.Contains(run.Log, l => l.EndsWith(QuitSynchro + "failedSynchroTimeout"));
                Assert.True(EngineLoop.HasQuit);

                EngineLoop.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
                Assert.False(FirebaseDatabase.DefaultInstance.RootReference.Child("profiles").Child(FirebaseManager.Instance.UserId).GetValueAsync().Result.Exists);
            });
        }

        [Theory]
        [InlineData("confirmButton", 111f, 111.0)]   // take the cloud's profile
        [InlineData("cancelButton", 999f, 999.0)]    // keep this device's and send it up
        public void WhenBothSidesChangedTheConflictPopupsChoiceDecidesWhichProfileWins(string button, float kept, double cloud)
        {
            Isolated.Run(() =>
            {
                string dirA = GameRun.NewDataDir();
                GameRun a = DeviceAPushes(dirA);
                a.Wait(2f);
                ProfileRun.Do(() => UserPreferences.SoftCurrency = 999f);   // changed after the push, stamped while playing on
                a.Wait(45f);
                a.Quit();

                GameRun b = ProfileRun.Start(GameRun.NewDataDir());
                b.Wait(30f);
                TimeServerAnswers(b, ServerNow + 1000);
                ProfileRun.Do(() =>
                {
                    UserPreferences.SoftCurrency = 111f;
                    UserPreferences.HardCurrency = 100f;
                    Assert.True(PersistentDataAccessors.BuyItem(Weapon("mk11")));    // 40 eagles; the purchase pushes
                    Assert.False(PersistentDataAccessors.BuyItem(Weapon("f2000")));  // 90 eagles, 60 left: nothing bought, nothing sent
                });
                b.Wait(2f);
                b.Quit();
                Assert.Equal(111.0, Convert.ToDouble(Cloud("softCurrencyKey_fe")));

                // Device A again: both its own data and the cloud changed since they last met.
                a = ProfileRun.Start(dirA);
                a.Wait(30f);
                Assert.Contains(a.Log, l => l.EndsWith("SplashSceneSynchroDataResult: conflictExternalAndLocalDataChanged"));
                Assert.Equal(Scenes.Splash, GameRun.ActiveScene);
                Assert.NotNull(Program.FindActive("ConfirmRejectProgressMonit"));
                TimeServerAnswers(a, ServerNow + 2000);
                Type("click " + button, "wait 30");
                Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
                Assert.Equal(kept, UserPreferences.SoftCurrency);
                Assert.Equal(kept == 111f, PersistentDataAccessors.ItemIsBought(Weapon("mk11")));
                Assert.Equal(cloud, Convert.ToDouble(Cloud("softCurrencyKey_fe")));
            });
        }
    }
}
