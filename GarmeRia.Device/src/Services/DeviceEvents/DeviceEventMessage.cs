/*
 * Empty base class that lets every device event message travel as a MessageBase.
 */
using GarmeRia.Messaging.Common;

namespace GarmeRia.Device.Services.DeviceEvents
{
    public abstract class DeviceEventMessage: MessageBase
    {

    }
}
