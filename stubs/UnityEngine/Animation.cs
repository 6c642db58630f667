// Stand-in for the Unity engine (UnityEngine): legacy Animation and AnimationState; play state advances on simulated game time, nothing is moved.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable] // so Instantiate gives a cloned Animation its own states
    public sealed class AnimationState
    {
        internal Animation m_Owner;
        bool m_Enabled;
        float m_BaseTime;      // state time at m_BaseClock
        float m_BaseClock;     // Time.time when m_BaseTime was taken
        float m_Speed = 1f;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            m_Owner = owner;
            this.clip = clip;
            this.name = name;
            wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public float weight { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }

        internal WrapMode EffectiveWrap
        {
            get
            {
                if (wrapMode != WrapMode.Default) return wrapMode;
                if (m_Owner != null && m_Owner.wrapMode != WrapMode.Default) return m_Owner.wrapMode;
                return WrapMode.Once;
            }
        }

        bool Advancing { get { return m_Enabled && m_Owner != null && m_Owner.enabled; } }

        float Clock { get { return Time.time; } }

        internal void Rebase()
        {
            m_BaseTime = RawTime;
            m_BaseClock = Clock;
        }

        float RawTime
        {
            get
            {
                if (!Advancing) return m_BaseTime;
                return m_BaseTime + (Clock - m_BaseClock) * m_Speed;
            }
        }

        internal bool Finished
        {
            get
            {
                WrapMode w = EffectiveWrap;
                if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return false;
                float t = RawTime;
                return m_Speed >= 0f ? t >= length : t <= 0f;
            }
        }

        public bool enabled
        {
            get { return m_Enabled && !Finished; }
            set
            {
                if (value == m_Enabled) return;
                m_BaseTime = RawTime;
                m_BaseClock = Clock;
                m_Enabled = value;
            }
        }

        public float speed
        {
            get { return m_Speed; }
            set { Rebase(); m_Speed = value; }
        }

        public float time
        {
            get
            {
                float t = RawTime;
                WrapMode w = EffectiveWrap;
                if ((w == WrapMode.Once || w == WrapMode.Default) && Finished && m_Enabled)
                    return 0f; // a finished Once state is rewound and stopped, as in Unity
                return t;
            }
            set { m_BaseTime = value; m_BaseClock = Clock; }
        }

        public float normalizedTime
        {
            get { float len = length; return len > 0f ? time / len : 0f; }
            set { time = value * length; }
        }

        public float normalizedSpeed
        {
            get { float len = length; return len > 0f ? speed / len : 0f; }
            set { speed = value * length; }
        }

        // Mixing only limits which bones a state moves; nothing is moved here.
        public void AddMixingTransform(Transform mix) { }
        public void AddMixingTransform(Transform mix, bool recursive) { }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();
        AnimationClip m_Clip;

        public AnimationClip clip
        {
            get { return m_Clip; }
            set
            {
                m_Clip = value;
                if ((object)value != null && GetState(value.name) == null) AddClip(value, value.name);
            }
        }

        public WrapMode wrapMode { get; set; }

        public new bool enabled
        {
            get { return base.enabled; }
            set
            {
                if (value == base.enabled) return;
                foreach (AnimationState s in m_States) s.Rebase();
                base.enabled = value;
                foreach (AnimationState s in m_States) s.Rebase();
            }
        }

        AnimationState GetState(string name)
        {
            foreach (AnimationState s in m_States) if (s.name == name) return s;
            return null;
        }

        public AnimationState this[string name] { get { return GetState(name); } }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in m_States) if (s.enabled) return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = GetState(name);
            return s != null && s.enabled;
        }

        public int GetClipCount() { return m_States.Count; }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = GetState(name);
            return s != null ? s.clip : null;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if ((object)clip == null) return;
            AnimationState existing = GetState(newName);
            if (existing != null) m_States.Remove(existing);
            m_States.Add(new AnimationState(this, clip, newName));
        }

        /// <summary>
        /// The frame range is ignored and the whole clip is added, whereas Unity's overload makes a
        /// state that plays only from firstFrame to lastFrame.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame)
        {
            AddClip(clip, newName);
        }

        public bool Play() { return Play(PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode)
        {
            if ((object)m_Clip == null) return false;
            return Play(m_Clip.name, mode);
        }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = GetState(animation);
            if (s == null) return false;
            if (gameObject == null || !gameObject.activeInHierarchy) return false;
            foreach (AnimationState o in m_States)
            {
                if (o == s) continue;
                if (mode == PlayMode.StopAll || o.layer == s.layer) { o.enabled = false; o.time = 0f; }
            }
            if (!s.enabled) s.time = s.speed < 0f ? s.length : 0f;
            s.enabled = true;
            s.weight = 1f;
            return true;
        }

        public void CrossFade(string animation) { CrossFade(animation, 0.3f, PlayMode.StopSameLayer); }
        public void CrossFade(string animation, float fadeLength) { CrossFade(animation, fadeLength, PlayMode.StopSameLayer); }
        /// <summary>
        /// Nothing fades here: the state starts at full weight at once and the other states on its
        /// layer (or all of them, with StopAll) stop at once, where Unity blends their weights over
        /// fadeLength.
        /// </summary>
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }

        public void Stop()
        {
            foreach (AnimationState s in m_States) { s.enabled = false; s.time = 0f; }
        }
        public void Stop(string name)
        {
            AnimationState s = GetState(name);
            if (s != null) { s.enabled = false; s.time = 0f; }
        }

        public void Rewind()
        {
            foreach (AnimationState s in m_States) s.time = 0f;
        }
        public void Rewind(string name)
        {
            AnimationState s = GetState(name);
            if (s != null) s.time = 0f;
        }

        public IEnumerator GetEnumerator() { return new List<AnimationState>(m_States).GetEnumerator(); }
    }
}
