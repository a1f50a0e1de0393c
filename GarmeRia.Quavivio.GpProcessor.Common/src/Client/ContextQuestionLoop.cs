namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// The loop pass in progress.
    /// </summary>
    public class ContextQuestionLoop
    {
        /// <summary>
        /// The pass id.
        /// </summary>
        public string LoopId { get; set; }
    }
}
