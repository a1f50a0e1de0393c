/*
 * Describes a paged case log list request with a 60-second timeout. It can go out as a GET with
 * query parameters or as a gRPC CaseLogsRequest built from those same stored parameters.
 */
using QuaviVio.MobileWeb.gRPCService;
using Google.Protobuf;
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class RequestCaseLogList : Request<ResponseCaseLogList>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "/api/caselog/list";
        public const int TIMEOUT_MS = 60_000;

        public RequestCaseLogList(int page, int pageSize, string pollId = null)
            : base(TYPE, PATH, TIMEOUT_MS)
        {
            AddParameter("page", page);
            AddParameter("pageSize", pageSize);

            // A null or empty pollId is left out, so no pollId parameter is sent.
            if (!string.IsNullOrEmpty(pollId))
            {
                AddParameter("pollId", pollId);
            }
        }

        public override IMessage GetGrpcMessage()
        {
            var grpcRequest = new CaseLogsRequest();
            grpcRequest.Page = (int)(GetParameter("page"));
            grpcRequest.PageSize = (int)(GetParameter("pageSize"));

            // The null check pairs with the constructor leaving pollId out, and the casts above
            // expect the int values the constructor stored.
            var pollIdLocal = GetParameter("pollId");
            if (pollIdLocal != null)
            {                
                grpcRequest.PollId = (string)pollIdLocal;
            }

            return grpcRequest;
        }
    }
}
