using System.Collections.Generic;
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;

namespace GarmeRia.Package.Survey.Network
{
    /// <summary>
    /// Parses the body as a flat map from answer code to count.
    /// </summary>
    public class ResponseDistributionData : ResponseSelfParse
    {
        /// <summary>
        /// Key is the value of the answer codes
        /// Value is the count of the number of people who selected those answers
        /// </summary>
        public Dictionary<string, int> Data { get; set; }


        public override bool ParseResponse(int httpCode, string body)
        {
            this.HttpCode = httpCode;

            // The body must be a JSON object whose values are integers. Any other shape fails
            // during deserialization.
            this.Data = JsonSerializer.Deserialize<Dictionary<string, int>>(body);

            // Returns true even for a non-2xx code. Callers must check HttpCode.
            return true;
        }
    }

}
