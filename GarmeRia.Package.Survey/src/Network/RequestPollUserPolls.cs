/*
 * Requests one page of PollUserPoll entries from PATH through query parameters, defaulting to page
 * 1 with 100 items and includeAppInstall false.
 */
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestPollUserPolls : Request<ResponsePaged<PollUserPoll>>
    {
        public const RequestType TYPE = RequestType.DataRead;

        public const string PATH = "api/quavivio/surveys";

        public const string KEY_PAGE = "page";

        public const string KEY_PAGESIZE = "pageSize";

        public const string KEY_STATE = "state";

        public const string KEY_INCLUDE_APP_INSTALL = "includeAppInstall";

        public RequestPollUserPolls(int page = 1, int pageSize = 100, string state = null, bool includeAppInstall = false) :
        base(TYPE, PATH)
        {
            this.AddParameter(KEY_PAGE, page);
            this.AddParameter(KEY_PAGESIZE, pageSize);
            // The state filter is sent only when given, so null means no state parameter at all,
            // while page, pageSize and includeAppInstall are always sent.
            if (state != null)
                this.AddParameter(KEY_STATE, state);
            this.AddParameter(KEY_INCLUDE_APP_INSTALL, includeAppInstall);
        }
    }

}
