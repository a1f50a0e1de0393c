/*
 * Requests a poll's sample, sending the poll id and an expiry stamp fixed at construction to the
 * next local midnight expressed in UTC, and rebuilds both as a FetchFetchSampleRequest.
 */
using System;
using GarmeRia.Network.Common.Models;
using QuaviVio.MobileWeb.gRPCService;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestQuaviVioSample : Request<ResponseQuaviVioSample>
    {
        public const RequestType TYPE = RequestType.DataRead;

        public const string PATH = "/api/enumerator/fetchsample";

        private const string KEY_POLLID = "pollId";

        private const string KEY_SAMPLE_EXPIRY = "sampleExiryDate";

        public RequestQuaviVioSample(long pollId) :
        base(TYPE, PATH)
        {
            this.AddParameter(KEY_POLLID, pollId);
            // The "u" format gives a universal sortable string ending in Z.
            this.AddParameter(KEY_SAMPLE_EXPIRY, DateTime.UtcNow.MidnightUTC().ToString("u"));
        }

        public override Google.Protobuf.IMessage GetGrpcMessage()
        {
            // The cast is an unbox, so the poll id parameter must still hold the long stored by
            // the constructor.
            return new FetchFetchSampleRequest()
            {
                PollId = (long)GetParameter(KEY_POLLID),
                SampleExiryDate = (string)GetParameter(KEY_SAMPLE_EXPIRY)
            };
        }
    }
}
