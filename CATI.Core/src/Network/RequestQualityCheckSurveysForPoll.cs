/*
 * Requests one page of quality-check callbacks for a poll and parses the reply into
 * QualityCheckData entries. Paging values that are not positive are rejected up front.
 */
using System;
using GarmeRia.Network;
using System.Collections.Generic;
using CATI.Core.Models;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;

namespace CATI.Core.Network
{
	public class RequestQualityCheckSurveysForPoll : Request<ResponseQualityCheckSurveysForPoll>
	{
		public const RequestType TYPE = RequestType.Get;
		public const string PATH = "/api/qualitycheck/callbacks";

		public RequestQualityCheckSurveysForPoll(long pollId, int page = 1, int pageSize = 100) : base(TYPE, PATH)
		{
			// A zero or negative page or pageSize throws ArgumentOutOfRangeException before any
			// parameter is added, so no request object is produced.
			if (page <= 0)
			{
				throw new ArgumentOutOfRangeException($"{nameof(page)} needs to be greater than or equal to 1. {nameof(page)} is {page}");
			}
			if (pageSize <= 0)
			{
				throw new ArgumentOutOfRangeException($"{nameof(pageSize)} needs to be greater than or equal to 1. {nameof(pageSize)} is {pageSize}");
			}
			AddParameter("pollId", pollId);
			AddParameter("page", page);
			AddParameter("pageSize", pageSize);
		}
	}

	public class ResponseQualityCheckSurveysForPoll : ResponseSelfParse
	{
		public IList<QualityCheckData> QualityChecks { get; set; }

		/// <summary>
		/// Always records the status code. The body is read only for 2xx codes, leaving
		/// QualityChecks null otherwise, and true is returned in every case.
		/// </summary>
		public override bool ParseResponse(int httpCode, string body)
		{
			HttpCode = httpCode;
			if (httpCode >= 200 && httpCode < 300)
			{
				QualityChecks = JsonSerializer.Deserialize<IList<QualityCheckData>>(body);
			}
			return true;
		}
	}
}
