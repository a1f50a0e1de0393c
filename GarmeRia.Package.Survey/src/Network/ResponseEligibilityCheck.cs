/*
 * Carries whether a respondent may be interviewed and, if not, a status string; FakeSuccess builds
 * a fresh HTTP 200 eligible response with no error each time it is read.
 */
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseEligibilityCheck : Response
    {
        public bool IsEligibleForInterview { get; set; }
        public string IneligibleStatus { get; set; }
        public static ResponseEligibilityCheck FakeSuccess
        {
            get
            {
                return new ResponseEligibilityCheck()
                {
                    HttpCode = 200,
                    IsEligibleForInterview = true,
                    IneligibleStatus = null,
                    NetworkEx = null,
                };
            }
        }
    }
}
