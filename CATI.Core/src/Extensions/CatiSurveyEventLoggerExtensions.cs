/*
 * Turns device and recording events (phone call status, dial requests, location fixes and errors,
 * recording actions) into calls on SurveyEventLogger.AddEvent, grouped under three event types:
 * phone, location and recording. Each method wraps its call in a try/catch and passes any
 * exception to RethrowIfDebug, so it does not leave the catch block directly. A location fix is
 * logged both as a dictionary of numeric fields and as a readable text summary.
 */
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.Package.Survey.Services;
using System;
using System.Collections.Generic;
using System.Text;

namespace CATI.Core.Extensions
{
    public static class CatiSurveyEventLoggerExtensions
    {
        /// <summary>
        /// Event type strings passed as the first argument to AddEvent. The phone status and dial
        /// methods share EVENT_PHONE_TYPE, and both location methods share EVT_LOCATION.
        /// </summary>
        private const string EVENT_PHONE_TYPE = "Phone";
        private const string EVT_LOCATION = "Location";
        private const string EVT_RECORDING = "Record";

        public static void AddEvent(this SurveyEventLogger logger, DeviceEventPhoneCallStatus phoneCallStatus)
        {
            try
            {
                // The status enum's name becomes the event name, and the status's own UTC time is
                // passed as the event time.
                logger.AddEvent(EVENT_PHONE_TYPE,
                                phoneCallStatus.Status.ToString(),
                                eventAt: phoneCallStatus?.TimeUtc);
            }
            catch (Exception ex)
            {
                ex.RethrowIfDebug();
            }
        }
        public static void AddDialEvent(this SurveyEventLogger logger, string phoneNumber)
        {
            try
            {
                logger.AddEvent(EVENT_PHONE_TYPE,
                "RequestDial",
                new Dictionary<string, object>() { { "Number", phoneNumber } });
            }
            catch (Exception ex)
            {
                ex.RethrowIfDebug();
            }
        }

        public static void AddEvent(this SurveyEventLogger logger, LocationMessage locationMessage)
        {
            try
            {
                // Builds the summary as "lat,lng[,alt](provider)[ accuracy m]". For example,
                // latitude 1.5, longitude 36.8, altitude 1700, provider gps and accuracy 12 give
                // "1.5,36.8,1700(gps) 12m" in a culture with point decimals. A missing location
                // gives "0,0(Unknown)".
                StringBuilder location = new StringBuilder();
                location.Append(locationMessage?.Location?.Latitude.ToString() ?? "0").Append(",")
                    .Append(locationMessage?.Location?.Longitude.ToString() ?? "0");
                // Altitude and accuracy are nullable, so the text includes them only when they are
                // present. The dictionary below uses 0.0 for them instead.
                if (locationMessage?.Location?.Altitude != null)
                {
                    location.Append(",").Append(locationMessage.Location.Altitude.ToString());
                }
                location.Append("(")
                    .Append(locationMessage?.Provider ?? "Unknown")
                    .Append(")");
                if (locationMessage?.Location?.AccuracyMeters != null)
                {
                    location.Append(" ").Append(locationMessage?.Location?.AccuracyMeters).Append("m");
                }
                // Null fields fall back to 0.0 or "Unknown", so the dictionary always has all five
                // keys. AtUtc is passed as the event time and the built summary as the text.
                logger.AddEvent(EVT_LOCATION,
                "Position",
                new Dictionary<string, object>() {
                { "Alt", locationMessage?.Location?.Altitude ?? 0.0 },
                { "Acc", locationMessage?.Location?.AccuracyMeters ?? 0.0 },
                { "Lat", locationMessage?.Location?.Latitude ?? 0.0 },
                { "Lng", locationMessage?.Location?.Longitude ?? 0.0 },
                { "Src", locationMessage?.Provider ?? "Unknown" },
                },
                locationMessage?.AtUtc,
                text: location.ToString()
                );
            }
            catch (Exception ex)
            {
                ex.RethrowIfDebug();
            }
        }

        public static void AddEvent(this SurveyEventLogger logger, LocationErrorMessage locationErrorMessage)
        {
            try
            {
                // Records the error enum name and the message. Unlike a location fix, no event
                // time is passed here.
                logger.AddEvent(EVT_LOCATION,
                "Error",
                new Dictionary<string, object>() { { "Err", locationErrorMessage.Error.ToString() }, { "Msg", locationErrorMessage.Message } }
                );
            }
            catch (Exception ex)
            {
                ex.RethrowIfDebug();
            }
        }

        /// <summary>
        /// The action string becomes the event name, so callers choose it freely. The file and the
        /// type string are stored under "File" and "Meme".
        /// </summary>
        public static void AddRecordingEvent(this SurveyEventLogger logger, string action, string file, string memeType)
        {
            try
            {
                logger.AddEvent(EVT_RECORDING,
                     action,
                     new Dictionary<string, object>() { { "File", file }, { "Meme", memeType } }
                );
            }
            catch (Exception ex)
            {
                ex.RethrowIfDebug();
            }
        }
    }
}
