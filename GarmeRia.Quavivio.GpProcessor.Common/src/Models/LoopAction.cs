using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// A loop: the questions repeat once per combination of its options' fields.
    /// </summary>
    public class LoopAction
    {
        /// <summary>
        /// The most passes; 0 for no limit.
        /// </summary>
        public int MaxLoops { get; set; }

        /// <summary>
        /// The options whose fields are combined.
        /// </summary>
        public List<LoopActionOption> LoopActionOptions { get; set; } = new List<LoopActionOption>();
    }
}
