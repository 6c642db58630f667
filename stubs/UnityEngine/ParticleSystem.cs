// Stand-in for the Unity engine (UnityEngine): ParticleSystem and legacy ParticleEmitter; play state on simulated time, no particles drawn.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool m_Playing;
        bool m_Paused;
        float m_StartClock;
        float m_PausedAt;
        int m_Emitted;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public float startLifetime { get; set; } = 5f;
        public bool playOnAwake { get; set; } = true;
        public int maxParticles { get; set; } = 1000;

        float Elapsed { get { return m_Paused ? m_PausedAt : Time.time - m_StartClock; } }

        public float time { get { return m_Playing ? (loop ? Elapsed % duration : Mathf.Min(Elapsed, duration)) : 0f; } }

        // Playing until the last particle would die; a looping system plays until stopped.
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (gameObject == null || !gameObject.activeInHierarchy) return false;
                return loop || Elapsed < duration + startLifetime;
            }
        }

        public bool isPaused { get { return m_Playing && m_Paused; } }
        public bool isStopped { get { return !isPlaying && !isPaused; } }
        /// <summary>
        /// Only particles added by Emit are counted, since a playing system spawns none here, and
        /// all of them stay counted until the last lifetime ends; Unity counts the particles
        /// actually alive.
        /// </summary>
        public int particleCount { get { return isPlaying || isPaused || Time.time < m_AliveUntil ? m_Emitted : 0; } }

        ParticleSystem[] Family(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new ParticleSystem[] { this };
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren)) p.PlaySelf();
        }
        void PlaySelf()
        {
            if (m_Playing && m_Paused)
            {
                m_StartClock = Time.time - m_PausedAt;
                m_Paused = false;
                return;
            }
            if (isPlaying) return;
            m_Playing = true;
            m_Paused = false;
            m_StartClock = Time.time;
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            // Stopping here ends play at once, so IsAlive turns false unless Emit particles
            // remain; Unity's default Stop only stops emitting and stays alive until existing
            // particles die.
            foreach (ParticleSystem p in Family(withChildren))
            {
                p.m_Playing = false;
                p.m_Paused = false;
            }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                if (!p.m_Playing || p.m_Paused) continue;
                p.m_PausedAt = p.Elapsed;
                p.m_Paused = true;
            }
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren)) { p.m_Emitted = 0; p.m_AliveUntil = float.NegativeInfinity; }
        }

        // Emitted particles live for startLifetime; emitting does not start the system playing.
        public void Emit(int count)
        {
            if (count <= 0) return;
            m_Emitted = Mathf.Min(m_Emitted + count, maxParticles);
            m_AliveUntil = Mathf.Max(m_AliveUntil, Time.time + startLifetime);
        }
        float m_AliveUntil = float.NegativeInfinity;

        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren)) if (p.isPlaying || p.isPaused || Time.time < p.m_AliveUntil) return true;
            return false;
        }
    }

    public sealed class ParticleEmitter : Component
    {
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool emit { get; set; } = true;
    }
}
