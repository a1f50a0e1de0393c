/*
 * Looks up an enumerator's mobile number as a BackgroundSubmission to PATH, answered by
 * ResponseLookupMobileNumber. The caller fills the data property with a RequestData, and
 * GetGrpcMessage copies whichever of its three fields are set into an
 * EnumeratorLookupmobileRequest.
 */
using Grpc.Core;
using QuaviVio.MobileWeb.gRPCService;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestLookupMobileNumber : Request<ResponseLookupMobileNumber>
    {
        public const RequestType TYPE = RequestType.BackgroundSubmission;

        public const string PATH = "api/enumerator/v2/lookupmobile";

        public RequestLookupMobileNumber() : base(TYPE, PATH)
        {

        }

        /// <summary>
        /// May stay null, in which case GetGrpcMessage returns a request with every field empty.
        /// </summary>
        public RequestData data { get; set; }

        public class RequestData
        {
            public RequestData() { }

            /// <summary>
            /// Fills all three fields at once; the parameterless constructor leaves them null.
            /// </summary>
            public RequestData(string enumeratorId, string mobileNumber, string countryCode)
            {
                this.EnumeratorId = enumeratorId;
                this.MobileNumber = mobileNumber;
                this.CountryCode = countryCode;
            }

            public string EnumeratorId { get; set; }

            /// <summary>
            /// This is a string because it's a combination of [plusSign][regionalCode][mobilenumber]
            /// </summary>
            public string MobileNumber { get; set; }

            /// <summary>
            /// This is a two letter country code
            /// </summary>
            public string CountryCode { get; set; }
        }

        public override Google.Protobuf.IMessage GetGrpcMessage()
        {
            var result = new EnumeratorLookupmobileRequest();
            // Each field is copied only when non-null because generated protobuf string setters
            // reject null; a skipped field stays the empty string.
            if (this.data != null)
            {
                if (this.data.EnumeratorId != null)
                {
                    result.EnumeratorId = this.data.EnumeratorId;
                }
                if (this.data.MobileNumber != null)
                {
                    result.MobileNumber = this.data.MobileNumber;
                }
                if (this.data.CountryCode != null)
                {
                    result.CountryCode = this.data.CountryCode;
                }
            }
            return result;
        }

    }
}
