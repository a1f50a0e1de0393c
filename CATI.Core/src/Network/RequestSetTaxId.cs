/*
 * Posts an interviewer's tax id in a Data body and takes a generic reply.
 */
using GarmeRia.Network;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;

namespace CATI.Core.Network
{
	public class RequestSetTaxId : Request<ResponseGeneric>
	{
		public const RequestType TYPE = RequestType.Post;
		public const string PATH = "/api/interviewerbilling/settaxid";

		public RequestSetTaxId() : base(TYPE, PATH) { }

		public class Data
		{
			public string TaxId { get; set; }
		}
	}
}
