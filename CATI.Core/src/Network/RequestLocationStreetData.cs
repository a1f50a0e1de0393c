/*
 * Builds a GET request for a fuzzy street search around a coordinate. The coordinate is sent both
 * as lat/lon and as the query text. The file also declares the response shape, which holds the
 * matched results and a summary.
 */
using CATI.Core.Models;
using GarmeRia.Core;
using GarmeRia.Network;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.NewtonSoft;
using System.Collections.Generic;
using System.Globalization;

namespace CATI.Core.Network
{
	public class RequestLocationStreetData : Request<ResponseLocationStreetData>
	{
		public RequestLocationStreetData(double lat, double lon, string lang, double radiusMeters = 5000d)
			: base(RequestType.Get, "api/maps/search/fuzzy")
		{
			// For example, lang "en-GB" maps to "en", which gives "en,NGT". A language that cannot
			// be mapped leaves only "NGT".
			string msLang = RequestLocationStreetDataDirect.ConvertGpLangToMsLang(lang);
			if (!string.IsNullOrEmpty(msLang))
			{
				msLang += ",";
			}
			msLang += "NGT";

			// Invariant culture keeps '.' as the decimal separator whatever the device locale is.
			AddParameter("lat", lat.ToString(CultureInfo.InvariantCulture));
			AddParameter("lon", lon.ToString(CultureInfo.InvariantCulture));
			AddParameter("query", lat.ToString(CultureInfo.InvariantCulture) + "," + lon.ToString(CultureInfo.InvariantCulture));
			AddParameter("limit", 100);
			AddParameter("radius", radiusMeters.ToString(CultureInfo.InvariantCulture));
			AddParameter("language", msLang);
			AddParameter("maxFuzzyLevel", 3);
			AddParameter("minFuzzyLevel", 1);
		}
	}
	public class ResponseLocationStreetData : Response
	{
		public IList<MsResult> results { get; set; }
		public MsSummary summary { get; set; }
	}
}
