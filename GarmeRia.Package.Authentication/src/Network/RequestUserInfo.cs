/*
 * Builds a GET request to api/users that is answered as UserInfo.
 */
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Authentication.Network
{
    public class RequestUserInfo : GarmeRia.Network.Common.Models.Request<UserInfo>
    {
        public static readonly GarmeRia.Network.Common.Models.RequestType TYPE = GarmeRia.Network.Common.Models.RequestType.GET;

        public static readonly string PATH = "api/users";
        public static readonly string KEY_DEMOGRAPHICS = "includeDemographics";

        public RequestUserInfo(bool includeDemographics = true) : base(TYPE, PATH)
        {
            // The flag is always sent, as the literal "true" or "false", so demographics are
            // requested unless the caller passes false.
            AddParameter(KEY_DEMOGRAPHICS, includeDemographics ? "true" : "false");
        }
    }
}
