/*
 * Requests the enumerator's project list by GET, with the reply exposing the projects as
 * PastPollRecord entries. The request also supplies a gRPC GetProjectsRequest with no fields set
 * as its gRPC message.
 */
using CATI.Core.Models;
using CATI.Core.Storage;
using GarmeRia.Core;
using GarmeRia.Network;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using System.Collections.Generic;

namespace CATI.Core.Network
{
	public class RequestPastPollData : Request<ResponsePastPollData>
	{
		private const RequestType TYPE = RequestType.Get;
		private const string PATH = "/api/enumerator/projects";

		public RequestPastPollData() : base(TYPE, PATH) { }

		public override Google.Protobuf.IMessage GetGrpcMessage()
		{
			return new QuaviVio.MobileWeb.gRPCService.GetProjectsRequest();
		}
	}
	public class ResponsePastPollData : Response
	{
		public IList<PastPollRecord> List { get; private set; }
	}
}
