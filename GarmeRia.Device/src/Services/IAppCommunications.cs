using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeRia.Device.Services
{
    public interface IAppCommunications
    {
        /// <summary>
        /// Show a native notification in the background
        /// </summary>
        /// <param name="title">Notification title</param>
        /// <param name="message">Notification description/text</param>
        /// <param name="ExtraData">Hook/value bags/look ups</param>
        void ShowNotification( string title, string message, IDictionary<string, string> ExtraData = null );

        /// <summary>
        /// Schedule a notification to trigger based off the device's time
        /// </summary>
        /// <param name="timeLocal">Device time (local)</param>
        /// <param name="title">Notification title</param>
        /// <param name="message">Notification description/text</param>
        /// <param name="extraData">Hook/value bags/look ups</param>
        /// <returns>Notification id</returns>
        Task<string> ScheduleNotification(DateTime timeLocal, string title, string message, IDictionary<string, string> extraData = null);
    }
}
