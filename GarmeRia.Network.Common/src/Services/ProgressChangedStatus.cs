namespace GarmeRia.Network.Common.Services
{
    /// <summary>
    /// The stage a transfer has reached, as reported to an IProgressUpdate.
    /// </summary>
    public enum ProgressChangedStatus
    {
        None,
        Start,
        PreDownload,
        StartedReading,
        Reading,
        Downloading,
        Update,
        Completed,
        End,
        Finish,
        PostDownloadSuccess,
        PostDownloadError,
    }
}
