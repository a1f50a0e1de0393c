/*
 * Requests quota results for one poll, storing the id as a string parameter and parsing it into
 * the unsigned id of a GetQuotaResultsRequest for the gRPC route.
 */
using Grpc.Core;
using QuaviVio.MobileWeb.gRPCService;
using Google.Protobuf.WellKnownTypes;
using System;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Network;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestQuotaResults : Request<ResponseQuotaResults>
    {
        public const RequestType TYPE = RequestType.DataRead;
        public const string PATH = "api/quota/results";
        /// <summary>
        /// REQUIRED
        /// </summary>
        public const string KEY_POLL_ID = "pollId";

        public RequestQuotaResults(string pollId) :
        base(TYPE, PATH)
        {
            this.AddParameter(KEY_POLL_ID, pollId);
        }

        public override Google.Protobuf.IMessage GetGrpcMessage()
        {
            // "42" becomes 42; a non-numeric id throws FormatException and a negative one throws
            // OverflowException.
            return new GetQuotaResultsRequest() { PollId = Convert.ToUInt64(this.GetParameter(KEY_POLL_ID)) };
        }
    }

}
