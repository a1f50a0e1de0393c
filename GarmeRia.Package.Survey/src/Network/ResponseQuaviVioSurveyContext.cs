/*
 * Lets a survey context act as a network response by implementing IResponse and IResponseSelfParse
 * itself instead of deriving from a response base class.
 */
using System.Collections.Generic;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseQuaviVioSurveyContext : QuavivioSurveyContext, IResponseSelfParse, IResponse
    {
        public int HttpCode { get; set; }

        public System.Exception NetworkEx { get; set; }

        public IList<QuavivioSurveyContext> List { get; private set; }

        public bool IsGrpc { get; set; }

        /// <summary>
        /// Only HttpCode and List are filled; the context properties inherited from
        /// QuavivioSurveyContext are left untouched.
        /// </summary>
        public bool ParseResponse(int httpCode, string body)
        {
           //set the status code
            this.HttpCode = httpCode; 
            // Convert to the object
            this.List = JsonSerializer.Deserialize<IList<QuavivioSurveyContext>>(body);

            return true;
        }
    }
}
