/*
 * Checks interview eligibility by unique code instead of phone number and returns the same
 * ResponseEligibilityCheck as RequestEligibilityCheck; it sends only query parameters, defines no
 * GetGrpcMessage override, and its poll key is the lower-case pollid.
 */
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{

    public class RequestUniqucodeEligibilityCheck : Request<ResponseEligibilityCheck>
    {
        public const RequestType TYPE = RequestType.DataRead;
        public const string PATH = "api/enumerator/UniqueCodeIsEligible";

        public const string KEY_POLL_ID = "pollid";
        public const string KEY_USER_ID = "userid";
        public const string KEY_UNIQUE_CODE = "uniqueCode";

        public RequestUniqucodeEligibilityCheck(long pollId, string userId, string uniqueCode) : base(TYPE, PATH, 0)
        {
            AddParameter(KEY_POLL_ID, pollId);
            AddParameter(KEY_USER_ID, userId);
            AddParameter(KEY_UNIQUE_CODE, uniqueCode);
        }

    }
}
