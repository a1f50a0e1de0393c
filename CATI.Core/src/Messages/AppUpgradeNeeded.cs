/*
 * Message with no payload; its type alone is the signal.
 */
using GarmeRia.Messaging.Common;

namespace CATI.Core.Messages
{
    public class AppUpgradeNeeded : MessageBase
    {
        public AppUpgradeNeeded()
        { }
    }
}
