/*
 * Maps an app language code onto a search-capable language and calls the Azure Maps fuzzy search
 * directly through IHttpService, then deserializes the reply into LocationStreetData.
 * RequestLocationStreetData shares the static language mapper here but builds its query through
 * the request pipeline instead. The remaining classes describe the search reply: results,
 * addresses, positions, viewports and a summary. They also hold the fixed language table, with a
 * flag marking which languages support search.
 */
using CATI.Core.Models;
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.NewtonSoft;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace CATI.Core.Network
{
	[Obsolete("Please use RequestLocationStreetData")]
	public class RequestLocationStreetDataDirect
	{
		private readonly IHttpService _httpService;

		private const string MS_FUZZY_SEARCH_URL = @"https://atlas.microsoft.com/search/fuzzy/json";
		private const string MS_API_VERSION = @"1.0";
		private const string MS_SUB_KEY = @"YOUR_AZURE_MAPS_SUBSCRIPTION_KEY";
		private const string MS_CLIENT_ID = @"YOUR_AZURE_MAPS_CLIENT_ID";
		private const int MS_LIMIT = 100;
		private const int MS_MAX_FUZZY = 3;
		private const int MS_MIN_FUZZY = 1;
		private const int MS_SEARCH_RADIUS_METERS = 50000;

		public RequestLocationStreetDataDirect(IHttpService httpService)
		{
			// Fails at construction, not at the first request, when no HTTP service is given.
			_httpService = httpService ?? throw new ArgumentNullException(nameof(httpService));
		}

		/// <summary>
		/// Returns the parsed reply, or null when the call reports failure or anything in the try
		/// block throws, so callers must check for null. The URL takes its limit, radius and fuzzy
		/// levels from the class constants.
		/// </summary>
		public async Task<LocationStreetData> DoRequest(double lat, double lon, int limit, string lang, double radiusMeters = MS_SEARCH_RADIUS_METERS)
		{
			LocationStreetData streetData = null;

			try
			{
				var latStr = lat.ToString(CultureInfo.InvariantCulture);
				var lonStr = lon.ToString(CultureInfo.InvariantCulture);
				var query = latStr + "," + lonStr;

				var msLang = ConvertGpLangToMsLang(lang);
				if (!string.IsNullOrEmpty(msLang))
				{
					msLang += ",";
				}
				msLang += "NGT";

				// The client id travels as a header, while the subscription key travels in the
				// query string.
				var headers = new Dictionary<string, string>() {
					{ "x-ms-client-id", MS_CLIENT_ID },
					{ "Accept", "*/*" }
				};

				var url = MS_FUZZY_SEARCH_URL +
					$"?api-version={MS_API_VERSION}&subscription-key={MS_SUB_KEY}" +
					string.Format("&query={0}&lat={1}&lon={2}&limit={3}", query, latStr, lonStr, MS_LIMIT) +
					string.Format("&maxFuzzyLevel={0}&minFuzzyLevel={1}", MS_MAX_FUZZY, MS_MIN_FUZZY) +
					string.Format("&radius={0}", MS_SEARCH_RADIUS_METERS) +
					$"&language={msLang}";

				var response = await _httpService.GetAsync(url, headers);
				if (response.IsSuccess())
				{
					streetData = JsonSerializer.Deserialize<LocationStreetData>(response.Data);
				}
				else
				{
					Log.Warning($"Request {MS_FUZZY_SEARCH_URL} failed");
				}
			}
			catch (Exception e)
			{
				Log.Error("Unexpected Exception", e);
				streetData = null;
			}

			return streetData;
		}

		/// <summary>
		/// Tries three lookups in order and stops at the first hit; each lookup searches only the
		/// languages flagged as search-capable. gpLang must not be null, because Contains and
		/// ToLower are called on it. The result is the bare language part of the matched code, or
		/// empty when nothing matches.
		/// </summary>
		public static string ConvertGpLangToMsLang(string gpLang)
		{
			var msLangToUse = string.Empty;
			var msLanguagesWithSearch = RequestLocationStreetConsts.MS_LANGUAGES.Where(ms => ms.searchSupport).ToList();

			// something like en-US
			if (string.IsNullOrEmpty(msLangToUse) && gpLang.Contains("-"))
			{
				var found = msLanguagesWithSearch.FirstOrDefault(ms => ms.id.Equals(gpLang));
				if (found != null)
				{
					msLangToUse = found.id;
				}
			}

			// something like en-US
			if (string.IsNullOrEmpty(msLangToUse))
			{
				// Doubles a bare code into a region form: "de" becomes "de-DE", which is in the
				// table.
				var searchValue = gpLang.ToLower() + "-" + gpLang.ToUpper();
				var found = msLanguagesWithSearch.FirstOrDefault(ms => ms.id.Equals(searchValue));
				if (found != null)
				{
					msLangToUse = found.id;
				}
			}

			// something like en
			if (string.IsNullOrEmpty(msLangToUse))
			{
				var searchValue = gpLang.ToLower();
				// Matches by prefix, so the first search-capable entry in table order wins. For
				// "en", the previous step tried "en-EN", which is absent, so this step takes
				// "en-AU". "ja" finds nothing, because "ja-JP" is not flagged for search.
				var found = msLanguagesWithSearch.FirstOrDefault(ms => ms.id.StartsWith(searchValue));
				if (found != null)
				{
					msLangToUse = found.id;
				}
			}

			// An unmapped language is only logged. The empty result makes callers send "NGT"
			// alone.
			if (string.IsNullOrEmpty(msLangToUse))
			{
				Log.Error($"Unable to map the GpLanguage {gpLang} to a MsLanguage that supports searching");
			}
			// azure does not like en-GB or en-US, only the language part is valid
			else if (msLangToUse.Contains('-'))
			{
				// Keeps the text before the first '-': "en-AU" becomes "en" and "es-419" becomes
				// "es". Regional variants therefore collapse to one code, so "pt-BR" and "pt-PT"
				// both give "pt".
				var bits = msLangToUse.Split('-');
				var part = bits.FirstOrDefault();
				if (!string.IsNullOrEmpty(part))
				{
					msLangToUse = part;
				}
			}

			return msLangToUse;
		}
	}

	/// <summary>
	/// Reply shape for the direct call. Its fields match those of ResponseLocationStreetData.
	/// </summary>
	public class LocationStreetData
	{
		public IList<MsResult> results { get; set; }
		public MsSummary summary { get; set; }
	}

	public class MsResult
	{
		public string type { get; set; }
		public string id { get; set; }
		public double score { get; set; }
		public double dist { get; set; }
		public MsAddress address { get; set; }
		public MsLatLong position { get; set; }
		public MsViewPort viewport { get; set; }
	}

	public class MsAddress
	{
		public string country { get; set; }
		public string countyCode { get; set; }
		public string countryCodeISO3 { get; set; }
		public string countrySubdivision { get; set; }
		public string countrySubdivisionName { get; set; }
		public string countrySecondarySubdivision { get; set; }
		public string municipality { get; set; }
		public string municipalitySubdivision { get; set; }
		public string localName { get; set; }
		public string postalCode { get; set; }
		public string streetName { get; set; }
		public string freeformAddress { get; set; }
	}

	public class MsSummary
	{
		public string query { get; set; }
		public string queryType { get; set; }
		public long queryTime { get; set; }
		public int numResults { get; set; }
		public int offset { get; set; }
		public int totalResults { get; set; }
		public int fuzzyLevel { get; set; }
		public MsLatLong geoBias { get; set; }
	}

	public class MsViewPort
	{
		public MsLatLong topLeftPoint { get; set; }
		public MsLatLong btmRightPoint { get; set; }
	}

	public class MsLatLong
	{
		public double lat { get; set; }
		public double lon { get; set; }
	}

	/// <summary>
	/// One entry of the language table. ConvertGpLangToMsLang only chooses entries whose
	/// searchSupport is true.
	/// </summary>
	public class MsLanguage
	{
		public MsLanguage()
		{
		}

		public MsLanguage(string id, string name, bool searchSupport)
		{
			this.id = id;
			this.name = name;
			this.searchSupport = searchSupport;
		}

		public string id { get; set; }
		public string name { get; set; }
		public bool searchSupport { get; set; }
	}

	public static class RequestLocationStreetConsts
	{
		/// <summary>
		/// Order matters here: the prefix step in ConvertGpLangToMsLang takes the first
		/// search-capable id that starts with the requested code. Ids are compared
		/// case-sensitively. The NGT entries are not search-capable, so the mapper never returns
		/// them; callers append NGT themselves.
		/// </summary>
		public static readonly MsLanguage[] MS_LANGUAGES = new MsLanguage[] {
			new MsLanguage("af-ZA","Afrikaans", true),
			new MsLanguage("ar-SA","Arabic",true),
			new MsLanguage("bn-BD","Bangla",false),
			new MsLanguage("bs-BA","Bosnian",false),
			new MsLanguage("eu-ES","Basque",true),
			new MsLanguage("bg-BG","Bulgarian",true),
			new MsLanguage("ca-ES","Catalan",true),
			new MsLanguage("zh-CN","Chinese Simplified",true),
			new MsLanguage("zh-HK","Chinese Hong Kong",false),
			new MsLanguage("zh-TW","Chinese Taiwan",true),
			new MsLanguage("hr-HR","Croatian",true),
			new MsLanguage("cs-CZ","Czech",true),
			new MsLanguage("da-DK","Danish",true),
			new MsLanguage("nl-BE","Dutch Belgium",true),
			new MsLanguage("nl-NL","Dutch Netherlands",true),
			new MsLanguage("en-AU","English Austrailia",true),
			new MsLanguage("en-NZ","English New Zealand",true),
			new MsLanguage("en-GB","English Great Britain",true),
			new MsLanguage("en-US","Enlish USA",true),
			new MsLanguage("et-EE","Estonian",true),
			new MsLanguage("fil-PH","Filipino",false),
			new MsLanguage("fi-FI","Finnish",true),
			new MsLanguage("fr-FR","French",true),
			new MsLanguage("fr-CA","French Canada",true),
			new MsLanguage("gl-ES","Galician",true),
			new MsLanguage("de-DE","German",true),
			new MsLanguage("el-GR","Greek",true),
			new MsLanguage("gu-IN","Gujarati",true),
			new MsLanguage("he-IL","Hebrew",true),
			new MsLanguage("is-IS","Icelandic",false),
			new MsLanguage("id-ID","Indonesian",true),
			new MsLanguage("it-IT","Italian",true),
			new MsLanguage("ja-JP","Japanese",false),
			new MsLanguage("kn-IN","Kannada",false),
			new MsLanguage("kk-KZ","Kazakh",true),
			new MsLanguage("ko-KR","Korean",false),
			new MsLanguage("es-419","Latin America Spanish",true),
			new MsLanguage("lv-LV","Latvian",true),
			new MsLanguage("lt-LT","Lithuanian",true),
			new MsLanguage("mk-MK","Macedonian",false),
			new MsLanguage("ms-MY","Malay Latin",true),
			new MsLanguage("mr-IN","Marathi",false),
			new MsLanguage("nb-NO","Norwegian Bokmål",true),
			new MsLanguage("NGT","Neutral Ground Truth",false),
			new MsLanguage("NGT-Latn","Neutral Ground Truth Latin",false),
			new MsLanguage("pl-PL","Polish",true),
			new MsLanguage("pt-BR","Portuguese Brazil",true),
			new MsLanguage("pt-PT","Portuguese Portugal",true),
			new MsLanguage("pa-IN","Punjabi",false),
			new MsLanguage("ro-RO","Romanaian",true),
			new MsLanguage("ru-RU","Russian",true),
			new MsLanguage("sr-RS","Serbian Cyrillic",true),
			new MsLanguage("sr-latn","Serbian Latin",false),
			new MsLanguage("sk-SK","Slovak",true),
			new MsLanguage("sl-SI","Slovenian",true),
			new MsLanguage("es-ES","Spanish",true),
			new MsLanguage("es-MX","Spanish Mexico",false),
			new MsLanguage("sv-SE","Swedish",true),
			new MsLanguage("ta-IN","Tamil India",false),
			new MsLanguage("te-IN","Telugu India",false),
			new MsLanguage("th-TH","Thai",true),
			new MsLanguage("tr-TR","Turkish",true),
			new MsLanguage("uk-UA","Ukrainian",true),
			new MsLanguage("ur-PK","Urdu",false),
			new MsLanguage("uz-Latn-UZ","Uzbek",false),
			new MsLanguage("vi-VN","Vietnamese",true) };
	}
}
