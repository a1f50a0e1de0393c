/*
 * Message pairing a CatiPollMessageType with an extra-data dictionary; readers never see a null
 * ExtraData.
 */
using System;
using System.Collections.Generic;
using GarmeRia.Messaging.Common;

namespace CATI.Core.Messages
{
    public class CatiPollMessage : MessageBase
    {
        public CatiPollMessageType Type { get; }

        public IDictionary<string, object> ExtraData { get; }

        public CatiPollMessage(CatiPollMessageType type,
            IDictionary<string, object> extraData = null)
        {
            Type = type;
            // A null argument becomes an empty dictionary, so lookups need no null check.
            ExtraData = extraData ?? new Dictionary<string, object>();
        }
    }
}
