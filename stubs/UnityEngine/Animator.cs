// Stand-in for the Unity engine (UnityEngine): Animator keeps its parameters and the state last played; with an AnimatorController it runs the controller's first layer each frame (transitions taken at once, triggers consumed, clip events sent by SendMessage); RuntimeAnimatorController, AnimatorStateInfo.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEditor.Animations;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> m_Clips = new List<AnimationClip>();

        protected RuntimeAnimatorController() { }

        public AnimationClip[] animationClips { get { return m_Clips.ToArray(); } }
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal float m_Length;
        internal float m_NormalizedTime;
        internal float m_Speed;

        public float length { get { return m_Length; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float speed { get { return m_Speed; } }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_Name;
        }
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> s_HashNames = new Dictionary<int, string>();

        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();

        class LayerState
        {
            public string name;      // short name of the state played
            public float startClock; // Time.time when played
            public float startNormalized;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        AnimatorController Controller { get { return runtimeAnimatorController as AnimatorController; } }

        // The controller's state on layer 0, the seconds played in it, and the frame last run.
        internal static readonly List<Animator> s_All = new List<Animator>();
        AnimatorState m_State;
        float m_Time;
        bool m_Entered;
        int m_LastFrame = -2;
        public float speed { get; set; } = 1f;

        // Unity hashes names with CRC-32; the name of each hash is remembered so Play(int) can find it.
        public static int StringToHash(string name)
        {
            if (name == null) name = "";
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            int h = (int)(crc ^ 0xFFFFFFFFu);
            lock (s_HashNames) s_HashNames[h] = name;
            return h;
        }

        static string NameOf(int hash)
        {
            string n;
            lock (s_HashNames) return s_HashNames.TryGetValue(hash, out n) ? n : null;
        }

        // ---- parameters ----
        T Get<T>(int id)
        {
            object v;
            return m_Params.TryGetValue(id, out v) && v is T ? (T)v : default(T);
        }

        public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Params[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }

        public void SetFloat(string name, float value) { m_Params[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Params[id] = value; }
        /// <summary>
        /// Damping is ignored: the value is stored at once, whereas Unity moves the parameter
        /// toward it over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }

        public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_Params[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }

        // A trigger stays set until reset or until a controller's transition consumes it.
        public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_Params[id] = true; }
        public void ResetTrigger(string name) { m_Params[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { m_Params[id] = false; }

        // ---- states ----
        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        /// <summary>
        /// Play only records a name and a start clock for GetCurrentAnimatorStateInfo; it does not
        /// change the state an AnimatorController runs, whereas Unity moves the controller to the
        /// state asked for.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (stateName == null) return;
            int dot = stateName.LastIndexOf('.');
            string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
            LayerState ls;
            int l = layer < 0 ? 0 : layer;
            if (!m_Layers.TryGetValue(l, out ls)) { ls = new LayerState(); m_Layers[l] = ls; }
            bool same = ls.name == shortName;
            ls.name = shortName;
            if (!float.IsNegativeInfinity(normalizedTime) || !same)
            {
                ls.startClock = Time.time;
                ls.startNormalized = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            }
        }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            string n = NameOf(stateNameHash);
            if (n != null) Play(n, layer, normalizedTime);
        }

        /// <summary>
        /// Every CrossFade overload ignores transitionDuration and switches at once with no blend,
        /// where Unity fades between the two states over that time.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Play(stateName, layer, normalizedTime); }
        public void CrossFade(int stateNameHash, float transitionDuration) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }

        AnimationClip ClipNamed(string n)
        {
            if ((object)runtimeAnimatorController == null || n == null) return null;
            foreach (AnimationClip c in runtimeAnimatorController.m_Clips)
                if ((object)c != null && c.name == n) return c;
            return null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            // With a controller, layerIndex is ignored and layer 0's state is reported; the full
            // path here always starts with "Base Layer.", while Unity uses the name of the layer
            // asked for.
            if (Controller != null && Sync())
            {
                float l = StateLength(m_State);
                info.m_Name = StringToHash(m_State.name);
                info.m_FullPath = StringToHash("Base Layer." + m_State.name);
                info.m_Length = l;
                info.m_Speed = speed * m_State.speed;
                info.m_NormalizedTime = m_Time / l;
                return info;
            }
            LayerState ls;
            if (!m_Layers.TryGetValue(layerIndex, out ls) || ls.name == null)
            {
                // Nothing played: an unnamed default state of one second.
                info.m_Length = 1f;
                info.m_Speed = 1f;
                return info;
            }
            AnimationClip clip = ClipNamed(ls.name);
            // A state without a clip lasts one second, as an empty state does in Unity.
            float len = (object)clip != null && clip.length > 0f ? clip.length : 1f;
            info.m_Name = StringToHash(ls.name);
            info.m_FullPath = StringToHash("Base Layer." + ls.name);
            info.m_Length = len;
            info.m_Speed = speed;
            info.m_NormalizedTime = ls.startNormalized + (enabled ? (Time.time - ls.startClock) * speed / len : 0f);
            return info;
        }

        // ---- the controller, run once a frame after Update ----
        internal static void RunAll(float dt)
        {
            s_All.RemoveAll(a => a.m_Destroyed);
            foreach (Animator a in s_All.ToArray())
                if (a.Controller != null && a.isActiveAndEnabled && !a.m_GameObject.m_IsAsset && a.Sync()) a.Step(dt);
        }

        static float StateLength(AnimatorState s)
        {
            AnimationClip clip = s.motion as AnimationClip;
            return (object)clip != null && clip.length > 0f ? clip.length : 1f;
        }

        // An animator that did not run last frame (new, or its object re-activated) starts over
        // from the default state, as Unity rebinds it on enable; its parameters are kept.
        bool Sync()
        {
            if (m_LastFrame < Time.frameCount - 1 || m_State == null)
            {
                AnimatorControllerLayer[] layers = Controller.layers;
                Enter(layers.Length > 0 ? layers[0].stateMachine.defaultState : null);
            }
            m_LastFrame = Time.frameCount;
            return m_State != null;
        }

        void Enter(AnimatorState s)
        {
            m_State = s;
            m_Time = 0f;
            m_Entered = true;
        }

        void Step(float dt)
        {
            AnimatorState s = m_State;
            float t0 = m_Time;
            m_Time += dt * speed * s.speed;
            AnimationClip clip = s.motion as AnimationClip;
            // Each event is sent with null rather than the event's parameter, which Unity passes
            // to the receiving method; and since m_Time never wraps, a looping clip's events fire
            // only on its first pass, not on every loop as in Unity.
            if ((object)clip != null)
                foreach (AnimationEvent e in clip.events)
                    if ((e.time > t0 || m_Entered && e.time == t0) && e.time <= m_Time && m_State == s && isActiveAndEnabled)
                        gameObject.SendMessage(e.functionName, null, SendMessageOptions.RequireReceiver);
            m_Entered = false;
            if (m_State != s) return;
            foreach (AnimatorStateTransition t in s.m_Transitions)
            {
                if (t.hasExitTime && m_Time / StateLength(s) < t.exitTime) continue;
                if (!t.m_Conditions.TrueForAll(c => GetBool(StringToHash(c.Value)) == (c.Key == AnimatorConditionMode.If))) continue;
                foreach (KeyValuePair<AnimatorConditionMode, string> c in t.m_Conditions)
                {
                    AnimatorControllerParameterType type;
                    if (Controller.m_Params.TryGetValue(StringToHash(c.Value), out type) && type == AnimatorControllerParameterType.Trigger) ResetTrigger(c.Value);
                }
                Enter(t.destinationState);
                return;
            }
        }
    }
}
