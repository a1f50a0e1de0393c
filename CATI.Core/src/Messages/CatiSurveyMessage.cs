/*
 * Message pairing a CatiSurveyAction with an optional outbound message and an extra-data
 * dictionary. The general constructor swaps a null dictionary for an empty one. The second
 * constructor fills the dictionary from IntervieweeData under the EXTRADATA_ keys.
 */
using System;
using System.Collections.Generic;
using CATI.Core.Models;
using GarmeRia.Core;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Messaging.Common;

namespace CATI.Core.Messages
{
    public class CatiSurveyMessage : MessageBase
    {
        public CatiSurveyAction Action { get; }

        public OutboundQuaviVioMessage OutboundMessage { get; }

        public IDictionary<string, object> ExtraData { get; }

        /// <summary>
        /// Keys into ExtraData; the interviewee constructor sets all of them except
        /// EXTRADATA_CULTURE.
        /// </summary>
        public static string EXTRADATA_USER_DEMOGRAPHICS = "IntervieweeData";
        public static string EXTRADATA_USER_ID = "UserId";
        public static string EXTRADATA_CULTURE = "Culture";
        public static string EXTRADATA_PHONENUMBER = "PhoneNumber";
        public static string EXTRADATA_SAMPLE = "Sample";

        public CatiSurveyMessage(
            CatiSurveyAction action,
            OutboundQuaviVioMessage outboundMessage = null,
            IDictionary<string, object> extraData = null)
        {
            Action = action;

            OutboundMessage = outboundMessage;

            ExtraData = extraData ?? new Dictionary<string, object>();
        }

        public CatiSurveyMessage(CatiSurveyAction action, IntervieweeData intervieweeData) 
        {
            // A wrong action is only logged as critical; construction still goes on with that
            // action.
            if (action != CatiSurveyAction.StartSurvey)
            {
                Log.Critical($"{nameof(CatiSurveyMessage)} constructor with {nameof(IntervieweeData)} is only valid for {nameof(CatiSurveyAction.StartSurvey)}");
            }

            Action = action;
            OutboundMessage = null;
            // Values are stored as they are: the demographics entry holds the interviewee's own
            // string dictionary. intervieweeData must not be null, since its members are read
            // here.
            ExtraData = new Dictionary<string, object>()
                {
                    { EXTRADATA_USER_DEMOGRAPHICS, intervieweeData.ExtraData },
                    { EXTRADATA_USER_ID, intervieweeData.UserId },
                    { EXTRADATA_PHONENUMBER, intervieweeData.PhoneNumberWithCountryCode },
                    { EXTRADATA_SAMPLE, intervieweeData.Sample }
                };
        }
    }
}
