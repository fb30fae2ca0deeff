// Stand-in for the Unity engine: Random, one global seedable generator (xorshift128) with a saveable state.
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

        static State st = Seeded(Environment.TickCount ^ Environment.ProcessId * 7919);
        static readonly object gate = new object();

        public static State state
        {
            get { lock (gate) return st; }
            set { lock (gate) st = value; }
        }

        // The same seed gives the same sequence on every run.
        public static void InitState(int seed) { lock (gate) st = Seeded(seed); }

        static State Seeded(int seed)
        {
            // spread the seed over four words with a splitmix-style mixer; never all zero
            ulong z = (ulong)(uint)seed;
            uint Next()
            {
                z += 0x9E3779B97F4A7C15UL;
                ulong v = z;
                v = (v ^ (v >> 30)) * 0xBF58476D1CE4E5B9UL;
                v = (v ^ (v >> 27)) * 0x94D049BB133111EBUL;
                return (uint)((v ^ (v >> 31)) >> 16);
            }
            var s = new State { s0 = Next(), s1 = Next(), s2 = Next(), s3 = Next() };
            if ((s.s0 | s.s1 | s.s2 | s.s3) == 0) s.s0 = 1;
            return s;
        }

        static uint NextUInt()
        {
            lock (gate)
            {
                uint t = st.s0 ^ (st.s0 << 11);
                st.s0 = st.s1; st.s1 = st.s2; st.s2 = st.s3;
                st.s3 = st.s3 ^ (st.s3 >> 19) ^ (t ^ (t >> 8));
                return st.s3;
            }
        }

        // 0..1, both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        // min..max, both ends included.
        public static float Range(float min, float max)
        {
            float t = value;
            return t >= 1f ? max : min + (max - min) * t;
        }

        // min..max-1 (max excluded); when max < min, from min down to max+1.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return (int)(min + (long)(NextUInt() % (ulong)((long)max - min)));
            return (int)(min - (long)(NextUInt() % (ulong)((long)min - max)));
        }

        // A point inside the circle of radius 1, evenly spread.
        public static Vector2 insideUnitCircle
        {
            get
            {
                float ang = value * 2f * Mathf.PI, r = Mathf.Sqrt(value);
                return new Vector2(r * Mathf.Cos(ang), r * Mathf.Sin(ang));
            }
        }
    }
}
