/*
 * Parses the reply for a single case log. An HTTP code of 0 is recorded as 200 with a null
 * CaseLog, and any other code deserializes the body.
 */
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;

namespace CATI.Core.Network
{
    public class ResponseCaseLog : ResponseSelfParse
    {
        public CaseLog CaseLog { get; private set; }

        public override bool ParseResponse(int httpCode, string body)
        {
            if (httpCode == 0)
            {
                HttpCode = 200;
                CaseLog = null;
            }
            else
            {
                HttpCode = httpCode;
                // There is no try/catch here, so malformed JSON throws out of ParseResponse
                // instead of landing in NetworkEx.
                CaseLog = JsonSerializer.Deserialize<CaseLog>(body);
            }

            return true;
        }
    }
}
