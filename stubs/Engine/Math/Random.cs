// Stand-in for the Unity engine's Random.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random rng = new System.Random();
        private static readonly object gate = new object();

        // Both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // max exclusive; with min > max the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            lock (gate)
            {
                if (minInclusive < maxExclusive)
                {
                    return rng.Next(minInclusive, maxExclusive);
                }
                if (minInclusive == maxExclusive)
                {
                    return minInclusive;
                }
                return rng.Next(maxExclusive + 1, minInclusive + 1);
            }
        }

        // In [0, 1], both ends inclusive.
        public static float value
        {
            get
            {
                lock (gate)
                {
                    return (float)(rng.Next() / (double)(int.MaxValue - 1));
                }
            }
        }
    }
}
