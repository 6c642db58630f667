// Stand-in for the Unity engine (UnityEngine): Resources (host-registered assets, text files from src/Resources, blank placeholders) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private string m_Text;
        private byte[] m_Bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
            m_Bytes = Encoding.UTF8.GetBytes(m_Text);
        }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes ?? new byte[0];
            string t = Encoding.UTF8.GetString(m_Bytes);
            if (t.Length > 0 && t[0] == '\uFEFF') t = t.Substring(1);
            m_Text = t;
        }

        public string text { get { return m_Text; } }
        public byte[] bytes { get { return m_Bytes; } }

        public override string ToString() { return m_Text; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static string s_Root;
        private static bool s_RootSearched;

        internal static void ResetAll()
        {
            foreach (Object o in s_Loaded.Values)
                if ((object)o != null && !o.m_Destroyed) EngineLoop.DestroyNow(o);
            s_Loaded.Clear();
            s_Root = null;
            s_RootSearched = false;
        }

        /// <summary>GAME_RESOURCES_DIR, else the first src/Resources found walking up from the app's folder.</summary>
        private static string Root
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
                if (!string.IsNullOrEmpty(env)) return env;
                if (!s_RootSearched)
                {
                    s_RootSearched = true;
                    DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
                    while (d != null)
                    {
                        string c = Path.Combine(d.FullName, "src", "Resources");
                        if (Directory.Exists(c)) { s_Root = c; break; }
                        d = d.Parent;
                    }
                }
                return s_Root;
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            Object reg = EngineLoop.LookupAsset(path);
            if ((object)reg != null && !reg.m_Destroyed)
            {
                if (type.IsInstanceOfType(reg)) return reg;
                GameObject rgo = reg as GameObject;
                if ((object)rgo != null && typeof(Component).IsAssignableFrom(type))
                {
                    Component c = rgo.GetComponent(type);
                    if (c != null) return c;
                }
            }
            string norm = EngineLoop.NormalizeAssetPath(path);
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                TextAsset ta = LoadText(norm);
                if ((object)ta != null) return ta;
            }
            // Unity returns null for a path with no asset. Here Placeholder builds a blank object
            // of the asked type instead, so a missing asset still loads for most concrete types.
            return Placeholder(norm, type);
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset is loaded at once and the request is complete before it is returned,
            // whereas in Unity the load may finish on a later frame.
            ResourceRequest r = new ResourceRequest();
            r.m_Asset = Load(path, type);
            r.Complete();
            return r;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            T[] r = new T[all.Length];
            for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
            return r;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            List<Object> list = new List<Object>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, Object> kv in EngineLoop.AssetsUnder(path ?? ""))
            {
                Object a = kv.Value;
                if ((object)a == null || a.m_Destroyed) continue;
                if (type.IsInstanceOfType(a)) { list.Add(a); seen.Add(kv.Key); }
                else if (a is GameObject && typeof(Component).IsAssignableFrom(type))
                {
                    Component c = ((GameObject)a).GetComponent(type);
                    if (c != null) { list.Add(c); seen.Add(kv.Key); }
                }
            }
            if (type.IsAssignableFrom(typeof(TextAsset)) && Root != null)
            {
                string folder = EngineLoop.NormalizeAssetPath(path ?? "").TrimEnd('/');
                string dir = Path.Combine(Root, folder.Replace('/', Path.DirectorySeparatorChar));
                if (Directory.Exists(dir))
                {
                    List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                    files.Sort(StringComparer.Ordinal);
                    foreach (string f in files)
                    {
                        if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                        string rel = Path.GetRelativePath(Root, f).Replace(Path.DirectorySeparatorChar, '/');
                        string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                        if (seen.Contains(key)) continue;
                        TextAsset ta = LoadText(key);
                        if ((object)ta != null) { list.Add(ta); seen.Add(key); }
                    }
                }
            }
            return list.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is freed and the operation is complete at once; Unity unloads unreferenced
            // assets and may finish on a later frame.
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        /// <summary>
        /// The body is empty, so the asset stays loaded and stays cached in s_Loaded, unlike Unity,
        /// which frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        private static TextAsset LoadText(string norm)
        {
            Object cached;
            string key = "text:" + norm;
            if (s_Loaded.TryGetValue(key, out cached)) return cached as TextAsset;
            string root = Root;
            if (root == null) return null;
            string rel = norm.Replace('/', Path.DirectorySeparatorChar);
            string dir = Path.GetDirectoryName(Path.Combine(root, rel));
            string file = Path.GetFileName(rel);
            if (string.IsNullOrEmpty(file) || !Directory.Exists(dir)) return null;
            string found = null;
            foreach (string f in Directory.GetFiles(dir))
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                string stem = Path.GetFileNameWithoutExtension(f);
                if (stem == file) { found = f; break; }
                if (found == null && string.Equals(stem, file, StringComparison.OrdinalIgnoreCase)) found = f;
            }
            if (found == null) return null;
            TextAsset ta = new TextAsset(Path.GetFileNameWithoutExtension(found), File.ReadAllBytes(found));
            s_Loaded[key] = ta;
            return ta;
        }

        /// <summary>Parameterless constructor if any, else the shortest constructor with small default arguments.</summary>
        private static Object MakeBlank(Type type)
        {
            if (type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return (Object)Activator.CreateInstance(type, true);
            System.Reflection.ConstructorInfo[] ctors = type.GetConstructors();
            Array.Sort(ctors, (a, b) => a.GetParameters().Length.CompareTo(b.GetParameters().Length));
            foreach (System.Reflection.ConstructorInfo ci in ctors)
            {
                System.Reflection.ParameterInfo[] ps = ci.GetParameters();
                object[] args = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                {
                    Type pt = ps[i].ParameterType;
                    if (pt == typeof(int)) args[i] = 2;
                    else if (pt == typeof(string)) args[i] = "";
                    else if (pt.IsValueType) args[i] = Activator.CreateInstance(pt);
                    else args[i] = null;
                }
                try { return (Object)ci.Invoke(args); }
                catch (Exception) { }
            }
            return null;
        }

        /// <summary>A blank object of the asked type named after the asset (no art is made). Untyped loads,
        /// text and abstract types get null, as nothing can be made up for them.</summary>
        private static Object Placeholder(string norm, Type type)
        {
            if (type == typeof(Object) || type == typeof(TextAsset) || type.IsAbstract || type.IsInterface) return null;
            string key = "ph:" + type.FullName + ":" + norm;
            Object cached;
            if (s_Loaded.TryGetValue(key, out cached) && (object)cached != null && !cached.m_Destroyed) return cached;
            string name = norm;
            int slash = name.LastIndexOf('/');
            if (slash >= 0) name = name.Substring(slash + 1);
            Object made = null;
            try
            {
                if (type == typeof(GameObject))
                {
                    GameObject go = new GameObject(name, true, true);
                    made = go;
                }
                else if (typeof(Component).IsAssignableFrom(type))
                {
                    GameObject go = new GameObject(name, true, true);
                    made = go.AddComponent(type);
                }
                else if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    made = ScriptableObject.CreateInstance(type);
                    if ((object)made != null) made.name = name;
                }
                else
                {
                    made = MakeBlank(type == typeof(Texture) ? typeof(Texture2D) : type);
                    if ((object)made != null) made.name = name;
                }
            }
            catch (Exception)
            {
                made = null;
            }
            if ((object)made != null) s_Loaded[key] = made;
            return made;
        }
    }
}
