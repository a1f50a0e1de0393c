namespace GarmeRia.Package.Survey.Models
{
    /// <summary>
    /// Where an interview stands on the device: from New through InProgress and Completed to
    /// synced with the server.
    /// </summary>
    public enum PollStatus
    {
        New,
        InProgress,
        Paused,
        Completed,
        CompleteDiagnostic,
        NotSynced,
        Syncing,
        Processing,
        Imported,
        Exported
    }
}
