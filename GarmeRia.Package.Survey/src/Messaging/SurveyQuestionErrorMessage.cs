using GarmeRia.Messaging.Common;

namespace GarmeRia.Package.Survey.Messaging
{
    /// <summary>
    /// A survey question failed to show (for example its media cannot be played).
    /// </summary>
    public class SurveyQuestionErrorMessage : MessageBase
    {
        /// <summary>
        /// Creates the message.
        /// </summary>
        public SurveyQuestionErrorMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The error.
        /// </summary>
        public string Message { get; }
    }
}
