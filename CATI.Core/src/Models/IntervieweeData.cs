/*
 * Interviewee record received as a network Response. ExtraData starts as an empty dictionary
 * rather than null. CatiSurveyMessage's interviewee constructor copies its user ID, phone number,
 * sample and ExtraData into message data.
 */
using System.Collections.Generic;
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Models
{
    public class IntervieweeData : Response
    {
        public string TaskType { get; set; }
        public bool IsEligible { get; set; }
        public string IneligibleStatus { get; set; }
        public string UserId { get; set; }
        public string PhoneNumberWithCountryCode { get; set; }
        public string Sample { get; set; }
        public string UniqueCode { get; set; }
        public IDictionary<string, string> ExtraData { get; set; } = new Dictionary<string, string>();
    }
}
