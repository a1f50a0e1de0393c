/*
 * Requests the survey language list from PATH with two boolean query parameters, active and isamd,
 * defaulting to true and false, parsed into ResponseSupportedLanguages.
 */
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestSurveyLanguages : Request<ResponseSupportedLanguages>
    {
        public const RequestType TYPE = RequestType.DataRead;

        public const string PATH = "api/config/languages";
        public const string KEY_ACTIVE = "active";
        public const string KEY_AMD = "isamd";

        public RequestSurveyLanguages(bool isActive = true, bool isAmd = false) : base(TYPE, PATH)
        {
            this.AddParameter(KEY_ACTIVE, isActive);
            this.AddParameter(KEY_AMD, isAmd);
        }

    }
}
