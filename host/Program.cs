using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
    /// <summary>
    /// The start: does Unity's part. The data folder comes from GAME_DATA_DIR (the engine reads it;
    /// unset, the engine's default stays), the first scene is loaded, frames run on simulated time,
    /// and standard input stands in for the touch screen, one command a line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            System.Console.WriteLine("data folder: " + Application.persistentDataPath);
            Frames.OnMainThread(Scenes.Start);
            Frames.Frame(0f);
            string line;
            while (!EngineLoop.HasQuit && (line = System.Console.ReadLine()) != null)
                Command(line.Trim(), System.Console.Out);
            if (!EngineLoop.HasQuit) Frames.OnMainThread(Application.Quit);
            return 0;
        }

        /// <summary>Runs one command: wait SECONDS, click NAME [N], back, show, quit.</summary>
        public static void Command(string line, TextWriter output)
        {
            if (line.Length == 0 || line.StartsWith("#")) return;
            int sp = line.IndexOf(' ');
            string verb = sp < 0 ? line : line.Substring(0, sp);
            string arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            switch (verb)
            {
                case "wait":
                    float seconds;
                    if (float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                        Frames.Run(seconds);
                    else output.WriteLine("wait: seconds expected");
                    break;
                case "click":
                    // click NAME N: the N-th active object of that name.
                    int last = arg.LastIndexOf(' '), n = 1;
                    string name = last > 0 && int.TryParse(arg.Substring(last + 1), out n) ? arg.Substring(0, last) : arg;
                    if (name == arg) n = 1;
                    bool clicked = false;
                    Frames.OnMainThread(() => clicked = Click(name, n));
                    if (!clicked) output.WriteLine(FindActive(name, n) == null ? "click: no active object named " + arg : "click: " + arg + " has its collider disabled");
                    Frames.Frame(1f / 30f);
                    break;
                case "back":
                    // The device's back key: Escape down for one frame, then up.
                    Frames.OnMainThread(() => EngineLoop.SetKey(KeyCode.Escape, true));
                    Frames.Frame(1f / 30f);
                    Frames.OnMainThread(() => EngineLoop.SetKey(KeyCode.Escape, false));
                    Frames.Frame(1f / 30f);
                    break;
                case "show":
                    output.Write(Show());
                    break;
                case "quit":
                    Frames.OnMainThread(Application.Quit);
                    break;
                default:
                    if (MissionSceneBuilder.Command(verb, arg, output)) break;
                    if (SettingsScene.Command(verb, output)) break;
                    output.WriteLine("commands: wait SECONDS | click NAME [N] | back | show | quit");
                    break;
            }
        }

        /// <summary>NGUI's click on the named active object: its OnClick handlers, as UICamera sends them.</summary>
        public static bool Click(string name, int n = 1)
        {
            GameObject go = FindActive(name, n);
            // NGUI's raycast reaches enabled colliders only: an object whose collider is disabled takes no click.
            Collider collider = go != null ? go.GetComponent<Collider>() : null;
            if (go == null || (collider != null && !collider.enabled)) return false;
            UICamera.Notify(go, "OnClick", null);
            // A uGUI button: the EventSystem's click runs its onClick listeners.
            UnityEngine.UI.Button button = go.GetComponent<UnityEngine.UI.Button>();
            if (button != null && button.interactable && button.enabled)
            {
                try { button.onClick.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return true;
        }

        /// <summary>An active object by name (or path): the active scene's first, then those kept across loads; or the n-th active one of that name.</summary>
        public static GameObject FindActive(string name, int n = 1)
        {
            GameObject go = n == 1 ? GameObject.Find(name) : null;
            if (go != null) return go;
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
                if (t.name == name && t.gameObject.activeInHierarchy && --n == 0) return t.gameObject;
            return null;
        }

        /// <summary>The active scene, its active objects as a tree, every active label's text (NGUI's and uGUI's) and every active bar's value.</summary>
        public static string Show()
        {
            StringBuilder sb = new StringBuilder();
            Scene scene = SceneManager.GetActiveScene();
            sb.Append("scene: ").Append(scene.name).Append('\n');
            List<Component> labels = new List<Component>();
            foreach (GameObject root in scene.GetRootGameObjects()) Tree(root.transform, 1, sb, labels);
            List<GameObject> kept = new List<GameObject>();
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
                if (t.parent == null && t.gameObject.scene != scene && !kept.Contains(t.gameObject)) kept.Add(t.gameObject);
            if (kept.Count > 0)
            {
                sb.Append("kept across loads:\n");
                foreach (GameObject root in kept) Tree(root.transform, 1, sb, labels);
            }
            sb.Append("labels:\n");
            foreach (Component l in labels)
                sb.Append("  ").Append(l.name).Append(": ").Append(l is UILabel ? ((UILabel)l).text : ((UnityEngine.UI.Text)l).text).Append('\n');
            sb.Append("bars:\n");
            foreach (UIProgressBar b in UnityEngine.Object.FindObjectsOfType<UIProgressBar>())
                sb.Append("  ").Append(b.transform.parent != null ? b.transform.parent.name + "/" : "").Append(b.name).Append(": ")
                  .Append(b.value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
            return sb.ToString();
        }

        private static void Tree(Transform t, int depth, StringBuilder sb, List<Component> labels)
        {
            if (!t.gameObject.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(t.name).Append('\n');
            foreach (UILabel l in t.GetComponents<UILabel>()) if (l.enabled) labels.Add(l);
            foreach (UnityEngine.UI.Text l in t.GetComponents<UnityEngine.UI.Text>()) if (l.enabled) labels.Add(l);
            foreach (Transform c in t) Tree(c, depth + 1, sb, labels);
        }
    }
}
