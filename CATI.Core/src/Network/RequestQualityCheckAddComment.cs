/*
 * Posts quality-check notes for a user poll state, tagged with a comment type. The reply is parsed
 * into a list of note records, each with an enumerator id, a creation time and the note text.
 */
using GarmeRia.Network;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using System;
using System.Collections.Generic;

namespace CATI.Core.Network
{
	public class RequestQualityCheckAddComment : Request<ResponseQualityCheckAddComment>
	{
		public const RequestType TYPE = RequestType.Post;
		public const string PATH = "/api/qualitycheck/savenotes";

		public RequestQualityCheckAddComment() : base(TYPE, PATH) { }

		/// <summary>
		/// Each member has an explicit number, so reordering the members does not change their
		/// values.
		/// </summary>
		public enum CommentType
		{
			Complete = 0,
			DoNotMatch = 1,
			DifferentRespondent = 2,
			Refused = 3
		}

		public class PostData
		{
			public PostData(CommentType type)
			{
				ResponseType = type;
			}

			public string UserPollStateId { get; set; }
			public string Notes { get; set; }
			/// <summary>
			/// Get-only, so the comment type is fixed when PostData is constructed.
			/// </summary>
			public CommentType ResponseType { get; }
		}
	}

	public class ResponseQualityCheckAddComment : ResponseSelfParse
	{
		public class RespData
		{
			public string EnumeratorId { get; set; }
			public DateTime CreatedDate { get; set; }
			public string Notes { get; set; }
		}

		public IList<RespData> Responses { get; private set; }

		/// <summary>
		/// Records the status code, and parses the body only for codes 200 to 299; for any other
		/// code Responses stays null. Always returns true.
		/// </summary>
		public override bool ParseResponse(int httpCode, string body)
		{
			HttpCode = httpCode;
			if (httpCode >= 200 && httpCode <= 299)
			{
				Responses = JsonSerializer.Deserialize<IList<RespData>>(body);
			}
			return true;
		}
	}
}
