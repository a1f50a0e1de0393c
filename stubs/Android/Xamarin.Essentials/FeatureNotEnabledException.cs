// Stand-in for Xamarin.Essentials.FeatureNotEnabledException.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The feature is not enabled on this device.
    /// </summary>
    public class FeatureNotEnabledException : Exception
    {
        /// <summary>The exception with a message.</summary>
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }
}
