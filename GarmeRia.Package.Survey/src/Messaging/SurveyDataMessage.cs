using GarmeRia.Messaging.Common;

namespace GarmeRia.Package.Survey.Messaging
{
    /// <summary>
    /// Tells subscribers that survey data changed.
    /// </summary>
    public class SurveyDataMessage : MessageBase
    {
        /// <summary>
        /// Creates the message.
        /// </summary>
        public SurveyDataMessage(SurveyDataMessageType type, long pollId)
        {
            Type = type;
            PollId = pollId;
        }

        /// <summary>
        /// What happened.
        /// </summary>
        public SurveyDataMessageType Type { get; }

        /// <summary>
        /// The poll concerned.
        /// </summary>
        public long PollId { get; }
    }
}
