namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// The respondent.
    /// </summary>
    public class ContextUser
    {
        /// <summary>
        /// The server's user id; 0 when unknown.
        /// </summary>
        public long UserId { get; set; }

        /// <summary>
        /// The user's guid.
        /// </summary>
        public string UserGuid { get; set; }

        /// <summary>
        /// The respondent's number.
        /// </summary>
        public string MobileNumber { get; set; }
    }
}
