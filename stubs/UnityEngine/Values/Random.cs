// Stand-in for Unity's UnityEngine.Random: one global seeded xorshift128 generator. The default seed is
// fixed (0), so a run of the simulation is repeatable; seed/InitState re-seed it.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static uint s0, s1, s2, s3;
        private static int lastSeed;

        static Random()
        {
            InitState(0);
        }

        public static int seed
        {
            get { return lastSeed; }
            set { InitState(value); }
        }

        public static void InitState(int seed)
        {
            lastSeed = seed;
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value
        {
            get { return (Next() & 0x7FFFFFu) / 8388607f; }
        }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>An int in [min, max): max is excluded; min is returned when max equals min.</summary>
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            if (min < max)
            {
                return (int)(min + (long)(Next() % (ulong)((long)max - min)));
            }
            return (int)(min - (long)(Next() % (ulong)((long)min - max)));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); }
        }
    }
}
