// Stand-in for the Unity engine (UnityEngine): Animator keeps its parameters and the state last played (no state machine runs), RuntimeAnimatorController, AnimatorStateInfo.
using System;
using System.Collections.Generic;
using System.Text;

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
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }

        public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_Params[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }

        // A trigger stays set until reset: no transition consumes it here.
        public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_Params[id] = true; }
        public void ResetTrigger(string name) { m_Params[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { m_Params[id] = false; }

        // ---- states ----
        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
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
    }
}
