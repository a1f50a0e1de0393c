using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// The settings of a Conjoint question.
    /// </summary>
    public class ConjointAction
    {
        /// <summary>
        /// The attributes to combine.
        /// </summary>
        public List<string> Attributes { get; set; }

        /// <summary>
        /// Versions per respondent.
        /// </summary>
        public int VersionsPerUser { get; set; }

        /// <summary>
        /// Sets per respondent; 0 for no limit.
        /// </summary>
        public int SetsPerUser { get; set; }
    }
}
