/*
 * Builds an interview-eligibility query for a poll, optionally narrowed by user id and mobile
 * number, either as query parameters on PATH or as an EligibleForInterviewRequest gRPC message
 * read back from those same parameters.
 */
using Grpc.Core;
using QuaviVio.MobileWeb.gRPCService;
using Google.Protobuf.WellKnownTypes;
using System;

using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestEligibilityCheck : Request<ResponseEligibilityCheck>
    {
        public const RequestType TYPE = RequestType.DataRead;
        public const string PATH = "api/enumerator/IsEligible";

        public const string KEY_POLL_ID = "pollId";
        public const string KEY_USER_ID = "userid";
        public const string KEY_PHONE_NUMBER = "mobileNumber";

        public RequestEligibilityCheck(long pollId, string userId, string phoneNumber) : base(TYPE, PATH, 0)
        {
            this.AddParameter(KEY_POLL_ID, pollId);
            this.AddParameter(KEY_USER_ID, userId);
            this.AddParameter(KEY_PHONE_NUMBER, phoneNumber);
        }

        public override Google.Protobuf.IMessage GetGrpcMessage()
        {
            // The poll id is stored as a long and converted to an unsigned value, so a negative id
            // throws OverflowException.
            var id = Convert.ToUInt64(this.GetParameter(KEY_POLL_ID));
            var user = (string)this.GetParameter(KEY_USER_ID);
            var number = (string)this.GetParameter(KEY_PHONE_NUMBER);
            var result = new EligibleForInterviewRequest()
            {
                PollId = id
            };
            // Null or empty strings are skipped, leaving the protobuf string fields at their empty
            // defaults, because assigning null to a generated protobuf string property throws.
            if (!string.IsNullOrEmpty(user))
            {
                result.UserId = user;
            }
            if (!string.IsNullOrEmpty(number))
            {
                result.MobileNumber = number;
            }
            return result;
        }
    }
}
