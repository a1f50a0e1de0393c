/*
 * Builds a device event object for a requested event type, giving each one the messaging service
 * passed in at construction. Only NetworkConnectivity has a case. Any other type is logged as an
 * error and gives null, so callers must expect null for unknown types.
 */
using System;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Core;
using GarmeRia.Device.Services.DeviceEvents;

namespace GarmeRia.Device.Services
{
    class DeviceEventFactory
    {
        private readonly IMessagingService _msgService;

        public DeviceEventFactory(IMessagingService msgService)
        {
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
        }

        public IDeviceEvent GetDeviceEvent(DeviceEventType eventType)
        {
            switch(eventType)
            {
                case DeviceEventType.NetworkConnectivity:
                    return new DeviceEventNetworkConnectivity(_msgService);
                default:
                    Log.Error(string.Format("No known constructor for type {0}.", eventType));
                    break;
            }
            // Reached only after the default case has logged the unknown type.
            return null;
        }

    }
}
