using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// One option of a question in one language.
    /// </summary>
    public class Answer
    {
        /// <summary>
        /// The option's code, stored as the answer.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// The option's text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// On a change-language question, the culture this option switches to.
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// On an open-url question, the keys that choose this option when the page sends them.
        /// </summary>
        public List<string> Triggers { get; set; }
    }
}
