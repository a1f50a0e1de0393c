/*
 * Holds a mobile-number lookup result and turns a failed lookup into a short reason string for
 * reporting.
 */
using System.Collections.Generic;
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseLookupMobileNumber : Response
    {
        public string SessionToken { get; set; }

        public string UserId { get; set; }

        public int MCarrierId { get; set; }

        public IDictionary<string, string> UpiDemographics { get; set; }

        /// <summary>
        /// Stays false unless set, so a response that never sets it is treated as invalid by
        /// GetFailureReason.
        /// </summary>
        public bool IsValid { get; set; } = false;

        /// <summary>
        /// Checks run in order: a network exception wins over any code, then a 2xx code with
        /// IsValid false gives "Invalid", then 400, 401 and 403 map to named reasons, and any other
        /// code such as 500 gives "HttpCode-500".
        /// </summary>
        public string GetFailureReason()
        {
            if (NetworkEx != null)
            {
                return ("NetworkException");
            }

            if (this.HttpCode >= 200 && this.HttpCode < 300)
            {
                if (this.IsValid == false)
                    return ("Invalid");

                Log.Error("HttpCode is success and response is valid, don't know whh this is being called");
                return string.Empty;
            }

            if (this.HttpCode == 400)
                return ("BadPhoneNumber");
            if (this.HttpCode == 401)
                return ("EnumeratorAuthorization");
            if (this.HttpCode == 403)
                return ("EnumeratorForbidden");

            return $"HttpCode-{this.HttpCode}";
        }
    }
}
