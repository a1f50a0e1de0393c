/*
 * Requests the survey context for one poll, sending the id under the pollIds key, and rebuilds it
 * as a FetchPollRequest for the gRPC route.
 */
using GarmeRia.Network.Common.Models;
using QuaviVio.MobileWeb.gRPCService;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestQuaviVioSurveyContext : Request<ResponseQuaviVioSurveyContext>
    {
        public const RequestType TYPE = RequestType.DataRead;

        public const string PATH = "api/quavivio/polls";

        public const string KEY_POLL_ID = "pollIds";

        public RequestQuaviVioSurveyContext(long pollId) :
        base(TYPE, PATH)
        {
            this.AddParameter(KEY_POLL_ID, pollId);
        }

        public override Google.Protobuf.IMessage GetGrpcMessage()
        {
            // The unboxing cast needs the parameter to still hold the long stored by the
            // constructor.
            return new FetchPollRequest() { PollId = (long)GetParameter(KEY_POLL_ID) };
        }
    }
}
