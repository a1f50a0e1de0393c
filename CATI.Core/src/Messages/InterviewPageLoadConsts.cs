/*
 * Builds the message that asks the app to load the interview page. It packs the survey context and
 * dialing details into the message's ExtraData under the key constants declared here. Both the
 * context and the poll must be non-null; the phone number is optional.
 */
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Package.Survey.Models;
using System;
using System.Collections.Generic;

namespace CATI.Core.Messages
{
    public static class InterviewPageLoadConsts
    {
        /// <summary>
        /// Keys of the ExtraData dictionary. Its values are stored as plain objects, so readers
        /// cast them back.
        /// </summary>
        public static readonly string KEY_SURVEY_CONTEXT = "SurveyContext";
        public static readonly string KEY_COUNTRY_CODE = "CountryCode";
        public static readonly string KEY_SAMPLE_DIALER_TYPE = "SampleDialerType";
        public static readonly string KEY_PHONE_NUMBER = "PhoneNumber";
        public static readonly string KEY_RESUME_SURVEY = "ResumeSurvey";

        public static PageLoadMessage CreatePageLoadMessage(QuavivioSurveyContext surveyContext, Poll poll, string phoneNumber)
        {
            if (surveyContext == null)
            {
                throw new ArgumentNullException("surveyContext needs a value to load the interview page");
            }
            if (poll == null)
            {
                throw new ArgumentNullException("poll needs a value to load the interview page.");
            }

            var extraData = new Dictionary<string, object>() {
                { KEY_SURVEY_CONTEXT, surveyContext },
                { KEY_COUNTRY_CODE, poll?.CountryCode },
                { KEY_SAMPLE_DIALER_TYPE, poll?.DialerSampleType }
            };

            // The phone number key is left out entirely when the number is null or empty, so a
            // missing key means no number.
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                extraData[KEY_PHONE_NUMBER] = phoneNumber;
            }


            return new PageLoadMessage(PageLoad.Interview, extraData);
        }
    }
}
