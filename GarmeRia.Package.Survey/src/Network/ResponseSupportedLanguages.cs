/*
 * Parses a JSON array body into a list of SurveyLanguage entries and records the HTTP code;
 * ParseResponse reports success whenever deserialization returns.
 */
using System.Collections.Generic;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using GarmeRia.Package.Survey.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseSupportedLanguages : ResponseSelfParse
    {
        public IList<SurveyLanguage> List { get; set; }

        public override bool ParseResponse(int httpCode, string body)
        {
            this.HttpCode = httpCode;

            this.List = JsonSerializer.Deserialize<IList<SurveyLanguage>>(body);

            return true;
        }
    }
}
