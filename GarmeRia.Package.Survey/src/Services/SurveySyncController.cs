using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.AudioRecording.Models;
using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Network;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Network;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarmeRia.Package.Survey.Services
{
    /// <summary>
    /// Queues the interviews' data for upload (transfer records in the survey database) and sends
    /// them: documents to the server's couch store, media files to its upload route. A record
    /// stays queued until its upload succeeds.
    /// </summary>
    public class SurveySyncController
    {
        /// <summary>The couch database of the interviews' states.</summary>
        public const string USER_POLL_STATE_DB = "app-userpollstate";

        /// <summary>The couch database of the full backups of finished interviews.</summary>
        public const string USER_POLL_STATE_BACKUP_DB = "app-userpollstate-backup";

        /// <summary>The couch database of single answers.</summary>
        public const string USER_RESPONSE_DB = "app-userresponse";

        private readonly SurveyDatabase _surveyDatabase;
        private readonly IGrpcService _grpcService;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;

        /// <summary>
        /// Creates the controller.
        /// </summary>
        public SurveySyncController(SurveyDatabase surveyDatabase, IGrpcService grpcService, IRestService restService, INetworkSettings networkSettings)
        {
            _surveyDatabase = surveyDatabase ?? throw new ArgumentNullException(nameof(surveyDatabase));
            _grpcService = grpcService ?? throw new ArgumentNullException(nameof(grpcService));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
        }

        /// <summary>
        /// Queues the interview's state for upload.
        /// </summary>
        public void QueueUpdate(ContextUserPollState userPollState)
        {
            Queue(userPollState, userPollState.Id, userPollState.Id, USER_POLL_STATE_DB);
        }

        /// <summary>
        /// Queues one answer for upload.
        /// </summary>
        public void QueueUpdate(ContextUserResponse userResponse)
        {
            Queue(userResponse, userResponse._id ?? userResponse.Id, null, USER_RESPONSE_DB);
        }

        /// <summary>
        /// Queues a full backup of the interview's state for upload.
        /// </summary>
        public void QueueFullBackup(ContextUserPollState userPollState)
        {
            Queue(userPollState, userPollState.Id, userPollState.Id, USER_POLL_STATE_BACKUP_DB);
        }

        /// <summary>
        /// Queues the media file path/fileName, the answer to question questionId of the
        /// context's interview, for upload.
        /// </summary>
        public async Task QueueMediaUpdate(string path, string fileName, string contentType, QuavivioSurveyContext context, string questionId)
        {
            var formData = new Dictionary<string, string>
            {
                { "imgfilename", fileName },
                { "contentType", contentType },
                { "userPollStateId", context.UserPollState?.Id },
                { "questionId", questionId }
            };
            await _surveyDatabase.Transfers.InsertAsync(new TransferRecord
            {
                UserPollStateId = context.UserPollState?.Id,
                Path = RequestSendMedia.PATH,
                Data = JsonConvert.SerializeObject(formData),
                FilePath = System.IO.Path.Combine(path, fileName),
                CreatedUtc = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Queues the call recording path/filename (shown as displayName) of the context's
        /// interview for upload, with when and on which device it was made.
        /// </summary>
        public async Task QueueRecordingUpdateAsync(QuavivioSurveyContext surveyContext, string uploadId, string path, string filename, string displayName, string memeType,
            DateTime startUtcTime, string startDeviceModel, string startDeviceVersion, string startDeviceManufacturer, DateTime? callStartUtc = null)
        {
            var userPollStateId = surveyContext.UserPollState?.Id;
            var formData = RequestUploadRecording.BuildFormData(userPollStateId, uploadId, displayName, surveyContext.UserPollState?.EnumeratorId,
                startUtcTime, startDeviceModel, startDeviceVersion, startDeviceManufacturer, callStartUtc);
            formData[RequestUploadRecording.KEY_UPLOAD_ID] = uploadId;
            formData["contentType"] = memeType;
            await _surveyDatabase.Transfers.InsertAsync(new TransferRecord
            {
                UserPollStateId = userPollStateId,
                Path = RequestUploadRecording.PATH,
                Data = JsonConvert.SerializeObject(formData),
                FilePath = System.IO.Path.Combine(path, filename),
                CreatedUtc = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Queues for upload how the recording uploadId of the context's interview was made and
        /// on which device.
        /// </summary>
        public void QueueRecordingCallInfo(QuavivioSurveyContext surveyContext, string uploadId, CallInfo callInfo, IDeviceInfo deviceInfo)
        {
            var postData = new RequestCallInfo.PostData(uploadId)
            {
                UserPollStateId = surveyContext.UserPollState?.Id,
                CallInfo = callInfo,
                DeviceInfo = deviceInfo
            };
            _surveyDatabase.Transfers.Insert(new TransferRecord
            {
                UserPollStateId = postData.UserPollStateId,
                Path = RequestCallInfo.PATH,
                Data = JsonConvert.SerializeObject(postData),
                CreatedUtc = DateTime.UtcNow
            });
        }

        private void Queue(object item, string id, string userPollStateId, string database)
        {
            var document = JObject.FromObject(item);
            document["_id"] = id;
            var request = new RequestCouchdbStore(document.ToString(Formatting.None), database);
            _surveyDatabase.Transfers.Insert(new TransferRecord
            {
                UserPollStateId = userPollStateId,
                Path = request.Path,
                Data = request.GetStoreData(),
                CreatedUtc = DateTime.UtcNow
            });
        }

        /// <summary>
        /// The queued uploads.
        /// </summary>
        public async Task<IList<TransferRecord>> GetPendingTransfersAsync()
        {
            return await _surveyDatabase.Transfers.AllRecordsAsync();
        }

        /// <summary>
        /// The queued uploads of the interview.
        /// </summary>
        public async Task<IList<TransferRecord>> GetUnfinishedTransferRecords(string userPollStateId)
        {
            return (await GetPendingTransfersAsync()).Where(r => r.UserPollStateId == userPollStateId).ToList();
        }

        /// <summary>
        /// How many uploads of the interview are queued.
        /// </summary>
        public async Task<int> GetPendingTransfersCountAsync(string userPollStateId)
        {
            return (await GetUnfinishedTransferRecords(userPollStateId)).Count;
        }

        /// <summary>
        /// Whether any upload is queued.
        /// </summary>
        public async Task<bool> HasPendingTransfersAsync()
        {
            return (await GetPendingTransfersAsync()).Count > 0;
        }

        /// <summary>
        /// The interviews with queued uploads.
        /// </summary>
        public async Task<IList<string>> GetUnsyncedUserPollStateIdsAsync()
        {
            return (await GetPendingTransfersAsync()).Select(r => r.UserPollStateId).Where(id => id != null).Distinct().ToList();
        }

        /// <summary>
        /// Marks records left in progress (by a stopped upload) as waiting again.
        /// </summary>
        public async Task ResetInProgressRecordsAsync()
        {
            foreach (var record in (await GetPendingTransfersAsync()).Where(r => r.InProgress))
            {
                record.InProgress = false;
                await _surveyDatabase.Transfers.UpdateAsync(record);
            }
        }

        /// <summary>
        /// Uploads one queued record; on success it leaves the queue, else it stays with the
        /// failure's code.
        /// </summary>
        public async Task<ResponseString> TransferDataAsync(TransferRecord record, IProgressUpdate progress = null, CancellationToken? cancellationToken = null)
        {
            var table = _surveyDatabase.Transfers;
            record.InProgress = true;
            await table.UpdateAsync(record);
            progress?.UpdateProgressStatus(ProgressChangedStatus.Start);

            var resp = record.Path == RequestSendMedia.PATH ? await SendMediaAsync(record, progress, cancellationToken)
                : record.Path == RequestUploadRecording.PATH ? await SendRecordingAsync(record, progress, cancellationToken)
                : record.Path == RequestCallInfo.PATH ? await SendCallInfoAsync(record, cancellationToken)
                : await SendCouchDocumentAsync(record, cancellationToken);

            record.InProgress = false;
            if (resp.IsSuccess())
            {
                await table.DeleteAsync(record);
                progress?.UpdateProgressStatus(ProgressChangedStatus.PostDownloadSuccess);
            }
            else
            {
                record.LastHttpCode = resp.HttpCode;
                await table.UpdateAsync(record);
                progress?.UpdateProgressStatus(ProgressChangedStatus.PostDownloadError);
            }
            return resp;
        }

        private async Task<ResponseString> SendCouchDocumentAsync(TransferRecord record, CancellationToken? cancellationToken)
        {
            var request = new RequestCouchdbStore();
            await request.LoadStoredGrpcMessageAsync(record.Path, record.Data, record.FilePath, null);
            var resp = await _grpcService.StoreCouchDbDocument(_networkSettings.gRPCEndpoint, request, _networkSettings.AuthProvider, cancellationToken);
            return new ResponseString { HttpCode = resp.HttpCode, NetworkEx = resp.NetworkEx, Data = resp.Id };
        }

        private async Task<ResponseString> SendMediaAsync(TransferRecord record, IProgressUpdate progress, CancellationToken? cancellationToken)
        {
            var formData = JsonConvert.DeserializeObject<Dictionary<string, string>>(record.Data);
            var upload = new FileUploadData(System.IO.Path.GetDirectoryName(record.FilePath), System.IO.Path.GetFileName(record.FilePath), formData["contentType"]);
            var resp = await new RequestSendMedia(upload).DoRequestAsync(formData, _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider, false, progress, cancellationToken);
            return new ResponseString { HttpCode = resp.HttpCode, NetworkEx = resp.NetworkEx, Data = resp.UploadAddress };
        }

        private async Task<ResponseString> SendRecordingAsync(TransferRecord record, IProgressUpdate progress, CancellationToken? cancellationToken)
        {
            var formData = JsonConvert.DeserializeObject<Dictionary<string, string>>(record.Data);
            var request = new RequestUploadRecording(formData[RequestUploadRecording.KEY_UPLOAD_ID], formData[RequestUploadRecording.FORMDATA_ENUMERATORID]);
            var upload = new FileUploadData(System.IO.Path.GetDirectoryName(record.FilePath), System.IO.Path.GetFileName(record.FilePath), formData["contentType"]);
            var resp = await _restService.PostMultiPartFormAsync<ResponseUploadRecording>(request.GetUri(_networkSettings.ApiEndpoint), formData, new List<UploadData> { upload },
                _networkSettings.AuthProvider, false, progress, cancellationToken);
            return new ResponseString { HttpCode = resp.HttpCode, NetworkEx = resp.NetworkEx, Data = resp.UploadAddress };
        }

        private async Task<ResponseString> SendCallInfoAsync(TransferRecord record, CancellationToken? cancellationToken)
        {
            var uri = new RequestCallInfo().GetUri(_networkSettings.ApiEndpoint);
            var resp = await _restService.PostStringAsync<ResponseCallInfo>(uri, record.Data, "application/json", _networkSettings.AuthProvider, false, null, cancellationToken);
            return new ResponseString { HttpCode = resp.HttpCode, NetworkEx = resp.NetworkEx, Data = resp.Message };
        }

        /// <summary>
        /// Uploads the interview's queued records; true when all went.
        /// </summary>
        public async Task<bool> TransferDataAsync(string userPollStateId)
        {
            var success = true;
            foreach (var record in await GetUnfinishedTransferRecords(userPollStateId))
            {
                success &= (await TransferDataAsync(record)).IsSuccess();
            }
            return success;
        }

        /// <summary>
        /// Uploads every queued record, reporting how many of them are done (and the fraction, 0 to 1).
        /// </summary>
        public async Task TransferAllUnsyncedDataAsync(IProgressUpdate progress)
        {
            var records = await GetPendingTransfersAsync();
            progress?.UpdateProgressStatus(ProgressChangedStatus.Start, records.Count);
            for (int i = 0; i < records.Count; i++)
            {
                await TransferDataAsync(records[i]);
                progress?.UpdateProgressStatus(ProgressChangedStatus.Update, records.Count, i + 1, (i + 1) / (double)records.Count);
            }
            progress?.UpdateProgressStatus(ProgressChangedStatus.Finish, records.Count, records.Count, 1);
        }

        /// <summary>
        /// Run after the periodic upload of the data-transfer queue: records a stopped upload left
        /// in progress wait again, then every interview record still queued is sent, so the
        /// interviews' sync state follows the upload run.
        /// </summary>
        public async Task ProcessDataTransferResults()
        {
            await ResetInProgressRecordsAsync();
            await TransferAllUnsyncedDataAsync(null);
        }
    }
}
