// Stand-in for the Unity engine (UnityEngine): Random, a seeded deterministic xorshift128 generator.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        // Fixed start seed: runs repeat exactly.
        static State s_State = Seeded(0);

        static State Seeded(int seed)
        {
            State st;
            unchecked
            {
                st.s0 = (uint)seed;
                st.s1 = st.s0 * 1812433253u + 1u;
                st.s2 = st.s1 * 1812433253u + 1u;
                st.s3 = st.s2 * 1812433253u + 1u;
            }
            return st;
        }

        public static void InitState(int seed) { s_State = Seeded(seed); }

        [Obsolete("Use InitState")]
        public static int seed
        {
            get { return (int)s_State.s0; }
            set { InitState(value); }
        }

        public static State state { get { return s_State; } set { s_State = value; } }

        static uint NextUInt()
        {
            unchecked
            {
                uint t = s_State.s0 ^ (s_State.s0 << 11);
                s_State.s0 = s_State.s1;
                s_State.s1 = s_State.s2;
                s_State.s2 = s_State.s3;
                s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
                return s_State.s3;
            }
        }

        // Uniform in [0, 1].
        static float NextFloat() { return (NextUInt() & 0x7FFFFF) / 8388607f; }

        public static float value { get { return NextFloat(); } }

        public static float Range(float min, float max) { return min + (max - min) * NextFloat(); }

        // Max exclusive; returns min when max <= min (as Unity for equal bounds).
        public static int Range(int min, int max)
        {
            if (min < max) return min + (int)(NextUInt() % (uint)(max - min));
            if (min > max) return min - (int)(NextUInt() % (uint)(min - max));
            return min;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do { v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); } while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do { v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); } while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do { v = insideUnitSphere; } while (v.sqrMagnitude < 1e-6f);
                return v.normalized;
            }
        }

        public static Quaternion rotation
        {
            get
            {
                Quaternion q;
                float n;
                do
                {
                    q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    n = Quaternion.Dot(q, q);
                } while (n > 1f || n < 1e-6f);
                return q.normalized;
            }
        }
    }
}
