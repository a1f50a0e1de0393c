using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// The settings of a Maxdiff question: sets of items out of the attributes.
    /// </summary>
    public class MaxdiffAction
    {
        /// <summary>
        /// The items to compare.
        /// </summary>
        public List<string> Attributes { get; set; }

        /// <summary>
        /// Items shown per set.
        /// </summary>
        public int NoOfItemsPerSet { get; set; }

        /// <summary>
        /// Sets per respondent; 0 for all.
        /// </summary>
        public int NoOfSetsPerRespondent { get; set; }

        /// <summary>
        /// True when sets are chosen so answers cannot contradict each other.
        /// </summary>
        public bool EnsureNoUserContradiction { get; set; }
    }
}
