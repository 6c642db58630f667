using System.Linq;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 14, the shooting range: daily and weekly maps, tries and buying them, the run posted to the leaderboards.</summary>
    public class ShootingRangeTests
    {
        /// <summary>The menu with the time server answered, then the range screen opened and signed in through its own button.</summary>
        internal static GameRun OpenRange(float eagles = 0f)
        {
            GameRun run = MenuPlay.Start(eagles);
            FacebookTests.TimeServerAnswers();
            run.Click("PlayButton");
            run.Click("BackButton");
            run.Click(ShootingRangeScene.OpenButton);
            run.Wait(1f);
            return run;
        }

        [Fact]
        public void Explore()
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenRange(30f);
                System.Console.WriteLine(Program.Show());
                run.Click("connectToFacebookButton");
                run.Wait(3f);
                System.Console.WriteLine(Program.Show());
                run.Click("noInviteButton");
                run.Wait(2f);
                System.Console.WriteLine(Program.Show());
                foreach (string l in run.Log) System.Console.WriteLine("LOG " + l);
            });
        }
    }
}
