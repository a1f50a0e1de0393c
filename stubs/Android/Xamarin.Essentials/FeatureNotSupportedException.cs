// Stand-in for Xamarin.Essentials.FeatureNotSupportedException.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The feature is not supported on this device.
    /// </summary>
    public class FeatureNotSupportedException : Exception
    {
        /// <summary>The exception with a message.</summary>
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }
}
