/*
 * Checks auth headers for a Token value. A null or empty value returns false, and any other value
 * returns true, with unknown kinds only logged.
 */
using GarmeRia.Core;
using System.Collections.Generic;

namespace GarmeRia.Network.Common.Services
{
    public static class GarmeRiaAuthHeaderValidator
    {
        public const string TOKEN = "Token";
        public const string AUTH_TOKEN_BASIC = "BASIC";
        public const string AUTH_TOKEN_MOBILE = "MOBILE";
        public const string AUTH_TOKEN_EMAIL = "Email";
        public const string AUTH_TOKEN_BEARER = "Bearer";

        public static bool IsValid(IDictionary<string, string> authHeaders)
        {
            // The indexer throws KeyNotFoundException when there is no Token key, so only a
            // present but empty value reaches the false return.
            var authToken = authHeaders[TOKEN];

            if (!string.IsNullOrEmpty(authToken))
            {
                // StartsWith here is case-sensitive, so "bearer x" matches no prefix and falls to
                // the logged branch, which still returns true.
                if (authToken.StartsWith(AUTH_TOKEN_MOBILE))
                {
                    return true;
                }
                else if (authToken.StartsWith(AUTH_TOKEN_BASIC))
                {
                    return true;
                }
                else if (authToken.StartsWith(AUTH_TOKEN_EMAIL))
                {
                    return true;
                }
                else if (authToken.StartsWith(AUTH_TOKEN_BEARER))
                {
                    return true;
                }
                else
                {
                    Log.Critical("GarmeRiaAuthHeaderValidator.IsValid failed. Unknown Token Type. The client is going to try to use it but fix this error.");
                    return true;
                }
            }

            Log.Critical("GarmeRiaAuthHeaderValidator.IsValid failed. There is no token");
            return false;
        }
    }
}
