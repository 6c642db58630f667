using System.Collections.Generic;
using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// Settings, localization and local notifications as the scenes hold
    /// them: the LocalizationManager that loads the shipped translations, and in the main menu the
    /// menu music object and a settings panel opened by a toggle button
    /// (sound, music, controls, swipe sensitivity, language, the credits' developer combo); in
    /// missions the gyroscope notice; the host's pause/resume commands.
    /// </summary>
    public static class SettingsScene
    {
        /// <summary>
        /// The device's home button for the host: "pause" sends the game to the background and
        /// "resume" brings it back (OnApplicationPause); each prints the calls the Android plugins got.
        /// </summary>
        public static bool Command(string verb, System.IO.TextWriter output)
        {
            if (verb != "pause" && verb != "resume") return false;
            int before;
            lock (AndroidJavaObject.Recorded) before = AndroidJavaObject.Recorded.Count;
            Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(verb == "pause"));
            lock (AndroidJavaObject.Recorded)
                for (int i = before; i < AndroidJavaObject.Recorded.Count; i++) output.WriteLine("  android: " + AndroidJavaObject.Recorded[i]);
            if (verb == "resume") Frames.Frame(1f / 30f);
            return true;
        }

        /// <summary>The LocalizationManager of a scene: it loads the translations and picks the system language as it wakes.</summary>
        public static GameObject LocalizationRoot()
        {
            GameObject go = Root("LocalizationManager", typeof(UILabel));
            Add<LocalizationManager>(go);
            return go;
        }

        /// <summary>The main menu's part: built under its UI root before the root wakes.</summary>
        public static void Build(Transform uiRoot)
        {
            // The menu music (MusicButton and SoundMuteSettings look it up by this name).
            GameObject music = Obj("MainMenu", uiRoot);
            AudioSource source = Add<AudioSource>(music);
            source.playOnAwake = true;
            source.loop = true;
            Add<SoundMuteSettings>(music);

            LocalizationManager localization = Add<LocalizationManager>(Obj("LocalizationManager", uiRoot, typeof(UILabel)));

            // The settings panel, shown and hidden by a toggle button as NGUI's ToggleActivator does.
            GameObject panel = Obj("SettingsPanel", uiRoot);
            panel.SetActive(false);
            GameObject open = Obj("SettingsButton", uiRoot, typeof(BoxCollider), typeof(UISprite));
            UIToggle toggle = Add<UIToggle>(open);
            ToggleActivator activator = Add<ToggleActivator>(open);
            activator.toggle = toggle;
            activator.target = panel;
            toggle.onChange.Add(new EventDelegate(activator, "OnToggle"));
            Localized("SettingsButtonLabel", open.transform, "settingsTitle");

            Localized("SettingsTitle", panel.transform, "settingsTitle");
            ToggleButton<SoundButton>("SoundButton", panel.transform, "settingsSound");
            ToggleButton<MusicButton>("MusicButton", panel.transform, "settingsMusic");
            Controls(panel.transform);
            Languages(panel.transform, localization);
            Credits(panel.transform);
        }

        /// <summary>
        /// A mission's part: with gyro controls the HUD shows that the gyroscope is on (EnableOnGyro);
        /// tapping the notice switches the camera to the compass (GyroscopeEnabledButton).
        /// </summary>
        public static void BuildMission(GameObject hud)
        {
            if (hud == null) return;
            GameObject notice = Obj("GyroscopeNotice", hud.transform);
            GameObject enabled = Obj("GyroscopeEnabled", notice.transform, typeof(BoxCollider), typeof(UISprite));
            Localized("GyroscopeEnabledLabel", enabled.transform, "settingsGyro");
            Add<GyroscopeEnabledButton>(enabled);
            Add<EnableOnGyro>(notice);
        }

        /// <summary>An on/off button: the game's Toggle with its two icons, and the script that flips it.</summary>
        private static T ToggleButton<T>(string name, Transform parent, string key) where T : MonoBehaviour
        {
            GameObject go = Obj(name, parent, typeof(BoxCollider), typeof(UISprite));
            Toggle t = Add<Toggle>(go);
            t.iconOn = Obj(name + "On", go.transform, typeof(UISprite));
            t.iconOff = Obj(name + "Off", go.transform, typeof(UISprite));
            Localized(name + "Label", go.transform, key);
            return Add<T>(go);
        }

        /// <summary>A radio button half: a sprite with a collider (the off one is clicked to choose it).</summary>
        private static GameObject Radio(string name, Transform parent, string key)
        {
            GameObject go = Obj(name, parent, typeof(BoxCollider), typeof(UISprite));
            Localized(name + "Label", go.transform, key);
            return go;
        }

        private static void Controls(Transform panel)
        {
            Localized("ControlsTitle", panel, "settingsControls");
            GameObject controls = Obj("Controls", panel);
            GameObject sensitivity = Obj("SensitivityGroup", panel, typeof(UIWidget));
            Localized("SensitivityTitle", sensitivity.transform, "settingsSensitivity");

            // The gyro/swipe switch; the sensitivity group is only usable with swipe.
            ControlsSwitcher switcher = Add<ControlsSwitcher>(controls);
            switcher.gyroBtnOn = Radio("GyroOn", controls.transform, "settingsGyro");
            switcher.gyroBtnOff = Radio("GyroOff", controls.transform, "settingsGyro");
            switcher.swipeBtnOn = Radio("SwipeOn", controls.transform, "settingsSwipe");
            switcher.swipeBtnOff = Radio("SwipeOff", controls.transform, "settingsSwipe");
            switcher.sensivityGroup = sensitivity;
            switcher.fadeOnGyroUnavailable = new List<UIWidget>
            {
                switcher.gyroBtnOn.GetComponent<UIWidget>(), switcher.gyroBtnOff.GetComponent<UIWidget>(),
            };

            // Three presets...
            SwipeSensivitySwitcher presets = Add<SwipeSensivitySwitcher>(Obj("SensitivityPresets", sensitivity.transform));
            presets.lowBtnOn = Radio("LowOn", presets.transform, "settingsLow");
            presets.lowBtnOff = Radio("LowOff", presets.transform, "settingsLow");
            presets.normalBtnOn = Radio("NormalOn", presets.transform, "settingsNormal");
            presets.normalBtnOff = Radio("NormalOff", presets.transform, "settingsNormal");
            presets.highBtnOn = Radio("HighOn", presets.transform, "settingsHigh");
            presets.highBtnOff = Radio("HighOff", presets.transform, "settingsHigh");

            // ...and the step buttons with the value shown in percent.
            GameObject value = Obj("SensitivityValue", sensitivity.transform, typeof(UILabel));
            UIText text = Add<UIText>(value);
            ChangeSwipeSensitivity up = Add<ChangeSwipeSensitivity>(Obj("SensitivityUp", sensitivity.transform, typeof(BoxCollider), typeof(UISprite)));
            up.textToChange = text;
            up.changeValue = 0.05f;
            ChangeSwipeSensitivity down = Add<ChangeSwipeSensitivity>(Obj("SensitivityDown", sensitivity.transform, typeof(BoxCollider), typeof(UISprite)));
            down.textToChange = text;
            down.changeValue = -0.05f;
        }

        /// <summary>One button per language, each calling the LocalizationManager's own switch.</summary>
        private static void Languages(Transform panel, LocalizationManager manager)
        {
            Localized("LanguageTitle", panel, "settingsLanguage");
            string[] languages = { "English", "Polish", "French", "Spanish", "Portuguese", "Russian", "Thai" };
            foreach (string language in languages)
            {
                GameObject go = Obj("Language" + language, panel, typeof(BoxCollider), typeof(UISprite));
                Label(go.name + "Label", go.transform, language);
                Add<UIButton>(go).onClick.Add(new EventDelegate(manager, "Set" + language));
            }
        }

        /// <summary>The credits' three logos: tapped in the right order they unlock the developer options.</summary>
        private static void Credits(Transform panel)
        {
            GameObject credits = Obj("Credits", panel);
            DeveloperOptions options = Add<DeveloperOptions>(credits);
            options.galnoviaButton = Add<UIButtonDelegate>(Obj("CreditGalnovia", credits.transform, typeof(BoxCollider), typeof(UISprite)));
            options.diveButton = Add<UIButtonDelegate>(Obj("CreditDive", credits.transform, typeof(BoxCollider), typeof(UISprite)));
            options.factoryButton = Add<UIButtonDelegate>(Obj("CreditFactory", credits.transform, typeof(BoxCollider), typeof(UISprite)));
        }
    }
}
