namespace GarmeRia.DataTransfer.Models
{
    /// <summary>
    /// State of a queued transfer.
    /// </summary>
    public enum DataTransferStatus
    {
        /// <summary>Waiting to be sent (again).</summary>
        Queued = 0,
        /// <summary>Sent; the server accepted it.</summary>
        Sent = 1,
    }
}
