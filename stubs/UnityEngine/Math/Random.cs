// Stand-in for UnityEngine (maths): Random, backed by System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static int s_Seed = Environment.TickCount;
        private static System.Random s_Rng = new System.Random(s_Seed);

        public static int seed { get { return s_Seed; } set { InitState(value); } }
        /// <summary>
        /// Seeding restarts System.Random, so a given seed does not reproduce the sequence Unity's
        /// own generator yields for it.
        /// </summary>
        public static void InitState(int seed) { s_Seed = seed; s_Rng = new System.Random(seed); }

        // 0..1 inclusive.
        public static float value { get { return (float)(s_Rng.Next() / (double)(int.MaxValue - 1)); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        // min inclusive, max exclusive; min when they are equal; (max, min] when max < min.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            return min < max ? min + s_Rng.Next(max - min) : min - s_Rng.Next(min - max);
        }

        public static Vector2 insideUnitCircle
        {
            get { Vector2 p; do p = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f); return p; }
        }

        public static Vector3 insideUnitSphere
        {
            get { Vector3 p; do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f); return p; }
        }

        public static Vector3 onUnitSphere
        {
            get { Vector3 p; do p = insideUnitSphere; while (p.sqrMagnitude < 1e-4f); return p.normalized; }
        }

        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
