namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// A value taken from an answer.
    /// </summary>
    public class MatchedValue
    {
        /// <summary>
        /// The value.
        /// </summary>
        public string Value { get; set; }
    }
}
