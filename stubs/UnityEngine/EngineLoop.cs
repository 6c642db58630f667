// Stand-in for the Unity engine (UnityEngine): EngineLoop, the stand-in-only entry that plays Unity's frame loop for the host and tests.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Not part of Unity's API: the host and the tests drive the engine through this class only.
    /// RunFrame(dt) runs one frame of dt simulated seconds: pending scene loads, pending Starts,
    /// FixedUpdate steps, Update, coroutines, Invokes, LateUpdate, end-of-frame yields, destroys,
    /// then Time advances by dt * timeScale (unscaled time by dt).
    /// </summary>
    public static class EngineLoop
    {
        private struct DestroyEntry
        {
            public Object obj;
            public float due;
        }

        private sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float rate;
            public int lastFrame = -1;
        }

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        private static readonly List<DestroyEntry> s_DestroyQueue = new List<DestroyEntry>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        private static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<string> s_AssetOrder = new List<string>();
        private static float s_FixedAccumulator;
        private static bool s_InFrame;
        internal static NetworkReachability s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>True while Application.Quit is running its OnApplicationQuit calls.</summary>
        public static bool IsQuitting { get; private set; }

        /// <summary>True once Application.Quit was called: Run stops and RunFrame does nothing until Reset.</summary>
        public static bool HasQuit { get; private set; }

        // ================= host entry points =================

        public static void RunFrame(float dt)
        {
            if (HasQuit) return;
            if (s_InFrame) throw new InvalidOperationException("EngineLoop.RunFrame called from inside a frame");
            if (dt < 0f) dt = 0f;
            s_InFrame = true;
            try
            {
                Time.s_FrameCount++;
                Time.s_UnscaledDeltaTime = dt;
                Time.s_DeltaTime = dt * Time.timeScale;
                Time.s_SmoothDeltaTime = Time.s_FrameCount <= 1 ? Time.s_DeltaTime : Time.s_SmoothDeltaTime + (Time.s_DeltaTime - Time.s_SmoothDeltaTime) * 0.2f;
                Input.BeginFrame();

                SceneManager.ProcessPending();
                ProcessStarts();

                // fixed steps catching up to the end of this frame
                s_FixedAccumulator += Time.s_DeltaTime;
                int steps = 0;
                float fdt = Time.fixedDeltaTime;
                while (s_FixedAccumulator + 1e-6f >= fdt && steps < 1000 && !HasQuit)
                {
                    s_FixedAccumulator -= fdt;
                    steps++;
                    Time.s_InFixedStep = true;
                    try
                    {
                        CallAll("FixedUpdate");
                        Physics.Step(fdt);
                        CoroutineRunner.ProcessFixedUpdate();
                    }
                    finally { Time.s_InFixedStep = false; }
                    Time.s_FixedTime += fdt;
                    Time.s_FixedUnscaledTime += fdt;
                }
                // After 1000 fixed steps in one frame the leftover accumulator is dropped, so a
                // very large dt loses fixed time. Unity instead limits the catch-up by clamping
                // the frame's delta time to Time.maximumDeltaTime, and this loop never applies
                // that limit, since dt is only scaled by timeScale.
                if (steps >= 1000) s_FixedAccumulator = 0f;

                CallAll("Update");
                CoroutineRunner.ProcessFrame();
                ProcessInvokes();
                Animator.RunAll(Time.s_DeltaTime);
                CallAll("LateUpdate");
                CoroutineRunner.ProcessEndOfFrame();
                // Here queued destroys run after the WaitForEndOfFrame coroutines, so those
                // coroutines still see objects that were destroyed during Update. Unity carries
                // out Destroy after the Update loop and before rendering, which comes before
                // WaitForEndOfFrame coroutines resume.
                ProcessDestroyQueue();

                Time.s_Time += Time.s_DeltaTime;
                Time.s_UnscaledTime += dt;
                Input.EndFrame();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        /// <summary>Runs frames of dt seconds until the given span of simulated time has passed (or the app quits).</summary>
        public static void Run(float seconds, float dt = 1f / 30f)
        {
            if (dt <= 0f) dt = 1f / 30f;
            int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames && !HasQuit; i++) RunFrame(dt);
        }

        /// <summary>Registers an asset (prefab GameObject, data object, text...) under a Resources path.
        /// A GameObject registered here leaves the scene and becomes a prefab: it gets no Update, no Find.</summary>
        public static void RegisterAsset(string path, Object asset)
        {
            if (path == null) throw new ArgumentNullException("path");
            string key = NormalizeAssetPath(path);
            GameObject go = asset as GameObject;
            if ((object)go != null) MakeAsset(go);
            if (!s_Assets.ContainsKey(key)) s_AssetOrder.Add(key);
            s_Assets[key] = asset;
        }

        public static void SetKey(KeyCode key, bool pressed) { Input.QueueKey(key, pressed); }
        public static void SetMouseButton(int button, bool pressed) { Input.QueueMouseButton(button, pressed); }
        public static void SetMousePosition(Vector3 position) { Input.s_MousePosition = position; }
        public static void SetTouches(params Touch[] touches) { Input.QueueTouches(touches); }
        public static void SetAxis(string axisName, float value) { Input.s_Axes[axisName] = value; }
        public static void SetAcceleration(Vector3 acceleration) { Input.s_Acceleration = acceleration; }
        public static void SetDeviceOrientation(DeviceOrientation orientation) { Input.s_DeviceOrientation = orientation; }
        public static void SetGyroAttitude(Quaternion attitude) { Input.gyro.m_Attitude = attitude; }
        public static void SetInternetReachability(NetworkReachability reachability) { s_Reachability = reachability; }

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationFocus and
        /// OnApplicationPause on every active MonoBehaviour, as the device would cause.</summary>
        public static void SetApplicationPaused(bool paused)
        {
            CallOnAllActive("OnApplicationFocus", !paused);
            CallOnAllActive("OnApplicationPause", paused);
        }

        /// <summary>As if the process restarted: destroys every object, forgets scenes, assets, time, input,
        /// the engine's static events and the in-memory PlayerPrefs (the next read reloads the saved file).</summary>
        public static void Reset()
        {
            if (s_InFrame) throw new InvalidOperationException("EngineLoop.Reset called from inside a frame");
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) SafeDestroy(go);
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray()) SafeDestroy(so);
            foreach (Object a in s_Assets.Values)
                if ((object)a != null && !a.m_Destroyed) SafeDestroy(a);
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_DestroyQueue.Clear();
            s_Invokes.Clear();
            Animator.s_All.Clear();
            s_ScriptableObjects.Clear();
            s_Assets.Clear();
            s_AssetOrder.Clear();
            CoroutineRunner.Clear();
            s_FixedAccumulator = 0f;
            Physics.ResetAll();
            Time.ResetAll();
            Input.ResetAll();
            Screen.ResetAll();
            SceneManager.ResetAll();
            Resources.ResetAll();
            PlayerPrefs.DropCache();
            Application.ClearEvents();
            s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            IsQuitting = false;
            HasQuit = false;
        }

        private static void SafeDestroy(Object o)
        {
            try { DestroyNow(o); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ================= internals: registry =================

        internal static void RegisterGameObject(GameObject go) { s_GameObjects.Add(go); }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed) yield return go;
        }

        internal static void MakeAsset(GameObject root)
        {
            if (root.m_IsAsset) return;
            if (root.m_Transform.m_Parent != null)
            {
                root.m_Transform.m_Parent.m_Children.Remove(root.m_Transform);
                root.m_Transform.m_Parent = null;
            }
            MarkAsset(root);
        }

        internal static void MakeAssetChild(GameObject go) { if (!go.m_IsAsset) MarkAsset(go); }

        private static void MarkAsset(GameObject go)
        {
            go.m_IsAsset = true;
            go.m_SceneHandle = 0;
            s_GameObjects.Remove(go);
            foreach (Component c in go.m_Components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null) continue;
                s_Behaviours.Remove(mb);
                s_PendingStart.Remove(mb);
                mb.m_StartQueued = false;
                CoroutineRunner.StopAll(mb);
                CancelInvoke(mb, null);
            }
            foreach (Transform t in go.m_Transform.m_Children) MarkAsset(t.gameObject);
        }

        internal static string NormalizeAssetPath(string path)
        {
            string p = path.Replace('\\', '/').Trim();
            while (p.StartsWith("/")) p = p.Substring(1);
            if (p.StartsWith("Resources/", StringComparison.OrdinalIgnoreCase)) p = p.Substring("Resources/".Length);
            return p;
        }

        internal static Object LookupAsset(string path)
        {
            Object o;
            return s_Assets.TryGetValue(NormalizeAssetPath(path), out o) ? o : null;
        }

        internal static List<KeyValuePair<string, Object>> AssetsUnder(string folder)
        {
            string f = NormalizeAssetPath(folder).TrimEnd('/');
            List<KeyValuePair<string, Object>> l = new List<KeyValuePair<string, Object>>();
            foreach (string key in s_AssetOrder)
            {
                if (f.Length == 0 || key.Equals(f, StringComparison.OrdinalIgnoreCase) ||
                    key.StartsWith(f + "/", StringComparison.OrdinalIgnoreCase))
                    l.Add(new KeyValuePair<string, Object>(key, s_Assets[key]));
            }
            return l;
        }

        internal static IEnumerable<Object> EnumerateLoadedObjects(Type type, bool includeInactive)
        {
            if (type == null) yield break;
            if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (GameObject go in s_GameObjects.ToArray())
                {
                    if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                    if (type.IsInstanceOfType(go)) yield return go;
                    foreach (Component c in go.m_Components.ToArray())
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) yield break;
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
            foreach (string key in s_AssetOrder.ToArray())
            {
                Object a;
                if (!s_Assets.TryGetValue(key, out a) || (object)a == null || a.m_Destroyed) continue;
                if (a is GameObject || a is ScriptableObject) continue;
                if (type.IsInstanceOfType(a)) yield return a;
            }
        }

        internal static int RootSiblingIndex(Transform t)
        {
            int i = 0;
            GameObject me = t.gameObject;
            foreach (GameObject go in s_GameObjects)
            {
                if (go.m_Destroyed || go.m_Transform.m_Parent != null || go.m_SceneHandle != me.m_SceneHandle) continue;
                if ((object)go == (object)me) return i;
                i++;
            }
            return 0;
        }

        internal static void SetRootSiblingIndex(Transform t, int index)
        {
            GameObject me = t.gameObject;
            if (me.m_IsAsset || !s_GameObjects.Remove(me)) return;
            List<int> rootPositions = new List<int>();
            for (int k = 0; k < s_GameObjects.Count; k++)
            {
                GameObject go = s_GameObjects[k];
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_SceneHandle == me.m_SceneHandle) rootPositions.Add(k);
            }
            if (index < 0) index = 0;
            if (index >= rootPositions.Count) s_GameObjects.Add(me);
            else s_GameObjects.Insert(rootPositions[index], me);
        }

        internal static List<GameObject> RootsOfScene(int handle)
        {
            List<GameObject> l = new List<GameObject>();
            foreach (GameObject go in s_GameObjects)
                if (!go.m_Destroyed && go.m_SceneHandle == handle && go.m_Transform.m_Parent == null) l.Add(go);
            return l;
        }

        internal static Type FindTypeByName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Type t = Type.GetType(name);
            if (t != null) return t;
            foreach (Type x in typeof(EngineLoop).Assembly.GetTypes())
                if (x.Name == name || x.FullName == name) return x;
            return null;
        }

        internal static Type DefaultConcreteType(Type abstractType)
        {
            foreach (Type x in typeof(EngineLoop).Assembly.GetTypes())
                if (!x.IsAbstract && abstractType.IsAssignableFrom(x) && x.Namespace == "UnityEngine") return x;
            return null;
        }

        internal static void DecoratePrimitive(GameObject go, PrimitiveType type)
        {
            string[] names;
            switch (type)
            {
                case PrimitiveType.Sphere: names = new[] { "MeshFilter", "MeshRenderer", "SphereCollider" }; break;
                case PrimitiveType.Capsule: names = new[] { "MeshFilter", "MeshRenderer", "CapsuleCollider" }; break;
                case PrimitiveType.Cylinder: names = new[] { "MeshFilter", "MeshRenderer", "CapsuleCollider" }; break;
                case PrimitiveType.Plane: names = new[] { "MeshFilter", "MeshRenderer", "MeshCollider" }; break;
                case PrimitiveType.Quad: names = new[] { "MeshFilter", "MeshRenderer", "MeshCollider" }; break;
                default: names = new[] { "MeshFilter", "MeshRenderer", "BoxCollider" }; break;
            }
            foreach (string n in names)
            {
                Type t = typeof(EngineLoop).Assembly.GetType("UnityEngine." + n);
                // A type that is not found in this assembly is skipped without notice, so the
                // primitive can lack its mesh or collider. Unity's CreatePrimitive always adds a
                // MeshFilter, a MeshRenderer and the collider.
                if (t != null) go.AddComponent(t);
            }
        }

        // ================= internals: lifecycle =================

        internal static void OnComponentAdded(Component c)
        {
            if (c is Animator && !c.m_GameObject.m_IsAsset) Animator.s_All.Add((Animator)c);
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb == null) return;
            GameObject go = c.m_GameObject;
            if (go.m_IsAsset) return;
            s_Behaviours.Add(mb);
            if (go.activeInHierarchy) AwakeAndEnable(mb);
        }

        internal static void RegisterClonedBehaviour(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        internal static void OnScriptableObjectCreated(ScriptableObject so)
        {
            s_ScriptableObjects.Add(so);
            so.m_Awoken = true;
            LifecycleCache.Call(so, "Awake");
            if (so.m_Destroyed) return;
            so.m_Enabled = true;
            LifecycleCache.Call(so, "OnEnable");
        }

        private static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                LifecycleCache.Call(mb, "Awake");
            }
            if (mb.m_Destroyed) return;
            if (mb.m_Enabled && !mb.m_OnEnableCalled && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                QueueStart(mb);
                LifecycleCache.Call(mb, "OnEnable");
            }
        }

        private static void QueueStart(MonoBehaviour mb)
        {
            if (mb.m_Started || mb.m_StartQueued) return;
            mb.m_StartQueued = true;
            s_PendingStart.Add(mb);
        }

        internal static void EnableBehaviour(MonoBehaviour mb)
        {
            if (mb.m_GameObject.m_IsAsset) return;
            AwakeAndEnable(mb);
        }

        internal static void DisableBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            LifecycleCache.Call(mb, "OnDisable");
        }

        internal static void PropagateActivation(GameObject go, bool nowActive)
        {
            if (go.m_IsAsset) return;
            if (nowActive) ActivateTree(go);
            else DeactivateTree(go);
        }

        private static void ActivateTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null && !mb.m_Destroyed) AwakeAndEnable(mb);
            }
            foreach (Transform t in go.m_Transform.ChildrenSnapshot())
            {
                if (!go.activeInHierarchy) return;
                GameObject child = t.gameObject;
                if (!child.m_Destroyed && child.m_ActiveSelf && (object)t.m_Parent == (object)go.m_Transform) ActivateTree(child);
            }
        }

        private static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.m_Destroyed) continue;
                CoroutineRunner.StopAll(mb);
                if (mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    LifecycleCache.Call(mb, "OnDisable");
                }
            }
            foreach (Transform t in go.m_Transform.ChildrenSnapshot())
            {
                GameObject child = t.gameObject;
                if (!child.m_Destroyed && child.m_ActiveSelf) DeactivateTree(child);
            }
        }

        private static void ProcessStarts()
        {
            for (int pass = 0; pass < 100 && s_PendingStart.Count > 0; pass++)
            {
                MonoBehaviour[] pending = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                bool progressed = false;
                foreach (MonoBehaviour mb in pending)
                {
                    if (mb.m_Destroyed) { mb.m_StartQueued = false; continue; }
                    if (mb.m_Started) { mb.m_StartQueued = false; continue; }
                    if (!mb.m_OnEnableCalled || !mb.isActiveAndEnabled)
                    {
                        s_PendingStart.Add(mb);
                        continue;
                    }
                    mb.m_StartQueued = false;
                    mb.m_Started = true;
                    progressed = true;
                    object r = LifecycleCache.Call(mb, "Start");
                    System.Collections.IEnumerator e = r as System.Collections.IEnumerator;
                    if (e != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) mb.StartCoroutine(e);
                }
                if (!progressed) break;
            }
        }

        private static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (HasQuit) return;
                if (mb.m_Destroyed || !mb.m_Started || !mb.m_OnEnableCalled) continue;
                if (!LifecycleCache.Has(mb.GetType(), method)) continue;
                LifecycleCache.Call(mb, method);
            }
        }

        internal static void CallOnAllActive(string method, object arg)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) continue;
                if (!LifecycleCache.Has(mb.GetType(), method)) continue;
                if (arg == null) LifecycleCache.Call(mb, method);
                else LifecycleCache.Call(mb, method, arg);
            }
        }

        // ================= internals: destroy =================

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (delay < 0f) delay = 0f;
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(new DestroyEntry { obj = obj, due = Time.time + delay });
        }

        private static void ProcessDestroyQueue()
        {
            if (s_DestroyQueue.Count == 0) return;
            float now = Time.s_Time;
            DestroyEntry[] entries = s_DestroyQueue.ToArray();
            s_DestroyQueue.Clear();
            foreach (DestroyEntry e in entries)
            {
                if (e.obj.m_Destroyed) continue;
                if (e.due <= now + 1e-5f) DestroyNow(e.obj);
                else s_DestroyQueue.Add(e);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if ((object)go != null) { DestroyGameObject(go); return; }
            Transform tr = obj as Transform;
            if ((object)tr != null)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            Component c = obj as Component;
            if ((object)c != null) { DestroyComponent(c); return; }
            ScriptableObject so = obj as ScriptableObject;
            if ((object)so != null)
            {
                if (so.m_Enabled) { so.m_Enabled = false; LifecycleCache.Call(so, "OnDisable"); }
                if (so.m_Awoken) LifecycleCache.Call(so, "OnDestroy");
                so.m_Destroyed = true;
                s_ScriptableObjects.Remove(so);
                return;
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy) DeactivateTree(go);
            CallOnDestroyTree(go);
            Transform p = go.m_Transform.m_Parent;
            if (p != null) p.m_Children.Remove(go.m_Transform);
            go.m_Transform.m_Parent = null;
            MarkDestroyedTree(go);
        }

        private static void CallOnDestroyTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.m_Destroyed) continue;
                CoroutineRunner.StopAll(mb);
                CancelInvoke(mb, null);
                if (mb.m_Awoken) LifecycleCache.Call(mb, "OnDestroy");
            }
            foreach (Transform t in go.m_Transform.ChildrenSnapshot())
                if (!t.gameObject.m_Destroyed) CallOnDestroyTree(t.gameObject);
        }

        private static void MarkDestroyedTree(GameObject go)
        {
            foreach (Transform t in go.m_Transform.ChildrenSnapshot()) MarkDestroyedTree(t.gameObject);
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null)
                {
                    CoroutineRunner.StopAll(mb);
                    CancelInvoke(mb, null);
                    s_Behaviours.Remove(mb);
                    if (mb.m_StartQueued) s_PendingStart.Remove(mb);
                }
            }
            go.m_Destroyed = true;
            s_GameObjects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                CoroutineRunner.StopAll(mb);
                CancelInvoke(mb, null);
                if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; LifecycleCache.Call(mb, "OnDisable"); }
                if (mb.m_Awoken) LifecycleCache.Call(mb, "OnDestroy");
                s_Behaviours.Remove(mb);
                if (mb.m_StartQueued) s_PendingStart.Remove(mb);
            }
            c.m_Destroyed = true;
            if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
        }

        // ================= internals: invoke =================

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            if (owner.m_Destroyed || string.IsNullOrEmpty(method)) return;
            if (time < 0f) time = 0f;
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(e => (object)e.owner == (object)owner && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in s_Invokes)
                if ((object)e.owner == (object)owner && (method == null || e.method == method)) return true;
            return false;
        }

        private static void ProcessInvokes()
        {
            if (s_Invokes.Count == 0) return;
            float now = Time.time;
            InvokeEntry[] entries = s_Invokes.ToArray();
            foreach (InvokeEntry e in entries)
            {
                if (HasQuit) return;
                if (!s_Invokes.Contains(e)) continue;
                if (e.owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (e.due > now + 1e-5f || e.lastFrame == Time.s_FrameCount) continue;
                if (!e.owner.m_GameObject.activeInHierarchy) continue;
                e.lastFrame = Time.s_FrameCount;
                if (e.rate < 0f) s_Invokes.Remove(e);
                else e.due += e.rate > 0f ? e.rate : 0f;
                if (LifecycleCache.FindMethod(e.owner.GetType(), e.method, null) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                    s_Invokes.Remove(e);
                    continue;
                }
                LifecycleCache.Call(e.owner, e.method);
            }
        }

        // ================= internals: quit =================

        internal static void QuitApplication()
        {
            if (HasQuit || IsQuitting) return;
            IsQuitting = true;
            try
            {
                CallOnAllActive("OnApplicationQuit", null);
                foreach (ScriptableObject so in s_ScriptableObjects.ToArray()) LifecycleCache.Call(so, "OnApplicationQuit");
                PlayerPrefs.Save();
            }
            finally
            {
                IsQuitting = false;
                HasQuit = true;
            }
        }
    }
}
