/*
 * Fetches the configured survey languages and parses them from the reply. By default it asks only
 * for active languages.
 */
using GarmeRia.Network;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using GarmeRia.Package.Survey.Models;
using System.Collections.Generic;

namespace CATI.Core.Network
{
	public class RequestSurveyLanguage : Request<ResponseSurveyLanguage>
	{
		public const RequestType TYPE = RequestType.Get;
		public const string PATH = "/api/config/surveylanguages";

		public RequestSurveyLanguage(bool active = true) : base(TYPE, PATH)
		{
			AddParameter("active", active);
		}
	}

	public class ResponseSurveyLanguage : ResponseSelfParse
	{
		public List<SurveyLanguage> SurveyLanguages { get; private set; }

		public override bool ParseResponse(int httpCode, string body)
		{
			// A code of 0 is treated as 200 with no list, so SurveyLanguages can be null even when
			// HttpCode reads 200. For any other code the body is parsed whatever the code's value.
			// Always returns true.
			if (httpCode == 0)
			{
				HttpCode = 200;
				SurveyLanguages = null;
			}
			else
			{
				HttpCode = httpCode;
				SurveyLanguages = JsonSerializer.Deserialize<List<SurveyLanguage>>(body);
			}
			return true;
		}
	}
}
