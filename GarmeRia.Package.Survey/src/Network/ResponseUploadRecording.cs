/*
 * The result of a recording upload: the transfer, response and poll-state ids, plus an upload
 * address.
 */
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
	public class ResponseUploadRecording : Response
	{
        public string TransferId { get; set; }

        public string UserResponseId { get; set; }

        public string UserPollStateId { get; set; }

        public string UploadAddress { get; set; }
    }
}
