using System.Collections.Generic;
using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The tutorial mission's part, as its scene holds it: the start button that sends
    /// "StartTutorial" (NGUI's UIButtonEvt), the enemies' paths start with an event command that
    /// tells TutorialManager an enemy is on the scene (the tutorial's first enemy's path waits for
    /// START before it), the head the camera locks on to
    /// ("TutorialEnemyHead"), and the holder of the tutorial's shared objects.
    /// </summary>
    public static class TutorialScene
    {
        public const string StartButton = "StartTutorialButton";

        public static void Build(string scene, GameObject uiRoot)
        {
            if (scene != "Tutorial" || uiRoot == null) return;
            GameObject start = Obj(StartButton, uiRoot.transform, typeof(BoxCollider), typeof(UISprite));
            Localized("StartTutorialLabel", start.transform, "tutorialStart");
            Add<UIButtonEvt>(start).eventName = "StartTutorial";

            Hints(uiRoot.transform);

            GameObject level = MissionSceneBuilder.Level;
            if (level == null) return;
            // The barrel whose explosion ends the tutorial's fight, two levels down its prefab's
            // root (ObjectExplosion destroys that root once the barrel has flown).
            GameObject barrel = Obj("Barrel", Obj("BarrelModel", Obj("ExplodingBarrel", level.transform).transform).transform, typeof(AudioSource));
            barrel.tag = "Exploding Object";
            barrel.transform.position = new Vector3(1.5f, 0.6f, 14f);
            barrel.AddComponent<BoxCollider>().size = new Vector3(0.8f, 1.2f, 0.8f);
            Obj("BarrelExplosionFx", barrel.transform, typeof(ParticleSystem));
            Add<ObjectExplosion>(barrel);
            Add<SharedObjectsTutorialReferences>(Obj("TutorialReferences", level.transform));
            foreach (EnemyPath path in level.GetComponentsInChildren<EnemyPath>(true))
            {
                if (path._points == null || path._points.Count == 0 || path._points[0].command == null) continue;
                EnemyCommandCustom first = path._points[0].command;
                EnemyCommandEvent onScene = Asset<EnemyCommandEvent>("", e => e.eventName = "TutorialEnemyOnScene");
                first._commands = new List<EnemyCommand>(first._commands);
                first._commands.Insert(0, onScene);
                if (path.name == "PathWest")
                {
                    // Where the first tutorial enemy stops: its head at a soldier's height.
                    WayPoint stop = path._points[path._points.Count - 1];
                    Obj("TutorialEnemyHead", level.transform).transform.position = stop.Position + new Vector3(0f, 1.7f, 0f);
                }
            }
            // The tutorial's enemy, the first wave's soldier on the west path, comes on only at START:
            // its own copy of that path (the second wave's soldier walks the west one) first waits for "StartTutorial".
            Spawn tutorialEnemy = level.GetComponentInChildren<PlayerPath>(true)._points[0].enemyWave.spawns.Find(s => s.path.name == "PathWest");
            EnemyPath west = tutorialEnemy.path.GetComponent<EnemyPath>();
            EnemyPath own = Add<EnemyPath>(Obj("PathTutorialEnemy", level.transform));
            own._points = west._points.ConvertAll(p => Asset<WayPoint>("", w => { w.container = own; w.position = p.position; w.command = p.command; }));
            own._points[0].command = Asset<EnemyCommandCustom>("", c => c._commands = new List<EnemyCommand>(west._points[0].command._commands));
            own._points[0].command._commands.Insert(0, Asset<EnemyCommandWaitForEvent>("", e => e.eventName = "StartTutorial"));
            tutorialEnemy.path = own.gameObject;
        }

        /// <summary>The tutorial's hints, shown and hidden on its events (EnableOnEvent, as the scene wires them).</summary>
        private static void Hints(Transform uiRoot)
        {
            GameObject hints = Obj("TutorialHints", uiRoot);
            GameObject tap = Obj("TapToShootHint", hints.transform);
            Localized("TapToShootLabel", tap.transform, "tutorialTapToShoot");
            tap.SetActive(false);
            GameObject aim = Obj("AimingHint", hints.transform);
            Localized("AimingLabel", aim.transform, "tutorialSwipeToAim");
            aim.SetActive(false);
            OnEvent(hints, tap, "TutorialShowTapToShootEvent", true);
            OnEvent(hints, tap, "TutorialShowTapToShootNoFadeEvent", true);
            OnEvent(hints, tap, "TutorialHideTapToShootEvent", false);
            OnEvent(hints, aim, "TutorialShowAimingTutorialEvent", true);
            OnEvent(hints, aim, "TutorialHideAimingTutorialEvent", false);
        }

        private static void OnEvent(GameObject holder, GameObject target, string eventName, bool enable)
        {
            EnableOnEvent e = Add<EnableOnEvent>(holder);
            e.target = target;
            e.eventName = eventName;
            e.enable = enable;
        }
    }
}
