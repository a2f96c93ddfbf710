// Stand-in for UnityEngine.Random (the engine is not available here): the members the game calls, backed by a System.Random seeded from the tick count.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static int s_Seed = Environment.TickCount;
        private static System.Random s_Rng = new System.Random(s_Seed);

        // [0, 1], both ends included as in Unity.
        public static float value { get { return s_Rng.Next(0, 16777217) / 16777216f; } }

        // Max exclusive; when max < min, a value in (max, min]; min when equal.
        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + (long)(s_Rng.NextDouble() * ((long)max - min)));
            if (min > max) return (int)(min - (long)(s_Rng.NextDouble() * ((long)min - max)));
            return min;
        }
        // Both ends inclusive.
        public static float Range(float min, float max) { return min + (max - min) * value; }
    }
}
