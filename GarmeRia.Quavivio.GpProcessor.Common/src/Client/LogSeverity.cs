namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// The severity of a processor log line.
    /// </summary>
    public enum LogSeverity
    {
        Info,
        Warn
    }
}
