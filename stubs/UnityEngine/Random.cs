// Stand-in for the Unity engine API (UnityEngine.Random): a seedable xorshift128 generator, so runs repeat for a given seed.
namespace UnityEngine
{
    public static class Random
    {
        [System.Serializable]
        public struct State
        {
            private uint s0;
            private uint s1;
            private uint s2;
            private uint s3;

            internal State(uint a, uint b, uint c, uint d) { s0 = a; s1 = b; s2 = c; s3 = d; }
            internal uint S0 { get { return s0; } }
            internal uint S1 { get { return s1; } }
            internal uint S2 { get { return s2; } }
            internal uint S3 { get { return s3; } }
        }

        private static uint s_0, s_1, s_2, s_3;

        static Random() { InitState(0); }

        public static void InitState(int seed)
        {
            s_0 = (uint)seed;
            s_1 = s_0 * 1812433253u + 1u;
            s_2 = s_1 * 1812433253u + 1u;
            s_3 = s_2 * 1812433253u + 1u;
        }

        public static State state
        {
            get { return new State(s_0, s_1, s_2, s_3); }
            set { s_0 = value.S0; s_1 = value.S1; s_2 = value.S2; s_3 = value.S3; }
        }

        private static uint NextUInt()
        {
            uint t = s_0 ^ (s_0 << 11);
            s_0 = s_1; s_1 = s_2; s_2 = s_3;
            s_3 = s_3 ^ (s_3 >> 19) ^ t ^ (t >> 8);
            return s_3;
        }

        /// <summary>A number in [0, 1], both ends included.</summary>
        public static float value { get { return (NextUInt() & 0x7FFFFFu) / 8388607f; } }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>An int in [min, max), max excluded; min when they are equal.</summary>
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max > min) return (int)(min + (long)(NextUInt() % (uint)((long)max - min)));
            return (int)(min - (long)(NextUInt() % (uint)((long)min - max)));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }
    }
}
