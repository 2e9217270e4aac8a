// Stand-in for the engine's Random: global random source, reseedable with InitState.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Rng = new System.Random();

        public static void InitState(int seed)
        {
            // System.Random drives the numbers here, so a given seed yields a different sequence
            // than Unity's own generator does for the same seed.
            s_Rng = new System.Random(seed);
        }

        // Uniform in [0, 1], both ends included.
        public static float value
        {
            get { return s_Rng.Next(0x1000001) / (float)0x1000000; }
        }

        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return s_Rng.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        [System.Obsolete("Use Random.Range instead")]
        public static float RandomRange(float min, float max)
        {
            return Range(min, max);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = insideUnitSphere;
                    if (v.sqrMagnitude > 1e-6f)
                    {
                        return v.normalized;
                    }
                }
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }
    }
}
