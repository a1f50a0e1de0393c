/*
 * Requests a page of polls from PATH, 400 per page by default, with an optional comma-separated
 * list of extra poll ids under alsoInclude. The constructor stores everything as parameters, and
 * GetGrpcMessage reads those same parameters back into an EnumeratorSurveysRequest for the gRPC
 * route.
 */
using QuaviVio.MobileWeb.gRPCService;
using Google.Protobuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestPollsEnumerated : Request<ResponseCount<Poll>>
    {
        public const RequestType TYPE = RequestType.DataRead;

        public const string PATH = "api/enumerator/surveys";

        public const string KEY_PAGE = "page";

        public const string KEY_PAGESIZE = "pageSize";

        public const string KEY_ALSO_INCLUDE = "alsoInclude";

        public RequestPollsEnumerated(int page = 1, int pageSize = 400, IList<string> extraPollIds = null) :
        base(TYPE, PATH)
        {
            this.AddParameter(KEY_PAGE, page);
            this.AddParameter(KEY_PAGESIZE, pageSize);
            // A null or empty list adds no alsoInclude parameter; ["5", "9"] becomes "5,9", with a
            // comma written only before each item after the first.
            if (extraPollIds != null && extraPollIds.Count() > 0)
            {
                var pollIdsSb = new StringBuilder();
                foreach (var item in extraPollIds)
                {
                    if (pollIdsSb.Length > 0)
                        pollIdsSb.Append(",");
                    pollIdsSb.Append(item);
                }
                this.AddParameter(KEY_ALSO_INCLUDE, pollIdsSb.ToString());
            }
        }

        public override IMessage GetGrpcMessage()
        {
            var request = new EnumeratorSurveysRequest();
            // Page and page size become unsigned 32-bit values, so a negative value throws
            // OverflowException.
            request.Page = Convert.ToUInt32(this.GetParameter(KEY_PAGE));
            request.PageSize = Convert.ToUInt32(this.GetParameter(KEY_PAGESIZE));
            var alsoInclude = (string)this.GetParameter(KEY_ALSO_INCLUDE);
            if (!string.IsNullOrEmpty(alsoInclude))
            {
                request.AlsoInclude = alsoInclude;
            }
            return request;
        }
    }
}
