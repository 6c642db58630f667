using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The weapon preview as a mission scene holds it: the weapon trial's briefing draws its
    /// weapon through GunPrefabLoaderToMenuScript.instance, and the menu's loader is gone with the
    /// menu, so the mission's UI holds a loader of its own (its container prefabs, the screenshot
    /// maker with its camera, the glow) and the weapons' models of their bundles.
    /// </summary>
    public static class WeaponPreviewScene
    {
        public static void BuildMission(GameObject uiRoot)
        {
            if (uiRoot == null) return;
            GameObject container = new GameObject("ContainerForWeapon");
            EngineLoop.RegisterAsset("Mission/ContainerForWeapon", container);
            Obj("Weapon", container.transform);
            Obj("ShadowParent", container.transform);
            Add<WeaponContainerScript>(container);
            GameObject loading = new GameObject("GunLoaderIcon");
            EngineLoop.RegisterAsset("Mission/GunLoaderIcon", loading);
            Add<UISprite>(loading);
            GameObject screen = new GameObject("ContainerForWeaponScreen");
            EngineLoop.RegisterAsset("Mission/ContainerForWeaponScreen", screen);
            Add<UITexture>(screen);

            GameObject go = Obj("WeaponPreview", uiRoot.transform);
            GunPrefabLoaderToMenuScript loader = Add<GunPrefabLoaderToMenuScript>(go);
            loader.ContainerForWeaponPrefab = container;
            loader.GunLoaderPrefab = loading;
            loader.ContainerForWeaponScreen = screen;
            Set(loader, "_parentForWeaponToScreen", Obj("WeaponToScreenParent", go.transform).transform);
            Set(Add<GlowRenderer>(go), "blurShader", Shader.Find("Hidden/GlowBlur"));
            Set(Add<WeaponToScreen>(go), "_SecondCamera", Obj("WeaponCamera", go.transform, typeof(Camera)).GetComponent<Camera>());
            ArsenalScene.WeaponModels();
        }
    }
}
