// Stand-in for the Unity engine (UnityEngine): Shader, found by name; property ids and global values kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();

        Shader() { }

        /// <summary>
        /// Always true here. Unity reports whether the shader can run on the current graphics
        /// hardware.
        /// </summary>
        public bool isSupported { get { return true; } }
        /// <summary>
        /// Settable here and starting at 2000. Unity's Shader.renderQueue is read-only and comes
        /// from the shader itself.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        // Any shader name resolves: shaders are built into the player, there are none to miss here.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Shaders)
            {
                Shader s;
                if (!s_Shaders.TryGetValue(name, out s) || !s)
                {
                    s = new Shader();
                    s.name = name;
                    s_Shaders[name] = s;
                }
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            if (name == null) name = "";
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Ids.Count + 1;
                    s_Ids[name] = id;
                }
                return id;
            }
        }

        public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { lock (s_Globals) s_Globals[nameID] = value; }
        public static float GetGlobalFloat(string name)
        {
            object v;
            lock (s_Globals) return s_Globals.TryGetValue(PropertyToID(name), out v) && v is float ? (float)v : 0f;
        }
        public static void SetGlobalColor(string name, Color value) { SetGlobalColor(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { lock (s_Globals) s_Globals[nameID] = value; }
        public static Color GetGlobalColor(string name)
        {
            object v;
            lock (s_Globals) return s_Globals.TryGetValue(PropertyToID(name), out v) && v is Color ? (Color)v : new Color(0f, 0f, 0f, 0f);
        }
    }
}
