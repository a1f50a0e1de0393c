namespace GarmeRia.Network.Common.Services
{
    /// <summary>
    /// Receives the progress of a transfer: its stage, total size, bytes moved so far and the
    /// fraction done (0 to 1).
    /// </summary>
    public interface IProgressUpdate
    {
        /// <summary>
        /// Reports one step of a transfer.
        /// </summary>
        void UpdateProgressStatus(ProgressChangedStatus status, long totalSize = 0, long transfered = 0, double progressPercent = 0);
    }
}
