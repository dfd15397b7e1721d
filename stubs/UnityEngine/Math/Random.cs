// Stand-in for UnityEngine.Random: one shared xorshift128 generator (seeded from the clock at start,
// re-seeded by InitState). Range(int, int) excludes the upper bound; Range(float, float) and value
// include both ends.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        static Random() { InitState(Environment.TickCount); }

        /// <summary>Seeds the shared generator: the same seed gives the same sequence.</summary>
        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        /// <summary>A float in [min, max] (the bounds may come in either order).</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return t >= 1f ? maxInclusive : minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// <summary>An int in [min, max); min when they are equal; in (max, min] when max is below min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive > minInclusive)
                return (int)(minInclusive + (long)(NextUInt() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(NextUInt() % (ulong)((long)minInclusive - maxExclusive)));
        }

    }
}
