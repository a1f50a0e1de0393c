/*
 * Requests one page of enumerators for a quality-check poll and parses the reply into
 * QualityCheckEnumeratorInfo entries.
 */
using CATI.Core.Models;
using GarmeRia.Network;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using System.Collections.Generic;

namespace CATI.Core.Network
{
	public class RequestQualityCheckPollEnumerators : Request<ResponseManagePollEnumerators>
	{
		public const RequestType TYPE = RequestType.Get;
		public const string PATH = "/api/qualitycheck/enumerators";

		/// <summary>
		/// Turns the numeric poll id into text and passes it to the string overload, so both
		/// overloads send the same pollId parameter.
		/// </summary>
		public RequestQualityCheckPollEnumerators(long pollId, int page = 1, int pageSize = 100) : this(pollId.ToString(), page, pageSize) { }

		public RequestQualityCheckPollEnumerators(string pollId, int page, int pageSize = 100) : base(TYPE, PATH)
		{
			AddParameter("pollId", pollId);
			AddParameter("page", page);
			AddParameter("pageSize", pageSize);
		}
	}

	public class ResponseManagePollEnumerators : ResponseSelfParse
	{
		public IList<QualityCheckEnumeratorInfo> Enumerators { get; set; }

		/// <summary>
		/// Parses the body only for 2xx codes; any other code leaves Enumerators null. Always
		/// returns true.
		/// </summary>
		public override bool ParseResponse(int httpCode, string body)
		{
			HttpCode = httpCode;
			if (httpCode >= 200 && httpCode < 300)
			{
				Enumerators = JsonSerializer.Deserialize<IList<QualityCheckEnumeratorInfo>>(body);
			}
			return true;
		}
	}
}
