using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one static world: tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Shared setup: starts the game the way host/ does, on a data folder of its own, and keeps the
    /// log lines the game writes (Application.logMessageReceived) for the assertions.
    /// </summary>
    public sealed class GameRun
    {
        public string DataDir { get; private set; }
        public readonly List<string> Log = new List<string>();

        /// <summary>A fresh temporary data folder (a first install).</summary>
        public static string NewDataDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// As if the app was started on the device: the engine reset (a new process), the data folder
        /// set (a fresh one unless given: pass the previous run's to find its saved profile), then the
        /// host's start and its first frame.
        /// </summary>
        public static GameRun Start(string dataDir = null)
        {
            GameRun run = new GameRun();
            run.DataDir = dataDir ?? NewDataDir();
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", run.DataDir);
            Frames.OnMainThread(EngineLoop.Reset);
            ForgetSocialSignIn();
            ForgetGameStatics();
            Application.logMessageReceived += (text, stack, type) => run.Log.Add(type == LogType.Exception ? text + "\n" + stack : text);
            Frames.OnMainThread(Scenes.Start);
            Frames.Frame(0f);
            return run;
        }

        /// <summary>
        /// A new process starts signed out of the social platform; EngineLoop.Reset does not (yet)
        /// forget the stand-in's signed-in player, so the next run would skip its Firebase sign-in.
        /// </summary>
        private static void ForgetSocialSignIn()
        {
            BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(GooglePlayGames.PlayGamesPlatform).GetField("instance", statics).SetValue(null, null);
            typeof(Social).GetField("active", statics).SetValue(null, null);
        }

        /// <summary>
        /// A new process starts without the game's own static state that EngineLoop.Reset cannot
        /// clear: PeriodicalPromotions caches the promotions it loaded from the saved data.
        /// </summary>
        private static void ForgetGameStatics()
        {
            BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(PeriodicalPromotions).GetField("_currentPromotions", statics).SetValue(null, null);
        }

        public void Wait(float seconds) { Frames.Run(seconds); }

        /// <summary>NGUI's click on the named active object, then one frame (as the host's click command).</summary>
        public void Click(string name)
        {
            bool clicked = false;
            Frames.OnMainThread(() => clicked = Program.Click(name));
            Assert.True(clicked, "no active object named " + name);
            Frames.Frame(1f / 30f);
        }

        /// <summary>Quits the way the game does (Application.Quit raises OnApplicationQuit and saves the prefs).</summary>
        public void Quit()
        {
            if (!EngineLoop.HasQuit) Frames.OnMainThread(Application.Quit);
        }

        public static string ActiveScene { get { return SceneManager.GetActiveScene().name; } }

        public static List<string> RootNames()
        {
            List<string> names = new List<string>();
            foreach (GameObject go in SceneManager.GetActiveScene().GetRootGameObjects()) names.Add(go.name);
            return names;
        }
    }
}
