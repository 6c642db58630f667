// Stand-in for the Unity engine (UnityEngine): AudioClip, AudioSource, AudioListener; keep settings and play state on simulated time, sound nothing.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        /// <summary>
        /// stream is ignored and the clip holds no sample data; only its length matters here.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (frequency <= 0) throw new ArgumentException("Frequency must be positive");
            AudioClip c = new AudioClip();
            c.name = name;
            c.samples = Math.Max(0, lengthSamples);
            c.channels = Math.Max(1, channels);
            c.frequency = frequency;
            return c;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        static bool s_Pause;
        static float s_PauseStart;
        static float s_PausedTotal;

        public static float volume { get; set; } = 1f;

        public static bool pause
        {
            get { return s_Pause; }
            set
            {
                if (value == s_Pause) return;
                if (value) s_PauseStart = Time.unscaledTime;
                else s_PausedTotal += Time.unscaledTime - s_PauseStart;
                s_Pause = value;
            }
        }

        // Total unscaled time the listener has been paused so far.
        internal static float PausedTotal { get { return s_PausedTotal + (s_Pause ? Time.unscaledTime - s_PauseStart : 0f); } }
    }

    // Play position advances with unscaled simulated time (audio is not slowed by timeScale) times pitch.
    public sealed class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Playing;          // Play() called and not stopped
        bool m_Paused;
        float m_StartPos;        // clip position (seconds) at segment start
        float m_SegStart;        // unscaled time at segment start
        float m_SegPausedBase;   // AudioListener.PausedTotal at segment start
        float m_OneShotEnd = -1f;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }

        float Now { get { return Time.unscaledTime - (ignoreListenerPause ? 0f : AudioListener.PausedTotal); } }

        // Raw position since Play, not wrapped.
        float RawPosition
        {
            get
            {
                if (!m_Playing) return m_StartPos;
                if (m_Paused) return m_StartPos;
                return m_StartPos + Math.Max(0f, Now - m_SegStart) * Math.Abs(pitch);
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                if (m_OneShotEnd >= 0f && Now < m_OneShotEnd && !(ignoreListenerPause ? false : AudioListener.pause)) return true;
                if (!m_Playing || m_Paused || (object)m_Clip == null) return false;
                if (!ignoreListenerPause && AudioListener.pause) return false;
                return loop || RawPosition < m_Clip.length;
            }
        }

        public float time
        {
            get
            {
                if ((object)m_Clip == null) return 0f;
                float p = RawPosition;
                float len = m_Clip.length;
                if (len <= 0f) return 0f;
                if (loop) return p % len;
                return Math.Min(p, len);
            }
            set
            {
                m_StartPos = Math.Max(0f, value);
                m_SegStart = Now;
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
            m_StartPos = 0f;
            m_SegStart = Now;
        }

        public void Play(ulong delay) { PlayDelayed(delay / 44100f); }

        public void PlayDelayed(float delay)
        {
            Play();
            m_StartPos = -Math.Max(0f, delay) * Math.Abs(pitch);
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_StartPos = 0f;
            m_OneShotEnd = -1f;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_StartPos = RawPosition;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Playing || !m_Paused) return;
            m_Paused = false;
            m_SegStart = Now;
        }

        // As Unity: a temporary object with its own source, destroyed when the clip ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if ((object)clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = clip;
            s.volume = volume;
            s.Play();
            Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        /// <summary>
        /// volumeScale is ignored; a one-shot only keeps isPlaying true until it would have ended.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if ((object)clip == null) return;
            float end = Now + clip.length / Math.Max(0.01f, Math.Abs(pitch));
            if (end > m_OneShotEnd) m_OneShotEnd = end;
        }
    }
}
