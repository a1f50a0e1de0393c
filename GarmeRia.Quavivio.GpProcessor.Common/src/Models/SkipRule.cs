namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// A skip rule of a question: when Condition holds (see PathProcessor), the survey goes to
    /// the question named GoTo, or ends when GoTo is "END".
    /// </summary>
    public class SkipRule
    {
        /// <summary>
        /// The value that ends the survey.
        /// </summary>
        public const string End = "END";

        /// <summary>
        /// A path expression, e.g. "Q1 = 2" or "Age &gt; 17 and Q3 != no".
        /// </summary>
        public string Condition { get; set; }

        /// <summary>
        /// The name of the next question, or "END".
        /// </summary>
        public string GoTo { get; set; }
    }
}
