using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// How call-backs of a poll work.
    /// </summary>
    public class CallBackSettings
    {
        /// <summary>True when a call-back may resume after the day it was made.</summary>
        public bool resumePastMidnight { get; set; }

        /// <summary>The texts read on a call-back, by language.</summary>
        public Dictionary<string, VerificationResource> verificationResource { get; set; } = new Dictionary<string, VerificationResource>();
    }
}
