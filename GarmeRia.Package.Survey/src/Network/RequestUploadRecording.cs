/*
 * Prepares call-recording uploads in two shapes. RequestUploadRecording sends the upload and
 * enumerator ids as request parameters, and its static BuildFormData builds the form fields.
 * RequestUploadRecordingGrpc gathers the same fields in a private dictionary through chained Add
 * calls and validates them. It serializes them to JSON for storage, then later restores them from
 * that JSON and streams the recording file as a series of CallsUploadRequest chunks. Storing needs
 * the constructor's list to hold one FileUploadData; replaying needs the stored JSON and a file
 * path.
 */
using System;
using System.Collections.Generic;
using GarmeRia.Network.Common.Models;

using System.Linq;
using QuaviVio.MobileWeb.gRPCService;

using Google.Protobuf;
using GarmeRia.Network.gRPC.Model;
using GarmeRia.FileSystem.Common;
using GarmeRia.Device.Extensions;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestUploadRecording : Request<ResponseUploadRecording>
    {
        public const RequestType TYPE = RequestType.Upload;
		public const string PATH = "api/enumerator/calls";

		public const string KEY_UPLOAD_ID = "uploadid";
		public const string KEY_ENUMERATOR_ID = "enumeratorid";

        public const string FORMDATA_USERPOLLSTATEID = "UserPollStateId";
        public const string FORMDATA_TRANSFERID = "TransferId";
        public const string FORMDATA_FILENAME = "CallFileName";
        public const string FORMDATA_ENUMERATORID = "EnumeratorId";
        public const string FORMDATA_CREATEDDATE = "CreatedDate";

        public const string FORMDATA_DEVICEMODEL = "DeviceModel";
        public const string FORMDATA_DEVICEVERSION = "DeviceVersion";
        public const string FORMDATA_DEVICEMANUFACTURER = "DeviceMangufacturer";
        public const string FORMDATA_CALLSTART = "CallStartUtc";

		/// <summary>
		/// A null or empty uploadId throws, while an empty enumeratorId is simply left out of the
		/// parameters.
		/// </summary>
		public RequestUploadRecording(string uploadId, string enumeratorId)
			: base(TYPE, PATH)
		{

			if (string.IsNullOrEmpty(uploadId))
			{
				throw new ArgumentNullException(nameof(uploadId));
			}

			AddParameter(KEY_UPLOAD_ID, uploadId);

			if (!string.IsNullOrEmpty(enumeratorId))
			{
				AddParameter(KEY_ENUMERATOR_ID, enumeratorId);
			}
		}

        /// <summary>
        /// Each of the four required strings throws ArgumentNullException when null or empty. The
        /// result is a new dictionary with the five required fields plus only the optional fields
        /// that have values.
        /// </summary>
        public static IDictionary<string, string> BuildFormData(string userPollStateId, string uploadName, string callFileName, string enumeratorId, 
                                                                DateTime createDate, 
                                                                string deviceModel = null, string deviceVersion = null,  string deviceManufacturer = null,
                                                                DateTime? startTimeUtc = null)
        {
            if(string.IsNullOrEmpty(userPollStateId))
            {
                throw new ArgumentNullException(nameof(userPollStateId));
            }

            if(string.IsNullOrEmpty(uploadName))
            {
                throw new ArgumentNullException(nameof(uploadName));
            }

            if (string.IsNullOrEmpty(callFileName))
            {
                throw new ArgumentNullException(nameof(callFileName));
            }

            if(string.IsNullOrEmpty(enumeratorId)) 
            {
                throw new ArgumentNullException(nameof(enumeratorId));
            }

            // TransferId is the file name up to its first dot, so "call.01.m4a" gives "call". A
            // name with no dot, or starting with a dot (index 0), is used whole.
            var transferId = callFileName;
            var index = callFileName.IndexOf('.');
            if(index > 0)
            {
                transferId = callFileName.Substring(0, index); 
            }   

            // CreatedDate is converted to UTC and written in the round-trip "o" format.
            var formData = new Dictionary<String, String>
            {
                { FORMDATA_USERPOLLSTATEID, userPollStateId },
				{ FORMDATA_TRANSFERID, transferId },
                { FORMDATA_FILENAME, callFileName },
                { FORMDATA_ENUMERATORID, enumeratorId },
                { FORMDATA_CREATEDDATE, createDate.ToUniversalTime().ToString("o") },
            };

            if (!string.IsNullOrEmpty(deviceModel))
            {
                formData.Add(FORMDATA_DEVICEMODEL, deviceModel);
            }
            if (!string.IsNullOrEmpty(deviceVersion))
            {
                formData.Add(FORMDATA_DEVICEVERSION, deviceVersion);
            }
            if (!string.IsNullOrEmpty(deviceManufacturer))
            {
                formData.Add(FORMDATA_DEVICEMANUFACTURER, deviceManufacturer);
            }
            // The start time is formatted as given, without the UTC conversion applied to
            // createDate, so its DateTimeKind decides whether "o" writes Z, an offset or neither.
            if(startTimeUtc!= null)
            {
                formData.Add(FORMDATA_CALLSTART, startTimeUtc.Value.ToString("o"));
            }

            return formData;
        }

        /// <summary>
        /// Returns an empty CallsUploadRequest with no fields set.
        /// </summary>
        public override IMessage GetGrpcMessage()
        {
            return new CallsUploadRequest();
        }
    }

    /// <summary>
    /// The gRPC form of the upload. Its fields live in _formData so the request can be stored as
    /// JSON and replayed later.
    /// </summary>
    public class RequestUploadRecordingGrpc : GrpcTransfer<ResponseUploadRecording> 
    {
        public const string GRPC_MAP_KEY = "callRecording";

        public const RequestType TYPE = RequestType.Upload;
		public const string PATH = "api/enumerator/calls";

        /// <summary>
        /// Built from GRPC_MAP_KEY with a grpc scheme prefix; PATH only goes to the base
        /// constructor.
        /// </summary>
        public override string Path => "grpc://" + GRPC_MAP_KEY;

        public const string KEY_UPLOAD_ID = "uploadid";
		public const string KEY_ENUMERATOR_ID = "enumeratorid";

        public const string FORMDATA_USERPOLLSTATEID = "UserPollStateId";
        public const string FORMDATA_TRANSFERID = "TransferId";
        public const string FORMDATA_FILENAME = "CallFileName";
        public const string FORMDATA_ENUMERATORID = "EnumeratorId";
        public const string FORMDATA_CREATEDDATE = "CreatedDate";
        public const string FORMDATA_DEVICEMODEL = "DeviceModel";
        public const string FORMDATA_DEVICEVERSION = "DeviceVersion";
        public const string FORMDATA_RECORDING_START_TIME = "CallStartUtc";
        public const string FORMDATA_DEVICEMANUFACTURER = "DeviceMangufacturer";

        /// <summary>
        /// Keyed by the lower-case upload and enumerator keys plus the FORMDATA_ keys. It is
        /// replaced wholesale when stored JSON is loaded.
        /// </summary>
        private Dictionary<String, String> _formData = new Dictionary<string, string>();

        /// <summary>
        /// The recording file to copy on store. It stays null when the constructor's list is not a
        /// single FileUploadData.
        /// </summary>
        private FileUploadData _upload;

        public RequestUploadRecordingGrpc() : base(TYPE, PATH)
        {
            
        }

        /// <summary>
        /// Adds uploadId and enumeratorId both as request parameters and into _formData. The
        /// _formData entries use the lower-case KEY_ names that CheckForMissingData and
        /// BuildGrpcMessage read.
        /// </summary>
        public RequestUploadRecordingGrpc(string uploadId, string enumeratorId, IList<UploadData> upload) 
            : this()
        {
			if(string.IsNullOrEmpty(uploadId))
			{
				throw new ArgumentNullException(nameof(uploadId));
			}

			AddParameter(KEY_UPLOAD_ID, uploadId);

			AddFormData(KEY_UPLOAD_ID, uploadId);
            if(!string.IsNullOrEmpty(enumeratorId))
            {
				AddParameter(KEY_ENUMERATOR_ID, enumeratorId);
                AddFormData(KEY_ENUMERATOR_ID, enumeratorId);
            }
            // Anything other than exactly one FileUploadData is logged as critical and leaves
            // _upload null, so a later StoreGrpcMessage throws. The ids already added stay in
            // place.
            if(upload.Count != 1 || !(upload[0] is FileUploadData))
            {
                Core.Log.Critical(nameof(RequestUploadRecordingGrpc) + " requires a single " + nameof(FileUploadData) + " in a list of " + nameof(UploadData) + " or it needs to be expanded to support more data");
                return;
            }

            _upload = upload[0] as FileUploadData;

        }

        public RequestUploadRecordingGrpc AddUserPollStateId(string userPollStateId)
        {
            return AddFormData(FORMDATA_USERPOLLSTATEID, userPollStateId);
        }

        /// <summary>
        /// The caller's upload name becomes TransferId as is, unlike BuildFormData, which derives
        /// TransferId from the file name.
        /// </summary>
        public RequestUploadRecordingGrpc AddUploadName(string uploadName)
        {
            return AddFormData(FORMDATA_TRANSFERID, uploadName);
        }

        public RequestUploadRecordingGrpc AddFileName(string fileName)
        {
            return AddFormData(FORMDATA_FILENAME, fileName);
        }

        /// <summary>
        /// Both date setters convert to UTC and write the round-trip "o" format.
        /// </summary>
        public RequestUploadRecordingGrpc AddCreatedDate(DateTime createdDate)
        {
            return AddFormData(FORMDATA_CREATEDDATE, (createdDate.ToUniversalTime().ToString("o")));
        }

        public RequestUploadRecordingGrpc AddDeviceModel(string deviceModel)
        {
            return AddFormData(FORMDATA_DEVICEMODEL, deviceModel);
        }

        public RequestUploadRecordingGrpc AddDeviceVersion(string version)
        {
            return AddFormData(FORMDATA_DEVICEVERSION, version);
        }

        public RequestUploadRecordingGrpc AddDeviceManufacturer(string manufacturer)
        {
            return AddFormData(FORMDATA_DEVICEMANUFACTURER, manufacturer);
        }

        public RequestUploadRecordingGrpc AddAudioRecordingStartTime(DateTime recordingStarted)
        {
            return AddFormData(FORMDATA_RECORDING_START_TIME, recordingStarted.ToUniversalTime().ToString("o"));
        }

        /// <summary>
        /// Uses the indexer, so adding a key twice keeps the last value. Returning this lets the
        /// Add calls chain.
        /// </summary>
        private RequestUploadRecordingGrpc AddFormData(string key, string value)
        {
            this._formData[key] = value;
            return this;
        }

        /// <summary>
        /// Returns true when something is missing and puts the missing labels, joined by commas, in
        /// missing (for example "UploadName,FileName"). Returns false with an empty string when all
        /// seven required keys are present. Only key presence is checked, so a key added with a
        /// null value counts as present. The three device fields are optional.
        /// </summary>
        public bool CheckForMissingData(out string missing)
        {
            missing = string.Empty;
            var missingKeys = new List<string>();
            if(!this._formData.ContainsKey(KEY_UPLOAD_ID)) 
            {
                missingKeys.Add("UploadId");
            }

            // Required here even though the constructor adds it only when it is non-empty, so an
            // empty enumeratorId makes every later build throw.
            if (!this._formData.ContainsKey(KEY_ENUMERATOR_ID))
            {
                missingKeys.Add(FORMDATA_ENUMERATORID);
            }

            if(!this._formData.ContainsKey(FORMDATA_USERPOLLSTATEID))
            {
                missingKeys.Add(FORMDATA_USERPOLLSTATEID);
            }

            if(!this._formData.ContainsKey(FORMDATA_TRANSFERID))
            {
                missingKeys.Add("UploadName");
            } 

            if(!this._formData.ContainsKey(FORMDATA_FILENAME))
            {
                missingKeys.Add("FileName");
            }

            if(!this._formData.ContainsKey(FORMDATA_CREATEDDATE))
            {
                missingKeys.Add(FORMDATA_CREATEDDATE);
            }

            if(!this._formData.ContainsKey(FORMDATA_RECORDING_START_TIME))
            {
                missingKeys.Add("CallStarteUtc");
            }

            if(missingKeys.Count == 0)
            {
                return false;
            }

            missing = String.Join(",", missingKeys);
            return true;
        }

        /// <summary>
        /// Throws KeyNotFoundException naming the missing fields; otherwise returns a new
        /// dictionary, so changes to it do not reach _formData.
        /// </summary>
        public IDictionary<string, string> GetFormData()
        {
            if(CheckForMissingData(out string missing))
            {
                throw new KeyNotFoundException(missing);
            }
            return _formData.ToDictionary(item => item.Key, item => item.Value);
        }

        public override IMessage GetGrpcMessage()
        {
           return BuildGrpcMessage();
        }

        /// <summary>
        /// Validation runs first, so the indexer reads below find every required key. The optional
        /// device fields fall back to empty strings.
        /// </summary>
        private CallsUploadRequest BuildGrpcMessage()
        {
            if (CheckForMissingData(out string missing))
            {
                throw new KeyNotFoundException(missing);
            }

            return new CallsUploadRequest()
            {
                UserPollStateId = _formData[FORMDATA_USERPOLLSTATEID],
                EnumeratorId = _formData[KEY_ENUMERATOR_ID],
                CallFileName = _formData[FORMDATA_FILENAME],
                TransferId = _formData[FORMDATA_TRANSFERID],
                CreatedDateStr = _formData[FORMDATA_CREATEDDATE],
                DeviceMangufacturer = _formData.GetValueOrDefault(FORMDATA_DEVICEMANUFACTURER) ?? "",
                DeviceModel = _formData.GetValueOrDefault(FORMDATA_DEVICEMODEL) ?? "",
                DeviceVersion = _formData.GetValueOrDefault(FORMDATA_DEVICEVERSION) ?? "",
                CallStartUtcStr = _formData[FORMDATA_RECORDING_START_TIME] ?? ""
            };
        }

        /// <summary>
        /// This JSON is what LoadStoredGrpcMessageAsync and DoStoredGrpcRequest deserialize back
        /// into _formData, and validation guarantees it holds every required key.
        /// </summary>
        public override string GetStoreData()
        {
            if(CheckForMissingData(out string missing))
            {
                throw new KeyNotFoundException(missing);
            }

            return NewtonSoft.JsonSerializer.SerializeObject(_formData);
        }

        /// <summary>
        /// Copies the recording into the app directory under its file name plus ".send" on a
        /// background task. It returns the source path at once, without waiting for the copy to
        /// finish.
        /// </summary>
        public override string StoreGrpcMessage(IFileSystemMobile fileSystem)
        {
            if(_upload == null)
            {
                throw new ArgumentNullException(nameof(_upload));
            }

            var streamFileDir = fileSystem.GetAppDirectory();
            var streamFileName = _upload.FileName + ".send";
            var fileLoc = System.IO.Path.Combine(_upload.Dir, _upload.FileName);
            ThreadHelper.RunOffUiThread(async () =>
            {
                var data = await System.IO.File.ReadAllBytesAsync(fileLoc);
                await fileSystem.WriteFileAsync(streamFileDir, streamFileName, data);
            });
            return fileLoc;
        }

        /// <summary>
        /// Replaces _formData with the stored JSON and builds one message without chunk data;
        /// filePath and fileSystem are not read.
        /// </summary>
        public override System.Threading.Tasks.Task<IMessage> LoadStoredGrpcMessageAsync(string uriPath, string data, string filePath, IFileSystemMobile fileSystem)
        {
            _formData = NewtonSoft.JsonSerializer.Deserialize<Dictionary<string, string>>(data);

            return System.Threading.Tasks.Task.FromResult<IMessage>(BuildGrpcMessage());
        }

        /// <summary>
        /// Replays a stored upload over a client-streaming call. It restores the fields, sends the
        /// file as chunk messages that each carry the full field set, closes the request stream,
        /// and then awaits the single reply.
        /// </summary>
        public override async System.Threading.Tasks.Task<IResponse> DoStoredGrpcRequest(string token, string uriPath, string data, string filePath, IFileSystemMobile fileSystm, GarmeRia.Network.gRPC.Service.GrpcService service, System.Threading.CancellationToken? cancellationToken = null)
        {
            ResponseUploadRecording response = null;
            try
            {
                // Like RequestCouchdbStore, the client is created against a fixed address.
                var client = service.GetEnumeratorClient("https://grpc.example");

                var metadata = GarmeRia.Network.gRPC.Service.GrpcService.GetMetadata(token);

                // The stored JSON overrides any fields set on this instance before the chunks are
                // built.
                _formData = NewtonSoft.JsonSerializer.Deserialize<Dictionary<string, string>>(data);

                var chunkSize = 4096;
                using (var requestStream = client.CallsUpload(metadata))
                {
                    using (var fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        var buffer = new byte[chunkSize];
                        int bytesRead;
                        // Read returns 0 at end of file, so an empty file sends no chunk before
                        // the stream is completed. The last chunk holds only bytesRead bytes:
                        // 10000 bytes go as 4096, 4096 and 1808.
                        while ((bytesRead = fileStream.Read(buffer, 0, chunkSize)) > 0)
                        {
                            var chunk = BuildGrpcMessage();
                            chunk.ChunkData = Google.Protobuf.ByteString.CopyFrom(buffer, 0, bytesRead);
                            await requestStream.RequestStream.WriteAsync(chunk);
                        }
                        await requestStream.RequestStream.CompleteAsync();

                        var reply = await requestStream;
                        // A reply without a TransferId is reported as Unknown even though the call
                        // itself completed.
                        if (reply == null || string.IsNullOrEmpty(reply?.TransferId))
                        {
                            response = GarmeRia.Network.gRPC.Service.GrpcService.ProcessResult<ResponseUploadRecording>(Grpc.Core.StatusCode.Unknown, reply?.ToString(), writeFile: false, null, null);
                        }
                        else
                        {
                            response = GarmeRia.Network.gRPC.Service.GrpcService.ProcessResult<ResponseUploadRecording>(Grpc.Core.StatusCode.OK, reply?.ToString(), writeFile: false, null, null);
                        }
                    }
                }
            }
            catch (Grpc.Core.RpcException ex)
            {
                // RPC failures keep their own status code and detail, while any other exception
                // becomes Aborted with its message.
                var code = ex.StatusCode;
                var error = ex.Status.Detail;
                response = GarmeRia.Network.gRPC.Service.GrpcService.ProcessResult<ResponseUploadRecording>(code, error, writeFile: false, null, null);
            }
            catch (Exception ex)
            {
                response = GarmeRia.Network.gRPC.Service.GrpcService.ProcessResult<ResponseUploadRecording>(Grpc.Core.StatusCode.Aborted, ex.Message, writeFile: false, null, null);
            }

            // if the response is NOT success then return null
            if (!response.IsSuccess())
            {
                response = null;
            }

            return response;
        } 
    }


}
