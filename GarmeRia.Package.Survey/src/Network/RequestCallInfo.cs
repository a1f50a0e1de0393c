/*
 * Declares the call-info upload: a NetUpload request to PATH answered by ResponseCallInfo, with
 * the nested PostData body that bundles a poll state id, a file directory, the recorded CallInfo
 * and the device's IDeviceInfo.
 */
using GarmeRia.AudioRecording.Models;
using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestCallInfo : Request<ResponseCallInfo>
    {
        public const RequestType TYPE = RequestType.NetUpload;
        public const string PATH = "/api/enumerator/callsinfo";

        public RequestCallInfo() : base(TYPE, PATH)
        {

        }

        public class PostData
        {

            public PostData() { }

            public PostData(string callUploadId)
            {
                // The id is the upload id with "info" appended, so an upload id of "abc" gives
                // "abcinfo".
                this.id = callUploadId + "info";
            }

            public string id { get; set; }

            public string UserPollStateId { get; set; }

            public string FileDir { get; set; }

            public CallInfo CallInfo { get; set; }

            public IDeviceInfo DeviceInfo { get; set; }
        }
    }
}
