/*
 * Runs missions through MissionPlay.Start by world and mission index, mostly the first Metro
 * mission, and checks enemy and player-health behaviour by moving simulated time forward with
 * run.Wait. WaitFor polls a condition in quarter-second steps, and the callers then assert on it
 * themselves. Kills come either from MissionEndTests.KillEnemies, which calls the hit logic
 * directly, or from MissionTouch.TapAt on an enemy's head. Several tests set PlayerHP to 1000 in
 * the start callback so the player outlives long waves; the tests that keep the default start at
 * 10 health. Event counts come from On, inherited from ListeningTest.
 */
using System.Collections.Generic;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Enemies in a mission — waves spawn from the pool, walk their paths, shoot and hurt the player; the player dies at zero health.</summary>
    public class MissionEnemiesTests : ListeningTest
    {
        /// <summary>
        /// Read from PlayerManager.instance on each use, so it follows the player of the mission
        /// that is running.
        /// </summary>
        private static PlayerHealth Health { get { return PlayerManager.instance.playerHealth; } }

        /// <summary>
        /// Used as the stop condition of MissionTouch.TapAt.
        /// </summary>
        private static bool Dead(Enemy e) { return !e.alive; }

        /// <summary>
        /// Returns the seconds waited, in steps of 0.25, and never fails by itself. For example,
        /// with maxSeconds 5 and a condition that never holds, it waits twenty times and returns 5.
        /// </summary>
        private static float WaitFor(GameRun run, System.Func<bool> condition, float maxSeconds)
        {
            float t = 0f;
            // The condition is checked before each wait, so a condition that already holds returns
            // 0 at once with no time passed.
            for (; t < maxSeconds && !condition(); t += 0.25f) run.Wait(0.25f);
            return t;
        }

        [Fact]
        public void WavesSpawnWalkAndShootThePlayerAndTheNextWaveComesWhenOneIsCleared()
        {
            Isolated.Run(() =>
            {
                int spawned = 0, wavesEnded = 0;
                // The handlers are registered in the start callback, so the counters are in place
                // before the first wait.
                GameRun run = MissionPlay.Start(1, 0, () =>
                {
                    UserPreferences.PlayerHP = 1000f;
                    On("EnemySpawned", () => spawned++);
                    On("EndWaveEvent", () => wavesEnded++);
                });

                // The first wave: two soldiers, staggered by their spawn delays, at the far end of their paths.
                run.Wait(1f);
                // Living enemies only. The corpses of the first wave are gone from this list by
                // the time the second wave is counted.
                List<Enemy> first = MissionPlay.LivingEnemies();
                Assert.Equal(2, first.Count);
                Assert.All(first, e => Assert.Equal("Soldier(Clone)", e.name));
                Assert.All(first, e => Assert.True(e.transform.position.z > 20f));
                Assert.Equal(2, PlayerManager.instance.EnemiesLeftInCurrentWave);

                // They walk to their shooting spots (arrived within a tenth of a unit) and stop there.
                run.Wait(4f);
                // A snapshot of where they stand, compared one second later to prove they have
                // stopped and are not walking on.
                Vector3[] spots = first.ConvertAll(e => e.transform.position).ToArray();
                Assert.All(spots, p => Assert.InRange(p.z, 17.9f, 18.1f));
                Assert.All(spots, p => Assert.InRange(Mathf.Abs(p.x), 2.9f, 3.1f));
                run.Wait(1f);
                Assert.Equal(spots, first.ConvertAll(e => e.transform.position).ToArray());

                // Their shots land: each takes the mission's enemy damage (5 x the Metro difficulty 1.5).
                WaitFor(run, () => Health.HealthValue < 1000f, 20f);
                float lost = 1000f - Health.HealthValue;
                Assert.True(lost > 0f);
                // The total loss must be a whole number of 7.5 hits. Two hits give 15 and three
                // give 22.5, both leaving no remainder, so the assert holds however many shots
                // landed in the wait.
                Assert.Equal(0f, lost % 7.5f, 3);

                // Cleared, the wave ends; the player walks on to the next point, where the second wave comes.
                foreach (Enemy e in first)
                {
                    // The part is looked up again on each tap, so it follows the enemy while it
                    // moves. Tapping stops as soon as Dead reports the kill.
                    MissionTouch.TapAt(run, () => MissionTouch.Part(e, "Head"), () => Dead(e), 20);
                }
                Assert.All(first, e => Assert.False(e.alive));
                run.Wait(0.5f);
                // Clearing the wave raises EndWaveEvent exactly once.
                Assert.Equal(1, wavesEnded);
                WaitFor(run, () => MissionPlay.LivingEnemies().Count == 2, 5f);
                // The player has walked to the next point, at z = 4 to one decimal, when the
                // second wave's two enemies are alive.
                Assert.Equal(4f, MissionSceneBuilder.Player.transform.position.z, 1);
                List<string> second = MissionPlay.LivingEnemies().ConvertAll(e => e.name);
                second.Sort();
                Assert.Equal(new List<string> { "Sniper(Clone)", "Soldier(Clone)" }, second);
                // Two spawns per wave make 4. The kill count stays at the first wave's 2.
                Assert.Equal(4, spawned);
                Assert.Equal(2, ScoreManager.Instance.KillCount);
            });
        }

        [Fact]
        public void AnEnemyWaitingForKillsCountsOnlyThoseMadeAfterItStartsWaiting()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(1, 0, () => UserPreferences.PlayerHP = 1000f);
                run.Wait(1f);
                MissionEndTests.KillEnemies(run, 2, true);
                // The two first-wave kills are made before the wait command starts. The test waits
                // for the second wave to be alive before going on.
                WaitFor(run, () => MissionPlay.LivingEnemies().Count == 2, 6f);

                // Two kills made already: one of the second wave waits for one more death.
                List<Enemy> wave = MissionPlay.LivingEnemies();
                EnemyCommandWaitForEnemiesToDie wait = ScriptableObject.CreateInstance<EnemyCommandWaitForEnemiesToDie>();
                // Set as the enemy's current command before StartCommand, the same order the test
                // keeps for a command driven by hand.
                wave[0].currentCommand = wait;
                wait.StartCommand(wave[0]);
                run.Wait(0.5f);
                // The two earlier kills exist, yet the command is not done: they are not counted.
                Assert.False(wait.isDone);

                // A single kill of the other second-wave enemy is enough to finish the wait.
                EnemyHitHelpers.HitEnemyLogic(wave[1], 100000f, wave[1].transform.position + wave[1].centerOffset, false);
                run.Wait(0.25f);
                Assert.True(wait.isDone);
            });
        }

        [Fact]
        public void ASetMarkedForGrenadesGivesItsGrenadeThrowerWhileThrowersAreForced()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(1, 0);
                GameObject soldier = MissionSceneBuilder.SoldierPrefab, thrower = MissionSceneBuilder.SniperPrefab;
                // This changes the prefab's own EnemyShooting, so the flag holds for the set built
                // from it.
                thrower.GetComponent<EnemyShooting>().grenadeThrower = true;
                SpawnSet set = new GameObject("SoldiersWithGrenade").AddComponent<SpawnSet>();
                set.Add(soldier, 100f);
                // Weights of 100 and 0: without the force flag the draw picks the soldier.
                set.Add(thrower, 0f);

                // The draw picks the soldier; forced, the set's grenade thrower comes instead.
                ChallengeBalance.instance.forceGrenadeOrBazooka = true;
                // The forced draw returns the grenade thrower even though its weight is zero.
                Assert.Same(thrower, set.RandomObject());
            });
        }

        [Fact]
        public void AKilledEnemysBodySinksBeforeItDisappears()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(1, 0, () => UserPreferences.PlayerHP = 1000f);
                // Five seconds let the first wave reach its spots before the head is tapped.
                run.Wait(5f);
                Enemy e = MissionPlay.LivingEnemies()[0];
                MissionTouch.TapAt(run, () => MissionTouch.Part(e, "Head"), () => Dead(e), 20);
                // The height at death is the reference for the sinking check.
                float y = e.transform.position.y;

                // The body lies a while, sinks (drowning) and only then is taken away.
                bool sank = false;
                // Polls for up to 15 seconds and stops early once the body is deactivated.
                for (float t = 0f; t < 15f && e.gameObject.activeSelf; t += 0.25f)
                {
                    // Counts as sunk once the body is more than a quarter unit below where it
                    // died. The flag stays set once reached.
                    sank |= e.transform.position.y < y - 0.25f;
                    run.Wait(0.25f);
                }
                Assert.True(sank);
                Assert.False(e.gameObject.activeSelf);
            });
        }

        [Fact]
        public void TheThirdWavesBruteWalksUpTauntsAndStrikesThePlayer()
        {
            Isolated.Run(() =>
            {
                // The third Metro mission asks for five kills: the first two waves (four) leave it running.
                GameRun run = MissionPlay.Start(1, 2, () => UserPreferences.PlayerHP = 1000f);
                run.Wait(1.5f);
                // KillEnemies counts total kills, so 2 clears the first wave and 4 the second.
                MissionEndTests.KillEnemies(run, 2, true);
                WaitFor(run, () => MissionPlay.LivingEnemies().Count == 2, 6f);
                MissionEndTests.KillEnemies(run, 4, true);
                WaitFor(run, () => MissionPlay.LivingEnemies().Count == 1, 6f);

                Enemy brute = MissionPlay.LivingEnemies()[0];
                Assert.Equal("Brute(Clone)", brute.name);
                // The brute has no shooting component, so its damage comes only from close blows.
                Assert.Null(brute.GetComponent<EnemyShooting>());
                Assert.Equal(8f, MissionSceneBuilder.Player.transform.position.z, 1);
                WaitFor(run, () => brute.transform.position.z < 9.6f, 8f);
                // It stops between 9.4 and 9.6, in front of the player at z = 8.
                Assert.InRange(brute.transform.position.z, 9.4f, 9.6f);

                // The taunt (one second), then the blows: two hits an attack, each half the brute's damage.
                float before = Health.HealthValue;
                run.Wait(0.9f);
                // Nothing is lost during the first 0.9 seconds of the one-second taunt.
                Assert.Equal(before, Health.HealthValue);
                WaitFor(run, () => Health.HealthValue < before, 3f);
                float blow = before - Health.HealthValue;
                // One blow is half of 6 times the brute's DamageModifier. With a modifier of 1.5,
                // for example, each blow takes 4.5.
                Assert.Equal(6f / 2f * brute.DamageModifier, blow, 3);
                run.Wait(0.5f);
                // The attack's second hit lands within half a second, so the total loss is two
                // blows.
                Assert.Equal(before - 2f * blow, Health.HealthValue, 3);
            });
        }

        [Fact]
        public void ThePlayerDiesAtZeroHealthTheEnemiesHoldAndTheFailedScreenShows()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(1, 0);
                // Without a PlayerHP override, the mission starts the player at 10 health.
                Assert.Equal(10f, Health.HealthValue);
                // Forty seconds is the upper bound for the first wave's shots to wear 10 health
                // down.
                WaitFor(run, () => Health.HealthValue <= 0f, 40f);
                Assert.Equal(0f, Health.HealthValue);
                Assert.False(PlayerManager.instance.cameraController.playerShootingEnabled);
                // At death, player shooting is switched off and every living enemy is paused.
                Assert.All(MissionPlay.LivingEnemies(), e => Assert.True(e.IsPaused));

                run.Wait(2f);
                Assert.True(Program.FindActive("MissionFailedScreen") != null);
                Assert.Equal(0f, Health.HealthValue);  // no more hits after death
                // TakeDamage returns false once the player is dead. It also returns false under
                // die hard.
                Assert.False(Health.TakeDamage(5f, Vector3.zero));
            });
        }

        /// <summary>Kevlar (armour) takes a hit first and lets half of what it takes through to health.</summary>
        [Theory]
        [InlineData(0f, 7.5f, 2.5f, 0f)]
        [InlineData(5f, 7.5f, 5f, 0f)]
        [InlineData(10f, 7.5f, 6.25f, 2.5f)]
        public void ArmourTakesTheHitFirstAndPassesHalfOfIt(float armour, float damage, float health, float armourLeft)
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(1, 0);
                Health.Armour = armour;
                Assert.True(Health.TakeDamage(damage, Vector3.zero));
                // Armour 10, damage 7.5: armour drops to 2.5 and half of 7.5 (3.75) passes,
                // leaving 6.25. Armour 5: it takes 5 and passes 2.5, the other 2.5 hits health
                // directly, leaving 5. Armour 0: 10 − 7.5 = 2.5.
                Assert.Equal(health, Health.HealthValue, 3);
                Assert.Equal(armourLeft, Health.Armour, 3);
            });
        }

        [Fact]
        public void DieHardKeepsThePlayerAliveUntilItRunsOutThenHealthComesBack()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(1, 0);
                DieHardItem dieHard = MissionEndScene.Items.dieHard;
                // ApplyDieHard reports whether it took effect.
                Assert.True(Health.ApplyDieHard(dieHard));
                Assert.False(Health.TakeDamage(1000f, Vector3.zero));
                run.Wait(dieHard.Duration + 0.5f);
                // After the item's duration plus a margin, health is back at the full 10. The 1000
                // damage taken during die hard did not stay.
                Assert.Equal(10f, Health.HealthValue);
                Assert.True(Health.TakeDamage(1000f, Vector3.zero));
                // Without die hard, the same hit kills.
                Assert.Equal(0f, Health.HealthValue);
            });
        }

        [Fact]
        public void TheFirstHarborMissionsCannotKillANewPlayer()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(0, 0);
                Assert.True(Health.TakeDamage(1000f, Vector3.zero));
                // Health stops at 1 instead of 0, and TakeDamage still reports the hit as applied.
                Assert.Equal(1f, Health.HealthValue);
                run.Wait(3f);
                // With the player alive, no failed screen follows.
                Assert.Null(Program.FindActive("MissionFailedScreen"));
            });
        }
    }
}
