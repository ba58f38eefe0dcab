// Stand-in for the Unity engine (UnityEngine.Random): one System.Random behind every call; InitState reseeds it.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();
        static readonly object sync = new object();

        public static void InitState(int seed)
        {
            lock (sync) rng = new System.Random(seed);
        }

        // 0..1, both ends included.
        public static float value
        {
            get { lock (sync) return (float)(rng.Next() / (double)(int.MaxValue - 1)); }
        }

        // min inclusive, max exclusive (when max <= min: a value in (max, min], min when equal).
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            lock (sync)
            {
                if (min < max) return rng.Next(min, max);
                return (int)(rng.Next(max, min) + 1L);
            }
        }

        // Both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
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
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); }
        }

        // Uniformly distributed rotation (Shoemake).
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * Mathf.PI * 2f, u3 = value * Mathf.PI * 2f;
                float s1 = Mathf.Sqrt(1f - u1), s2 = Mathf.Sqrt(u1);
                return Quaternion.Normalize(new Quaternion(s1 * Mathf.Sin(u2), s1 * Mathf.Cos(u2), s2 * Mathf.Sin(u3), s2 * Mathf.Cos(u3)));
            }
        }
    }
}
