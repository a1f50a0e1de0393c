/*
 * Builds a GET request for the app services configured for one country, answered as a
 * ResponseSupportServices list. The constructor rejects a missing country, and Path adds it as a
 * final segment. The service-name constants are plain strings kept alongside the request; nothing
 * in this class reads them.
 */
using System;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Authentication.Network
{
    public class RequestSupportedServices : GarmeRia.Network.Common.Models.Request<ResponseSupportServices>
    {
        private readonly string _country;
        
        public static readonly GarmeRia.Network.Common.Models.RequestType TYPE =
            GarmeRia.Network.Common.Models.RequestType.GET;

        public static readonly string PATH = "api/config/appservices";

        public static readonly string SERVICE_NAME_APP_REVIEW = "AppReview";
        public static readonly string SERVICE_NAME_APP_USAGE = "AppUsage";
        public static readonly string SERVICE_NAME_BILLBOARD_PHOTOGRAPHY = "BillboardPhotorgraphy";
        public static readonly string SERVICE_NAME_COMMUNITY_POLLS = "CommunityPolls";
        public static readonly string SERVICE_NAME_INVITE_A_FRIEND = "InviteFriend";
        public static readonly string SERVICE_NAME_MEDIA_INSIGHTS = "MediaInsights";
        public static readonly string SERVICE_NAME_PRICE_CHECK = "PriceCheck";
        public static readonly string SERVICE_NAME_SURVEY = "Survey";

        /// <summary>
        /// Throws ArgumentNullException for an empty string as well as for null, though a
        /// whitespace-only country is accepted.
        /// </summary>
        public RequestSupportedServices(string country) : base(TYPE, PATH)
        {
            if (string.IsNullOrEmpty(country))
            {
                throw new ArgumentNullException(nameof(country));
            }

            _country = country;
        }
        
        /// <summary>
        /// Computed on each read: for country "KE" the base path gets "/KE" appended, with the
        /// slash added here.
        /// </summary>
        public override string Path => base.Path + "/" + _country;
    }
}
