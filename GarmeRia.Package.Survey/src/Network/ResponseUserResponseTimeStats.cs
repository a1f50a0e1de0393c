/*
 * Parses its own body as a JSON array of time-stats items. ParseResponse records the HTTP code
 * first, whatever its value, and then fills List. On any parse error it keeps the exception in
 * NetworkEx, returns false and leaves List unchanged, which is null on a fresh instance.
 */
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using System;
using System.Collections.Generic;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseUserResponseTimeStats : IResponseSelfParse
    {

        public int HttpCode { get; set; }
        public Exception NetworkEx { get; set; }
        public IList<UserResponseTimeStatsItem> List { get; private set; }
        public bool IsGrpc { get; set; } = false;
        public bool ParseResponse(int httpCode, string body)
        {
            HttpCode = httpCode;

            try
            {
                List = JsonSerializer.Deserialize<IList<UserResponseTimeStatsItem>>(body);
                return true;
            }
            catch (Exception ex)
            {
                NetworkEx = ex;
                return false;
            }
        }
    }
}
