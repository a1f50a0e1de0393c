/*
 * Requests a page from the lastsurveys endpoint as page and pagesize query parameters, defaulting
 * to page 1 of 20, answered by ResponseLastSurveys; the size key here is all lower-case.
 */
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestPollUserPollsLastSurveys : Request<ResponseLastSurveys>
    {
        public const RequestType TYPE = RequestType.DataRead;

        public const string PATH = "api/quavivio/lastsurveys";

        public const string KEY_PAGE = "page";

        public const string KEY_PAGESIZE = "pagesize";

        public RequestPollUserPollsLastSurveys(int page = 1, int pageSize = 20) :
        base(TYPE, PATH)
        {
            this.AddParameter(KEY_PAGE, page);
            this.AddParameter(KEY_PAGESIZE, pageSize);
        }
    }
}
