namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// How an interview ended.
    /// </summary>
    public enum InterviewStatusE
    {
        Invalid,
        Completed,
        Incomplete
    }
}
