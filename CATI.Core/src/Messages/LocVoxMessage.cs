using GarmeRia.Messaging.Common;

namespace CATI.Core.Messages
{
    /// <summary>
    /// The address LocVox found on a visit, for a poll.
    /// </summary>
    public class LocVoxMessage : MessageBase, ILocVoxMessage
    {
        /// <summary>
        /// The poll the message is for.
        /// </summary>
        public long? PollId { get; set; }

        /// <summary>
        /// The address LocVox sends, as JSON.
        /// </summary>
        public string Bfl { get; set; }
    }
}
