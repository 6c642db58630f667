using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The shooting range (job 14) in the main menu: the defined range maps (assets of
    /// AllChallengeMissions, each played as its own mission in the Harbor scene), a UIMap node
    /// "shootingRange" holding PlayShootingRangeScreen with its panels, buttons, labels and the daily
    /// and weekly leaderboard views (rows from a registered score-view prefab), and the main screen's
    /// button that opens it.
    /// </summary>
    public static class ShootingRangeScene
    {
        public const string Node = "shootingRange";
        public const string OpenButton = "ShootingRangeButton";
        public static readonly string[] MapIds = { "range_docks", "range_yard", "range_roof" };

        public static void Build(Transform uiRoot, UIMap map)
        {
            Maps();
            UINode node = Scenes.Node(map.transform, Node);
            node.hideParent = true;
            node.trackHistory = true;
            Transform main = map.transform.Find(UIMapScreens.mainScreen.ToString());
            Scenes.Button<UIMapButton>(main.GetComponent<UINode>().view.transform, OpenButton, "SHOOTING RANGE", b => Set(b, "viewName", Node));

            GameObject view = node.view;
            PlayShootingRangeScreen screen = Add<PlayShootingRangeScreen>(view);
            foreach (FieldInfo f in typeof(PlayShootingRangeScreen).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType == typeof(AlphaIntro))
                {
                    GameObject panel = Obj(f.Name, view.transform);
                    Add<UIWidget>(panel);
                    f.SetValue(screen, Add<AlphaIntro>(panel));
                }
                else if (f.FieldType == typeof(UIButtonDelegate))
                {
                    GameObject button = Obj(f.Name, view.transform);
                    Add<UISprite>(button);
                    f.SetValue(screen, Add<UIButtonDelegate>(button));
                }
                else if (f.FieldType == typeof(ShootingRangeLeaderboardView))
                    f.SetValue(screen, Leaderboard(view.transform, f.Name));
            }
            Widgets(screen);
            Scenes.Button<UIMapBackButton>(view.transform, "ShootingRangeBackButton", "BACK", null);
        }

        /// <summary>The range maps, defined once per start (PersistentAssets hands out the same list).</summary>
        private static void Maps()
        {
            AllChallengeMissions all = Scenes.Data.worlds;
            if (all.ShootingRangeMissions.Count > 0) return;
            ChallengeMissionSet harbor = all.missionSets[0];
            ChallengeMission model = harbor.missions[0];
            for (int i = 0; i < MapIds.Length; i++)
            {
                string id = MapIds[i];
                ShootingRangeMissionScene.ShootingRangeMissionType type = i == 1
                    ? ShootingRangeMissionScene.ShootingRangeMissionType.byTime
                    : ShootingRangeMissionScene.ShootingRangeMissionType.byPoints;
                ChallengeMission mission = Asset<ChallengeMission>("Missions/shootingRange/" + id, m =>
                {
                    m.missionScene = model.missionScene;
                    m.missionSet = harbor;
                    m.energyRequired = 0;
                    m.globalBalance = model.globalBalance;
                    Set(m, "enemiesBalance", model.EnemiesBalance);
                    Set(m, "throwersBalance", model.ThrowersBalance);
                });
                all.ShootingRangeMissions.Add(Asset<ShootingRangeMissionScene>("Missions/shootingRange/" + id + "Scene", s =>
                {
                    s.id = id;
                    s.mission = mission;
                    s.set = harbor;
                    s.sceneName = model.missionScene.sceneName;
                    s.checkpointName = id;
                    s.missionName = id;
                    s.localizedNameKey = id + "Name";
                    s.missionSpriteName = id + "_icon";
                    s.missionType = type;
                }));
            }
        }

        private static ShootingRangeLeaderboardView Leaderboard(Transform parent, string name)
        {
            GameObject go = Obj(name, parent);
            ShootingRangeLeaderboardView view = Add<ShootingRangeLeaderboardView>(go);
            view.content = Add<UIGrid>(Obj("content", go.transform));
            view.scrollview = Add<UIScrollView>(Obj("scrollview", go.transform));
            view.loadingCircle = Obj("loadingCircle", view.content.transform);
            view.scoreViewPrefab = ScoreRowPrefab();
            return view;
        }

        /// <summary>A leaderboard row: place, name, score and rank labels, rank and weapon icons.</summary>
        private static GameObject ScoreRowPrefab()
        {
            const string path = "UI/ShootingRangeScoreRow";
            GameObject row = Resources.Load<GameObject>(path);
            if (row != null && row.GetComponent<ShootingRangeLeaderboardScoreView>() != null) return row;
            row = new GameObject("ShootingRangeScoreRow");
            EngineLoop.RegisterAsset(path, row);
            ShootingRangeLeaderboardScoreView v = Add<ShootingRangeLeaderboardScoreView>(row);
            v.placeLabel = Add<UILabel>(Obj("placeLabel", row.transform));
            v.nameLabel = Add<UILabel>(Obj("nameLabel", row.transform));
            v.scoreLabel = Add<UILabel>(Obj("scoreLabel", row.transform));
            v.rankLevelLabel = Add<UILabel>(Obj("rankLevelLabel", row.transform));
            v.rankIcon = Add<UITexture>(Obj("rankIcon", row.transform));
            v.weaponIcon = Add<UITexture>(Obj("weaponIcon", row.transform));
            v.background = Add<UISprite>(Obj("background", row.transform));
            return row;
        }
    }
}
