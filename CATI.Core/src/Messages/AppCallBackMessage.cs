/*
 * Message carrying only an AppCallBackMessageType, set once by the constructor and read-only
 * afterwards.
 */
using System;
using GarmeRia.Messaging.Common;

namespace CATI.Core.Messages
{
    public class AppCallBackMessage : MessageBase
    {
        public AppCallBackMessageType Type { get; }

        public AppCallBackMessage(AppCallBackMessageType type)
        {
            Type = type;
        }
    }
}
