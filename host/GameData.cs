/*
 * Builds, in memory, the data the game would read from its assets, each object registered by path
 * through Asset. Register runs three steps in a set order: weapons first, then ranks, because a
 * rank rewards weapons[1], then missions, because the tutorial's reward looks up a weapon by key.
 * The data also includes a timestamp config with a local address and the Play Games console
 * tables. Each Mission reads the balance fields that the last Balances call set, so every world's
 * Balances call comes before its missions.
 */
using System.Collections.Generic;
using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The data objects Unity would load from the game's assets: weapons, ranks, the worlds with
    /// their missions and the tutorial, a few of each with plain values. Registered under
    /// Resources-like paths; the scene builders hand them to the objects that serialize them.
    /// </summary>
    public sealed class GameData
    {
        /// <summary>
        /// Holds the same weapon assets as the weapons list, seen as GearItems.
        /// </summary>
        public GearItemCollection gears;
        public List<WeaponItem> weapons = new List<WeaponItem>();
        public RanksDefinition ranks;
        public AllChallengeMissions worlds;
        public ChallengeMissionSet tutorialSet;
        public ChallengeMission[] tutorialMissions;
        /// <summary>
        /// Each world's scene appears once, and "Tutorial" is added last.
        /// </summary>
        public List<string> missionScenes = new List<string>();

        public static GameData Register()
        {
            GameData d = new GameData();
            d.MakeWeapons();
            d.MakeRanks();
            d.MakeMissions();
            // The timestamp config is pointed at an address on this machine.
            Asset<GetTimeStampConfig>("GetTimeStampConfig", c => c.url = "http://127.0.0.1:8080/timestamp");
            PlayGamesConsole();
            return d;
        }

        /// <summary>
        /// The Play Games console's data: the incremental achievements' total steps (kills, stars,
        /// headshots), and each achievement's title, achieved and unachieved description.
        /// </summary>
        private static void PlayGamesConsole()
        {
            string[] ids = { "CgkI-MfCxZ0bEAIQBQ", "CgkI-MfCxZ0bEAIQBg", "CgkI-MfCxZ0bEAIQBw", "CgkI-MfCxZ0bEAIQHA", "CgkI-MfCxZ0bEAIQHQ",
                "CgkI-MfCxZ0bEAIQHg", "CgkI-MfCxZ0bEAIQDQ", "CgkI-MfCxZ0bEAIQDg", "CgkI-MfCxZ0bEAIQDw" };
            // The totals pair by index with ids: each group of three incremental achievements
            // needs 50, 100 and 500 steps, except the middle group, which needs 20, 100 and 500.
            int[] totals = { 50, 100, 500, 20, 100, 500, 50, 100, 500 };
            for (int i = 0; i < ids.Length; i++) GooglePlayGames.PlayGamesPlatform.ConsoleTotalSteps[ids[i]] = totals[i];

            string[][] texts =
            {
                new[] { "CgkI-MfCxZ0bEAIQBQ", "MARKSMAN", "You took out 50 enemies.", "Take out 50 enemies." },
                new[] { "CgkI-MfCxZ0bEAIQBg", "SHARPSHOOTER", "You took out 100 enemies.", "Take out 100 enemies." },
                new[] { "CgkI-MfCxZ0bEAIQBw", "ONE-MAN ARMY", "You took out 500 enemies.", "Take out 500 enemies." },
                new[] { "CgkI-MfCxZ0bEAIQHA", "RISING STAR", "You collected 20 stars.", "Collect 20 stars in missions." },
                new[] { "CgkI-MfCxZ0bEAIQHQ", "STAR COLLECTOR", "You collected 100 stars.", "Collect 100 stars in missions." },
                new[] { "CgkI-MfCxZ0bEAIQHg", "CONSTELLATION", "You collected 500 stars.", "Collect 500 stars in missions." },
                new[] { "CgkI-MfCxZ0bEAIQDQ", "HEADHUNTER", "You made 50 headshots.", "Make 50 headshots." },
                new[] { "CgkI-MfCxZ0bEAIQDg", "DEAD EYE", "You made 100 headshots.", "Make 100 headshots." },
                new[] { "CgkI-MfCxZ0bEAIQDw", "SNIPER LEGEND", "You made 500 headshots.", "Make 500 headshots." },
                new[] { "CgkI-MfCxZ0bEAIQAQ", "BOOT CAMP", "You finished the training.", "Finish the training." },
                new[] { "CgkI-MfCxZ0bEAIQAg", "SPECIAL FORCES", "You finished a spec op.", "Finish a spec op mission." },
                new[] { "CgkI-MfCxZ0bEAIQAw", "HARBOR CLEARED", "You finished every harbor mission.", "Finish every mission in the harbor." },
                new[] { "CgkI-MfCxZ0bEAIQBA", "METRO CLEARED", "You finished every metro mission.", "Finish every mission in the metro." },
                new[] { "CgkI-MfCxZ0bEAIQIw", "DESERT CLEARED", "You finished every desert mission.", "Finish every mission in the desert." },
                new[] { "CgkI-MfCxZ0bEAIQFQ", "HARD HATS", "You faced soldiers in helmets.", "Face soldiers in helmets." },
                new[] { "CgkI-MfCxZ0bEAIQFg", "ROCKET MAN", "You faced a bazooka soldier.", "Face a bazooka soldier." },
                new[] { "CgkI-MfCxZ0bEAIQFw", "INCOMING!", "You faced a grenade thrower.", "Face a grenade thrower." },
                new[] { "CgkI-MfCxZ0bEAIQGA", "SHIELD WALL", "You faced a soldier with a shield.", "Face a soldier with a shield." },
                new[] { "CgkI-MfCxZ0bEAIQGQ", "CHAIN OF COMMAND", "You faced an enemy commander.", "Face an enemy commander." },
                new[] { "CgkI-MfCxZ0bEAIQGg", "KAMIKAZE", "You faced a kamikaze.", "Face a kamikaze." },
            };
            // The id is the key and is not stored again: each entry keeps title, achieved text and
            // unachieved text, in that order.
            foreach (string[] t in texts) GooglePlayGames.PlayGamesPlatform.ConsoleTexts[t[0]] = new[] { t[1], t[2], t[3] };
        }

        private void MakeWeapons()
        {
            // key, category, tier, base power, price, soft currency
            object[][] defs =
            {
                new object[] { "uzi", GearItem.GearItemCategory.SMG, 1, 100, 0, true },
                new object[] { "ak-47", GearItem.GearItemCategory.ASSAULT_RIFLE, 1, 160, 2500, true },
                new object[] { "m60", GearItem.GearItemCategory.HEAVY_RIFLE, 2, 240, 6000, true },
                new object[] { "ssg08", GearItem.GearItemCategory.SNIPER_RIFLE, 1, 120, 900, true },
                new object[] { "mk11", GearItem.GearItemCategory.SNIPER_RIFLE, 2, 220, 40, false },
                new object[] { "f2000", GearItem.GearItemCategory.ASSAULT_RIFLE, 3, 320, 90, false },
            };
            // Each row is unboxed by position (key, category, tier, power, price, soft currency),
            // so a row with a different type at a position fails at its cast.
            foreach (object[] w in defs)
            {
                string key = (string)w[0];
                // Registered as "Weapons/uzi" and so on. gearName is the upper-cased key, for
                // example "AK-47".
                weapons.Add(Asset<WeaponItem>("Weapons/" + key, x =>
                {
                    x.itemKey = key;
                    x.gearName = key.ToUpper();
                    x.localizedNameKey = key;
                    x.iconPath = "icon_" + key;
                    x.category = (GearItem.GearItemCategory)w[1];
                    x.tier = (int)w[2];
                    x.weaponBasePower = (int)w[3];
                    x.animationWeaponName = key;
                    Set(x, "price", (int)w[4]);
                    Set(x, "currencyTypeIsSoft", (bool)w[5]);
                    // Accuracy starts at 1 and falls by 0.05 per level, giving 1, 0.95, 0.9 and
                    // 0.85. The recoil curves are filled between this and the fire-rate upgrades.
                    Set(x, "upgradesAccuracy", Upgrades(key + "_accuracy", 1f, -0.05f));
                    MissionSceneBuilder.RecoilCurves(x.recoilParameters);
                    // Worked values: fire rate 2, 2.5, 3, 3.5; clip 10, 12, 14, 16; cooldown 2,
                    // 1.8, 1.6, 1.4.
                    Set(x, "upgradesFireRate", Upgrades(key + "_fireRate", 2f, 0.5f));
                    Set(x, "upgradesClipCapacity", Upgrades(key + "_clipCapacity", 10f, 2f));
                    Set(x, "upgradesCooldown", Upgrades(key + "_cooldown", 2f, -0.2f));
                    Set(x, "upgradesZoom", Upgrades(key + "_zoom", 20f, -3f));   // narrower than zoomFovMin (26): 2.25x up to 4x
                }));
            }
            // The collection is built after every weapon is in the list, so it holds all six.
            gears = Asset<GearItemCollection>("Weapons/AllGears", c => c.items.AddRange(weapons.ConvertAll(x => (GearItem)x)));
        }

        private static GearItemUpgrade[] Upgrades(string name, float first, float step)
        {
            // Always four levels, numbered 0 to 3. The upgrade's value is first + step × level.
            GearItemUpgrade[] u = new GearItemUpgrade[4];
            for (int i = 0; i < u.Length; i++)
            {
                int level = i;
                u[i] = Asset<GearItemUpgrade>("", x =>
                {
                    // The upgrade is named after its stat and level, for example "uzi_accuracy_0",
                    // since it is registered with an empty path.
                    x.name = name + "_" + level;
                    x.theValue = first + step * level;
                    x.powerIncrease = 50 * level;   // two first upgrades take the starting uzi (100) to the tutorial's target, harbor's third mission (200)
                    // The price grows by 100 per level: 100, 200, 300, 400.
                    Set(x, "price", 100 * (level + 1));
                });
            }
            return u;
        }

        private void MakeRanks()
        {
            string[] names = { "recruit", "private", "corporal", "sergeant", "lieutenant" };
            // The thresholds pair by index with the names. Rank i adds 2 + i hard currency, so 2
            // to 6 across the five ranks, and uses texture "rank_i". Only corporal (index 2)
            // rewards a gun: weapons[1], the ak-47.
            int[] xp = { 0, 10, 30, 70, 150 };
            ranks = Asset<RanksDefinition>("Ranks/RanksDefinition", r =>
            {
                for (int i = 0; i < names.Length; i++)
                    r.ranks.Add(new RanksDefinition.Rank
                    {
                        valueRequired = xp[i],
                        rankName = names[i],
                        textureName = "rank_" + i,
                        hardCurrencyAdd = 2 + i,
                        gunReward = i == 2 ? weapons[1] : null,
                    });
            });
        }

        private void MakeMissions()
        {
            // Worlds are linked in this order, each set's previousMissionSet being the one built
            // before it.
            ChallengeMissionSet.World[] ids = { ChallengeMissionSet.World.harbor, ChallengeMissionSet.World.metro, ChallengeMissionSet.World.desert, ChallengeMissionSet.World.siberia };
            ChallengeMissionSet previous = null;
            worlds = Asset<AllChallengeMissions>("Missions/AllChallengeMissions");
            foreach (ChallengeMissionSet.World world in ids)
            {
                string w = world.ToString();
                // Capitalizes the world name for the scene name, for example "harbor" becomes
                // "Harbor".
                string scene = char.ToUpper(w[0]) + w.Substring(1);
                List<ChallengeMission> primary = new List<ChallengeMission>();
                // Difficulty grows by 0.5 per step of the enum's integer value: a world whose
                // value is 2 gets 2.0, so enemies get 200 hp and 10 damage.
                Balances("Missions/" + w + "/", 1f + (int)world * 0.5f);
                // Primary mission i uses checkpoint "cp" + i, needs 2 energy and gives 10 + 5i xp,
                // 100 + 50i reward, and 3 + i kills. For i = 2, that is xp 20, reward 200, and 5
                // kills.
                for (int i = 0; i < 3; i++) primary.Add(Mission("Missions/" + w + "/primary" + i, scene, "cp" + i, 2, 10 + 5 * i, 100 + 50 * i, 3 + i));
                List<ChallengeMission> spec = new List<ChallengeMission> { Mission("Missions/" + w + "/specop0", scene, "spec0", 3, 20, 300, 5) };   // all five of the level's enemies
                List<ChallengeMission> boss = new List<ChallengeMission> { Mission("Missions/" + w + "/boss", scene, "boss", 4, 40, 600, 1) };
                List<ChallengeMission> survival = new List<ChallengeMission> { Mission("Missions/" + w + "/survival", scene, "survival", 2, 15, 200, 20) };
                List<ChallengeMission> sniper = new List<ChallengeMission> { Mission("Missions/" + w + "/sniper0", scene, "sniper0", 3, 20, 300, 4) };
                // The current previous set is copied for the callback, because previous is
                // reassigned to this set below and the callback must keep the set built before it.
                ChallengeMissionSet prev = previous;
                ChallengeMissionSet set = Asset<ChallengeMissionSet>("Missions/" + w + "/" + w + "Set", s =>
                {
                    s.uniqueKey = w;
                    s.missionSetName = w;
                    s.missionNameLocalizationKey = w + "Name";
                    s.missionViewName = w + "View";
                    s.world = world;
                    // The world's integer value plus one.
                    s.weaponTier = (int)world + 1;
                    s.resourcesBundleName = w;
                    s.mapScreenTexture = w + "_map";
                    s.previousMissionSet = prev;
                    s.missions.AddRange(primary);
                    s.specOps.AddRange(spec);
                    s.boss.AddRange(boss);
                    s.survival.AddRange(survival);
                    s.sniper.AddRange(sniper);
                });
                // The forward link is set on the earlier set once this one exists. The last world
                // has no next set.
                if (previous != null) previous.nextMissionSet = set;
                previous = set;
                worlds.missionSets.Add(set);
                // The guard keeps a scene name from being added twice.
                if (!missionScenes.Contains(scene)) missionScenes.Add(scene);
            }

            // This overwrites the shared balance fields, so both tutorial missions use
            // half-difficulty balances: enemies have 50 hp and 2.5 damage.
            Balances("Missions/tutorial/", 0.5f);
            tutorialMissions = new[]
            {
                Mission("Missions/tutorial/tutorial0", "Tutorial", "tut0", 0, 5, 50, 3),
                Mission("Missions/tutorial/tutorial1", "Tutorial", "tut1", 0, 5, 50, 4),
            };
            // The first tutorial mission's prize: the sniper rifle, equipped by the reward (the starting uzi moves to the primary slot).
            tutorialMissions[0].gunReward = weapons.Find(w => w.itemKey == "ssg08");
            // The tutorial set is not linked to any world's set, and it uses harbor as its world.
            tutorialSet = Asset<ChallengeMissionSet>("Missions/tutorial/tutorialSet", s =>
            {
                s.uniqueKey = "tutorial";
                s.missionSetName = "tutorial";
                s.missionViewName = "tutorialView";
                s.world = ChallengeMissionSet.World.harbor;
                s.missions.AddRange(tutorialMissions);
            });
            missionScenes.Add("Tutorial");
        }

        /// <summary>
        /// These three fields are overwritten by each Balances call and read by each following
        /// Mission call.
        /// </summary>
        private BalanceEnemy _enemies, _throwers;
        private BalanceGlobal _global;

        /// <summary>The balance assets the next missions share: enemy hp and damage scaled by the world's difficulty.</summary>
        private void Balances(string folder, float difficulty)
        {
            // Both balances take their values from the first level on (_from = 1). Enemies get 100
            // × difficulty hp and 5 × difficulty damage, for example 150 and 7.5 at difficulty
            // 1.5. Throwers get 80 × difficulty hp and no damage entry.
            _enemies = Asset<BalanceEnemy>(folder + "enemies", b =>
            {
                b.CreateInit();
                b.prop_hp.Add(new BalanceProperty { _value = 100f * difficulty, _from = 1 });
                b.prop_damage.Add(new BalanceProperty { _value = 5f * difficulty, _from = 1 });
                MissionSceneBuilder.ShootingBalance(b, difficulty);
            });
            _throwers = Asset<BalanceEnemy>(folder + "throwers", b =>
            {
                b.CreateInit();
                b.prop_hp.Add(new BalanceProperty { _value = 80f * difficulty, _from = 1 });
                MissionSceneBuilder.ShootingBalance(b, difficulty);
            });
            _global = Asset<BalanceGlobal>(folder + "global", b => b.CreateInit());
        }

        /// <summary>
        /// Each mission builds three assets: a kill task at path + "Task", a scene at path +
        /// "Scene", and the mission itself at path.
        /// </summary>
        private ChallengeMission Mission(string path, string scene, string checkpoint, int energy, int xp, int reward, int kills)
        {
            TaskKill task = Asset<TaskKill>(path + "Task", t =>
            {
                t.amount = kills;
                t.header = "kill";
                // The description keeps the "{amount}" placeholder as written here.
                t.description = "Kill {amount} enemies";
                t.finishImmediately = true;
            });
            MissionScene ms = Asset<MissionScene>(path + "Scene", s =>
            {
                // The mission name is the last path segment, for example "primary0" from
                // "Missions/harbor/primary0", which also gives its name and description keys.
                s.missionName = path.Substring(path.LastIndexOf('/') + 1);
                s.localizedNameKey = s.missionName + "Name";
                s.sceneName = scene;
                s.checkpointName = checkpoint;
                s.description = s.missionName + "Desc";
                s.descriptionInMission = s.missionName + "DescInMission";
                s.mainTask = task;
            });
            return Asset<ChallengeMission>(path, m =>
            {
                m.missionScene = ms;
                m.energyRequired = energy;
                m.xpReward = xp;
                m.mainReward = reward;
                // First stars pay half the reward with integer division, so a reward of 150 pays
                // 75. Second stars pay the full reward.
                m.MoneyForFirstStars = reward / 2;
                m.MoneyForSecondStars = reward;
                m.globalBalance = _global;
                Set(m, "enemiesBalance", _enemies);
                Set(m, "throwersBalance", _throwers);
                // For example, xp 10 gives a recommended power of 150, and xp 20 (the third
                // primary mission) gives 200.
                Set(m, "recommendedWeaponPower", 100 + xp * 5);
            });
        }
    }
}
