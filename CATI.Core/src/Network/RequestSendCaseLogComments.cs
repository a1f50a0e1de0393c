/*
 * Posts a case-log comment for a poll and a user poll state. The reply says whether the post
 * succeeded and lists the recipients.
 */
using GarmeRia.Network;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using System.Collections.Generic;

namespace CATI.Core.Network
{
	public class RequestSendCaseLogComments : Request<CaseLogCommentsData>
	{
		public const RequestType TYPE = RequestType.Post;
		public const string PATH = "/api/enumerator/caselog/sendcomments";

		public RequestSendCaseLogComments() : base(TYPE, PATH) { }

		public class PostData
		{
			public string UserPollStateId { get; set; }
			public string PollId { get; set; }
			public string Comment { get; set; }
		}
	}

	public class CaseLogCommentsData : Response
	{
		public bool Success { get; set; }
		/// <summary>
		/// Starts as an empty list, so it stays non-null unless something assigns null to it.
		/// </summary>
		public List<string> Receipients { get; set; } = new List<string>();
	}
}
