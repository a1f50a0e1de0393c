using System;

namespace GarmeRia.Core
{
    /// <summary>
    /// Shared Random so that only one Random object is created in the app.
    /// </summary>
    public static class Rand
    {
        private static Random _random;
        private static readonly object _lock = new object();

        /// <summary>
        /// Double-checked lazy creation, so that at most one Random is built even when several
        /// threads ask for it first at the same time.
        /// </summary>
        private static Random GetRandom()
        {
            if (_random == null)
            {
                lock (_lock)
                {
                    if (_random == null)
                    {
                        _random = new Random();
                    }
                }
            }

            return _random;
        }

        /// <summary>
        /// Returns random int
        /// </summary>
        /// <returns></returns>
        public static int Get()
        {
            // System.Random is not thread-safe, so the calls below are locked. Concurrent
            // callers share one instance.
            lock (_lock)
            {
                return GetRandom().Next();
            }
        }

        /// <summary>
        /// Returns random int between min and max.
        /// Inclusive of min, exclusive of max
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static int Get(int min, int max)
        {
            // Throws ArgumentOutOfRangeException when min is greater than max; when min equals max
            // it returns min.
            lock (_lock)
            {
                return GetRandom().Next(min, max);
            }
        }

        /// <summary>
        /// Returns randome double >= 0, and less than 1.0
        /// </summary>
        /// <returns></returns>
        public static double GetDouble()
        {
            lock (_lock)
            {
                return GetRandom().NextDouble();
            }
        }

        /// <summary>
        /// Fills buffer with random bytes
        /// </summary>
        /// <returns></returns>
        public static void GetBytes(byte[] buffer)
        {
            // A null buffer throws ArgumentNullException.
            lock (_lock)
            {
                GetRandom().NextBytes(buffer);
            }
        }
    }
}
