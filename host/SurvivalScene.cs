using System.Collections.Generic;
using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// Survival in a mission scene loaded for a survival mission: more enemies keep coming
    /// in the last wave (up to the survival count and beyond), a coin burst where an enemy is killed
    /// (SurvivalCoinEmitter) and the HUD's coin counter of the survival task (SurvivalTaskProgress).
    /// </summary>
    public static class SurvivalScene
    {
        /// <summary>Soldiers added to the last wave, a second apart, on the two lanes.</summary>
        public const int ExtraSoldiers = 20;
        public const string ProgressLabel = "SurvivalProgress";

        public static void BuildMission(GameObject level)
        {
            ChallengeMission mission = ChallengeBalance.instance.currentMission;
            if (mission == null || mission.missionType != ChallengeMission.Type.survival) return;

            // The waves of the level's path: the last one gets the survival's stream of soldiers.
            PlayerPath path = MissionSceneBuilder.Level.GetComponentInChildren<PlayerPath>(true);
            EnemyWave last = null;
            foreach (PlayerPoint point in path._points) if (point.enemyWave != null) last = point.enemyWave;
            GameObject[] lanes = { MissionSceneBuilder.Level.transform.Find("PathWest").gameObject, MissionSceneBuilder.Level.transform.Find("PathEast").gameObject };
            for (int i = 0; i < ExtraSoldiers; i++)
            {
                Spawn s = Spawn.InstantiateNew();
                s.prefab = MissionSceneBuilder.SoldierPrefab;
                s.path = lanes[i % 2];
                s.spawnType = SpawnType.Enemy;
                s.spawnDelay = 1f + i;
                last.spawns.Add(s);
            }

            GameObject coins = new GameObject("SurvivalCoins");
            EngineLoop.RegisterAsset("Mission/SurvivalCoins", coins);
            Add<ParticleSystem>(coins);
            GameObject emitterGo = Root("SurvivalCoinEmitter");
            SurvivalCoinEmitter emitter = Add<SurvivalCoinEmitter>(emitterGo);
            emitter.coinEmitterPrefab = coins;
            emitter.offset = new Vector3(0f, 1f, 0f);

            GameObject label = Obj(ProgressLabel, MissionSceneBuilder.Hud.transform);
            Add<UILabel>(label);
            Add<SurvivalTaskProgress>(label).taskProgress = Add<UIText>(label);
            Activate(emitterGo);
        }
    }
}
