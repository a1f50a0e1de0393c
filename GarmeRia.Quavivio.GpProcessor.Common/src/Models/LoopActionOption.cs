using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// One loop option: the fields to loop over, or the question whose chosen answers give them.
    /// </summary>
    public class LoopActionOption
    {
        /// <summary>
        /// The question whose chosen categories are the loop's fields.
        /// </summary>
        public string QuestionName { get; set; }

        /// <summary>
        /// The configured fields, used when the question gives none.
        /// </summary>
        public List<string> Fields { get; set; } = new List<string>();
    }
}
