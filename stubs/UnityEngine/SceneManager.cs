// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes, SceneManager loading and its events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle { get { return m_Handle; } }

        private SceneManager.SceneData Data { get { return SceneManager.Get(m_Handle); } }

        public string name { get { SceneManager.SceneData d = Data; return d != null ? d.name : null; } }
        /// <summary>
        /// The path is built from the name inside a fixed folder. Unity returns the scene asset's
        /// real path.
        /// </summary>
        public string path { get { SceneManager.SceneData d = Data; return d != null ? "Assets/Scenes/" + d.name + ".unity" : null; } }
        public int buildIndex { get { SceneManager.SceneData d = Data; return d != null ? d.buildIndex : -1; } }
        public bool isLoaded { get { SceneManager.SceneData d = Data; return d != null && d.loaded; } }
        public bool isDirty { get { return false; } }
        public int rootCount { get { return EngineLoop.RootsOfScene(m_Handle).Count; } }

        public bool IsValid() { return Data != null; }

        public GameObject[] GetRootGameObjects() { return EngineLoop.RootsOfScene(m_Handle).ToArray(); }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(EngineLoop.RootsOfScene(m_Handle));
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int handle;
            public string name;
            public int buildIndex;
            public bool loaded;
        }

        private sealed class PendingLoad
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation op;
        }

        internal const int DontDestroyOnLoadHandle = -1;
        private static readonly List<SceneData> s_Scenes = new List<SceneData>();
        private static readonly List<string> s_BuildOrder = new List<string>();
        private static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        private static int s_NextHandle = 2;
        private static int s_ActiveHandle;
        private static int s_LoadingHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { ResetAll(); }

        internal static void ResetAll()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_BuildOrder.Clear();
            s_NextHandle = 2;
            s_Scenes.Add(new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true });
            // The starting scene here has an empty name and build index -1. In a Unity player, the
            // scene running at startup is the one at build index 0, with its own name.
            s_Scenes.Add(new SceneData { handle = 1, name = "", buildIndex = -1, loaded = true });
            s_ActiveHandle = 1;
            s_LoadingHandle = 0;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        /// <summary>Scene that new GameObjects go to: the scene being loaded while its sceneLoaded runs, else the active one.</summary>
        internal static int ActiveHandle { get { return s_LoadingHandle != 0 ? s_LoadingHandle : s_ActiveHandle; } }

        internal static SceneData Get(int handle)
        {
            foreach (SceneData d in s_Scenes) if (d.handle == handle) return d;
            return null;
        }

        public static int sceneCount
        {
            get
            {
                int n = 0;
                foreach (SceneData d in s_Scenes) if (d.loaded && d.handle != DontDestroyOnLoadHandle) n++;
                return n;
            }
        }

        /// <summary>Scenes get their build index in the order they are first loaded.</summary>
        public static int sceneCountInBuildSettings { get { return s_BuildOrder.Count; } }

        public static Scene GetActiveScene() { return new Scene(s_ActiveHandle); }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = Get(scene.handle);
            if (d == null || !d.loaded || d.handle == DontDestroyOnLoadHandle) return false;
            if (d.handle == s_ActiveHandle) return true;
            Scene prev = GetActiveScene();
            s_ActiveHandle = d.handle;
            RaiseActiveChanged(prev, scene);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            int n = 0;
            foreach (SceneData d in s_Scenes)
            {
                if (!d.loaded || d.handle == DontDestroyOnLoadHandle) continue;
                if (n++ == index) return new Scene(d.handle);
            }
            throw new ArgumentException("Index out of range");
        }

        public static Scene GetSceneByName(string name)
        {
            // Only an exact name match counts here. Unity also accepts the scene's path or the
            // last part of its Build Settings name.
            foreach (SceneData d in s_Scenes)
                if (d.loaded && d.handle != DontDestroyOnLoadHandle && d.name == name) return new Scene(d.handle);
            return new Scene(0);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneData d in s_Scenes)
                if (d.loaded && d.handle != DontDestroyOnLoadHandle && d.buildIndex == buildIndex) return new Scene(d.handle);
            return new Scene(0);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // Any name is accepted and becomes a new scene with the next free build index. Unity
            // refuses a scene that is not in Build Settings and logs an error.
            Queue(sceneName, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            string name = NameForIndex(sceneBuildIndex);
            if (name == null) { Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded."); return; }
            Queue(name, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Queue(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            string name = NameForIndex(sceneBuildIndex);
            if (name == null) { Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded."); return null; }
            return Queue(name, mode);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData d = Get(scene.handle);
            if (d == null || !d.loaded || d.handle == DontDestroyOnLoadHandle || sceneCount <= 1) return null;
            Unload(d);
            if (d.handle == s_ActiveHandle)
            {
                Scene prev = new Scene(d.handle);
                foreach (SceneData o in s_Scenes)
                    if (o.loaded && o.handle != DontDestroyOnLoadHandle) { s_ActiveHandle = o.handle; break; }
                RaiseActiveChanged(prev, GetActiveScene());
            }
            AsyncOperation op = new AsyncOperation();
            // By the time this returns, the scene is unloaded and its sceneUnloaded handlers have
            // run, so the operation comes back already finished. Unity finishes unloading in a
            // later frame.
            op.Complete();
            return op;
        }

        [Obsolete("use UnloadSceneAsync")]
        public static bool UnloadScene(string sceneName) { return UnloadSceneAsync(sceneName) != null; }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || go.transform.parent != null) return;
            SceneData d = Get(scene.handle);
            if (d == null || !d.loaded) return;
            go.MoveToScene(d.handle);
        }

        private static string NameForIndex(int index)
        {
            return index >= 0 && index < s_BuildOrder.Count ? s_BuildOrder[index] : null;
        }

        private static int IndexForName(string name)
        {
            int i = s_BuildOrder.IndexOf(name);
            if (i < 0) { s_BuildOrder.Add(name); i = s_BuildOrder.Count - 1; }
            return i;
        }

        private static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            s_Pending.Add(new PendingLoad { name = name, mode = mode, op = op });
            return op;
        }

        /// <summary>Called by EngineLoop at the start of a frame: the loads asked for since the last frame happen now.</summary>
        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                PendingLoad p = s_Pending[0];
                if (!p.op.allowSceneActivation)
                {
                    p.op.SetProgress(0.9f);
                    return;
                }
                s_Pending.RemoveAt(0);
                DoLoad(p.name, p.mode);
                p.op.Complete();
            }
        }

        private static void Unload(SceneData d)
        {
            foreach (GameObject go in EngineLoop.RootsOfScene(d.handle)) EngineLoop.DestroyNow(go);
            d.loaded = false;
            UnityAction<Scene> h = sceneUnloaded;
            if (h != null)
                foreach (Delegate x in h.GetInvocationList())
                {
                    try { ((UnityAction<Scene>)x)(new Scene(d.handle)); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        private static void DoLoad(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData d in s_Scenes.ToArray())
                    if (d.loaded && d.handle != DontDestroyOnLoadHandle) Unload(d);
            s_Scenes.RemoveAll(d => !d.loaded);

            SceneData nd = new SceneData { handle = s_NextHandle++, name = name, buildIndex = IndexForName(name), loaded = true };
            s_Scenes.Add(nd);
            Scene scene = new Scene(nd.handle);
            if (mode == LoadSceneMode.Single)
            {
                Scene prev = GetActiveScene();
                s_ActiveHandle = nd.handle;
                Time.s_LevelLoadTime = Time.s_Time;
                RaiseActiveChanged(prev, scene);
            }

            int prevLoading = s_LoadingHandle;
            s_LoadingHandle = nd.handle;
            try
            {
                UnityAction<Scene, LoadSceneMode> h = sceneLoaded;
                if (h != null)
                    foreach (Delegate x in h.GetInvocationList())
                    {
                        try { ((UnityAction<Scene, LoadSceneMode>)x)(scene, mode); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
            }
            finally { s_LoadingHandle = prevLoading; }

            EngineLoop.CallOnAllActive("OnLevelWasLoaded", nd.buildIndex);
        }

        private static void RaiseActiveChanged(Scene prev, Scene next)
        {
            UnityAction<Scene, Scene> h = activeSceneChanged;
            if (h == null) return;
            foreach (Delegate x in h.GetInvocationList())
            {
                try { ((UnityAction<Scene, Scene>)x)(prev, next); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
