/*
 * Parses a quota-check reply by deserializing the body into a second ResponseQuotaCheck and
 * copying only its IsQuotaReached flag, plus the HTTP code, onto this instance.
 */
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseQuotaCheck : ResponseSelfParse
    {
        public bool IsQuotaReached { get; set; }

        public override bool ParseResponse(int httpCode, string body)
        {
            this.HttpCode = httpCode;

            var serverResponse = JsonSerializer.Deserialize<ResponseQuotaCheck>(body);

            IsQuotaReached = serverResponse.IsQuotaReached;

            return true;
        }

    }
}
