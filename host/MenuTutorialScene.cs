using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The menu part of the tutorial as the main menu holds it: the step highlighter
    /// MenuTutorialStep (blocker, hider, the clicker over the highlighted button, the fade, the
    /// red circle) and, in the arsenal, the UpgradesTooltipsManager that shows its steps on the
    /// arsenal's upgrade, skip and play buttons until the tutorial is finished.
    /// Built after the arsenal (it points at the arsenal's buttons).
    /// </summary>
    public static class MenuTutorialScene
    {
        public static void Build(Transform uiRoot)
        {
            GameObject go = Obj("MenuTutorialStep", uiRoot);
            MenuTutorialStep step = Add<MenuTutorialStep>(go);
            step.blocker = Obj("Blocker", go.transform, typeof(BoxCollider));
            step.hider = Obj("Hider", go.transform, typeof(BoxCollider), typeof(UIButtonDelegate));
            step.clicker = Obj("TutorialClicker", go.transform, typeof(UIWidget));
            step.clickerWidget = step.clicker.GetComponent<UIWidget>();
            step.fade = Obj("Fade", go.transform, typeof(UITexture), typeof(FadeWithRectHole)).GetComponent<FadeWithRectHole>();
            step.redCircle = Obj("RedCircle", go.transform, typeof(UISprite));
            Camera camera = uiRoot.GetComponentInChildren<Camera>(true);
            step.positioningCamera = camera;
            foreach (Transform child in go.transform) child.gameObject.SetActive(false);

            Transform arsenal = Find(uiRoot, "MainArsenalPanel");
            if (arsenal == null) return;
            UpgradesTooltipsManager tooltips = Add<UpgradesTooltipsManager>(Obj("UpgradesTooltipsManager", arsenal));
            Set(tooltips, "_UpgradeButton", Find(uiRoot, "MainButton").gameObject);
            Set(tooltips, "_SkipButton", Find(uiRoot, "SkipNowForEaglesButton").gameObject);
            Set(tooltips, "_FreeSkipButton", Find(uiRoot, "SkipNowForFreeButton").gameObject);
            Set(tooltips, "_PlayButton", Find(uiRoot, "ArsenalPlayButton").gameObject);
            Set(tooltips, "_Arsenal", arsenal.gameObject);
        }

        /// <summary>A descendant by name, inactive ones included.</summary>
        private static Transform Find(Transform parent, string name)
        {
            foreach (Transform t in parent.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }
    }
}
