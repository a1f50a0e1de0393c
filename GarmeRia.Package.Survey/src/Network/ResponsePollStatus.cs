/*
 * Parses a JSON array body into a list of PollServerStatus entries and records the HTTP code;
 * ParseResponse reports success whenever deserialization returns.
 */
using System.Collections.Generic;
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using GarmeRia.Package.Survey.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponsePollStatus : ResponseSelfParse
    {
        public IList<PollServerStatus> List { get; private set; }

        public override bool ParseResponse(int httpCode, string body)
        {
            this.HttpCode = httpCode;

            // List can only be set here, so it reflects the last parsed body.
            this.List = JsonSerializer.Deserialize<IList<PollServerStatus>> (body);

            return true;
        }
    }
}
