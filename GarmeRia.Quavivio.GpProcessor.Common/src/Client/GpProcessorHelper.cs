using System;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// Small helpers of the processor.
    /// </summary>
    public static class GpProcessorHelper
    {
        /// <summary>
        /// A new response id.
        /// </summary>
        public static string GenerateUserResponseID()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// n choose k: the number of sets of k items out of n.
        /// </summary>
        public static double GetCombinationCount(this int n, int k)
        {
            double result = 1;
            for (int i = 1; i <= k; i++)
            {
                result = result * (n - k + i) / i;
            }
            return result;
        }
    }
}
