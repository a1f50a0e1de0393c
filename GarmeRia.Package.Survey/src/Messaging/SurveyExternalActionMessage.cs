using System.Collections.Generic;
using GarmeRia.Messaging.Common;

namespace GarmeRia.Package.Survey.Messaging
{
    /// <summary>
    /// A survey question asks the app to carry out an action.
    /// </summary>
    public class SurveyExternalActionMessage : MessageBase
    {
        /// <summary>
        /// Creates the message.
        /// </summary>
        public SurveyExternalActionMessage(SurveyExternalActionType actionType, IDictionary<string, object> extraData = null)
        {
            ActionType = actionType;
            ExtraData = extraData;
        }

        /// <summary>
        /// The action.
        /// </summary>
        public SurveyExternalActionType ActionType { get; }

        /// <summary>
        /// The action's values by name.
        /// </summary>
        public IDictionary<string, object> ExtraData { get; }
    }
}
