using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// An option matched by an answer.
    /// </summary>
    public class ResponseMatch
    {
        /// <summary>
        /// The option's code.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// The code before any recoding.
        /// </summary>
        public string OriginalCategory { get; set; }

        /// <summary>
        /// The values taken from the answer.
        /// </summary>
        public List<MatchedValue> MatchedValues { get; set; } = new List<MatchedValue>();
    }
}
