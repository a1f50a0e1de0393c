/*
 * Fetches one page of the polls assigned for quality checking. The reply is reduced to one entry
 * per poll id and ordered by that id.
 */
using CATI.Core.Models;
using GarmeRia.Network;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using System.Collections.Generic;
using System.Linq;

namespace CATI.Core.Network
{
	public class RequestQualityCheckAvailablePolls : Request<ResponseQualityCheckAvailablePolls>
	{
		public const RequestType TYPE = RequestType.Get;
		public const string PATH = "/api/qualitycheck/assignedpolls";

		/// <summary>
		/// Defaults to page 1, 100 items per page, and a 60000 ms timeout that is handed to the
		/// base request.
		/// </summary>
		public RequestQualityCheckAvailablePolls(int page = 1, int pageSize = 100, int timeoutMilliseconds = 60000)
			: base(TYPE, PATH, timeoutMilliseconds)
		{
			AddParameter("page", page);
			AddParameter("pageSzie", pageSize);
		}
	}

	public class ResponseQualityCheckAvailablePolls : ResponseSelfParse
	{
		public IList<QualityCheckPollInfo> Polls { get; set; }

		public override bool ParseResponse(int httpCode, string body)
		{
			HttpCode = httpCode;
			if (httpCode >= 200 && httpCode < 300)
			{
				var polls = JsonSerializer.Deserialize<IList<QualityCheckPollInfo>>(body);

				// Example: [A(7), B(3), C(7)] groups into 7:[A,C] and 3:[B]. Keeping each group's
				// first element and sorting gives [B(3), A(7)]. Codes outside 2xx leave Polls
				// null.
				var gattedPolls = polls.GroupBy(p => p.PollId, p => p);
				// just grab the first one
				Polls = gattedPolls.Select(g => g.First()).OrderBy(p => p.PollId).ToList();
			}
			return true;
		}
	}
}
