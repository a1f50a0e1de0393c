using System;
using GarmeRia.Messaging.Common;

namespace GarmeRia.Device.Models
{
    /// <summary>
    /// A position fix, sent through messaging to the subscribers of location updates.
    /// </summary>
    public class LocationMessage : MessageBase
    {
        /// <summary>
        /// Copy constructor; it copies the same Location reference.
        /// </summary>
        public LocationMessage(LocationMessage e)
            : this(e.AtUtc, e.Location, e.Provider)
        { }

        /// <summary>
        /// A fix taken at <paramref name="at"/> (UTC) from <paramref name="provider"/>.
        /// </summary>
        public LocationMessage(DateTime at, Location location, string provider = null)
        {
            AtUtc = at;
            Location = location;
            Provider = provider;
        }

        /// <summary>When the fix was taken (UTC).</summary>
        public DateTime AtUtc { get; }

        /// <summary>The position.</summary>
        public Location Location { get; }

        /// <summary>The provider that gave the fix, if known.</summary>
        public string Provider { get; }
    }
}
