// Stand-in for the Unity engine API (UnityEngine.Random): a seedable xorshift128 generator, so runs repeat for a given seed.
namespace UnityEngine
{
    public static class Random
    {
        private static uint s_0, s_1, s_2, s_3;

        static Random() { InitState(0); }

        public static void InitState(int seed)
        {
            s_0 = (uint)seed;
            s_1 = s_0 * 1812433253u + 1u;
            s_2 = s_1 * 1812433253u + 1u;
            s_3 = s_2 * 1812433253u + 1u;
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

    }
}
