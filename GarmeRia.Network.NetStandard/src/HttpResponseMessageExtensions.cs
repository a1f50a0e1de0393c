/*
 * Adds an extension that gives a response's status code as an integer, or -1 when the response is
 * null.
 */
using System.Net.Http;

namespace GarmeRia.Network.NetStandard
{
    public static class HttpResponseMessageExtensions
    {
        public static int GetStatusCodeInt(this HttpResponseMessage response)
        {
            if(response != null)
            {
                return (int)response.StatusCode;
            }

            return -1;
        }
    }
}
