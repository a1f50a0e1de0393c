// Stand-in for Xamarin.Essentials.PermissionException.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A permission was not granted.
    /// </summary>
    public class PermissionException : Exception
    {
        /// <summary>The exception with a message.</summary>
        public PermissionException(string message) : base(message)
        {
        }
    }
}
