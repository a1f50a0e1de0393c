/*
 * Message pairing an AppAction with an optional keyed data dictionary; ActionData stays null when
 * none is passed, unlike the other messages here.
 */
using System.Collections.Generic;
using GarmeRia.Messaging.Common;

namespace CATI.Core.Messages
{
    public class AppActionMessage : MessageBase
    {
        public AppAction AppAction { get; }
        public Dictionary<string, object> ActionData { get; }
        /// <summary>
        /// Key under which ActionData can hold a profile configuration process.
        /// </summary>
        public static readonly string UPDATE_PROFILE_CONFIG_KEY = "profileConfigProcess";

        public AppActionMessage(AppAction action, Dictionary<string, object> actionData = null)
        {
            AppAction = action;
            ActionData = actionData;
        }
    }
}
