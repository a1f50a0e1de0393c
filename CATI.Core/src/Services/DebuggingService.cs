/*
 * Collects the app's rotated log files and crash log, uploads them with any caller attachments,
 * then posts a support request that lists the uploaded addresses.
 * SendSupportEmailWithAttachmentsAsync runs the whole path: it gathers files, hands them to
 * SendAttachmentsAsync (which calls SendAttachment once per file, in order), checks for
 * cancellation, and passes the file-to-address map to SendSupportEmailAsync. SendSupportEmailAsync
 * can also be called on its own with results from an earlier SendAttachmentsAsync call. Uploads
 * and the final request share the same rest service, API endpoint and authentication provider from
 * the network settings.
 */
using System;
using GarmeRia.Core;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Network;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.AuthenticationEmail.Models;
using CATI.Core.Reporting;
using CATI.Core.Storage;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;

namespace CATI.Core.Services
{
    /// <summary>
    /// Builds and sends support requests carrying device, package and user details, recent logs and
    /// uploaded files.
    /// </summary>
    public class DebuggingService
    {
        /// <summary>
        /// The loop below runs for i = 0 and i = 1, so it looks only for gpi.log and gpi.1.log;
        /// raising this adds gpi.2.log and onward.
        /// </summary>
        const int MAX_LOGS = 2;

        readonly IFileSystemMobile _fileSystem;
        readonly IRestService _restService;
        readonly INetworkSettings _networkSettings;
        readonly IAppUserData _userData;
        readonly IDeviceInfo _deviceInfo;
        readonly IDeviceService _deviceService;
        readonly IPackageInfo _packageInfo;
        /// <summary>
        /// Supplies the signed-in enumerator, used for the email fallback, the request's
        /// EnumeratorId and the UserId upload header.
        /// </summary>
        readonly EnumeratorService _enumeratorService;
        readonly AppDatabase _appDatabase;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException naming it.
        /// </summary>
        public DebuggingService(IFileSystemMobile fileSystem,
                                IRestService restService,
                                INetworkSettings networkSettings,
                                IAppUserData userData,
                                IDeviceInfo deviceInfo,
                                IDeviceService deviceService,
                                IPackageInfo packageInfo,
                                EnumeratorService enumeratorService,
                                AppDatabase appDatabase)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));

            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _userData = userData ?? throw new ArgumentNullException(nameof(userData));
            _deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _packageInfo = packageInfo ?? throw new ArgumentNullException(nameof(packageInfo));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _appDatabase = appDatabase ?? throw new ArgumentNullException(nameof(appDatabase));

        }
        
        /// <summary>
        /// pollId and userPollStateId pass through unchanged into the support request; attachments
        /// may be null, and the same progress sink and token are used for the uploads and the final
        /// request.
        /// </summary>
        public async Task<Response> SendSupportEmailWithAttachmentsAsync(string email,
                                             string msg,
                                             long? pollId = null,
                                             string userPollStateId = "",
                                             IList<GarmeRia.Device.Models.FileInfo> attachments = null,
                                             IProgressUpdate progressUpdate = null,
                                             CancellationToken? cancellationToken = null,
                                             IDictionary<string, object> extraData = null)
        {
            // The rotated logs and crash.log are all looked up in this one directory.
            string logDir = Path.Combine(_fileSystem.GetAppDirectory(), NLogCati.LOG_DIR);
            // Copies the caller's list so adding log files does not change it.
            IList<GarmeRia.Device.Models.FileInfo> uploads = attachments?.ToList() ?? new List<GarmeRia.Device.Models.FileInfo>();

            // Log (gpi.log and gpi.{#}.logs)
            for (int i = 0; i < MAX_LOGS; i++)
            {
                // Example: i = 0 gives "gpi.log", i = 1 gives "gpi.1.log".
                var filenameLog = i > 0 ? $"gpi.{i}.log" : $"gpi.log";
                // A missing file is skipped without a log entry, so a device with only gpi.log
                // uploads one log file.
                if (_fileSystem.FileExists(logDir, filenameLog))
                {
                    // Reads the whole file into memory so the upload uses a stream instead of the
                    // file path.
                    MemoryStream ms = new MemoryStream(await _fileSystem.ReadFileAsync(logDir, filenameLog));
                    // Setting Stream makes SendAttachment take its stream branch for this file.
                    GarmeRia.Device.Models.FileInfo file = new GarmeRia.Device.Models.FileInfo(filenameLog, logDir, "text/plain")
                    {
                        Stream = ms
                    };
                    uploads.Add(file);
                }
            }

            // Crash (crash.log)
            if (_fileSystem.FileExists(logDir, "crash.log"))
            {
                // Added after the rotated logs, so uploads run in the order: caller attachments,
                // gpi.log, gpi.1.log, crash.log.
                MemoryStream ms = new MemoryStream(await _fileSystem.ReadFileAsync(logDir, "crash.log"));
                GarmeRia.Device.Models.FileInfo file = new GarmeRia.Device.Models.FileInfo("crash.log", logDir, "text/plain")
                {
                    Stream = ms
                };
                uploads.Add(file);
            }

            IDictionary<GarmeRia.Device.Models.FileInfo, string> responses = new Dictionary<GarmeRia.Device.Models.FileInfo, string>();
            // When nothing was uploaded, the empty dictionary stands and the request lists no
            // files.
            if (uploads.Count > 0)
            {
                // Can be null when cancellation came before the first upload; the cancellation
                // check below returns before that value reaches SendSupportEmailAsync.
                responses = await SendAttachmentsAsync(uploads, progressUpdate, cancellationToken);
            }
            // Checked after uploads because SendAttachmentsAsync stops quietly on cancellation;
            // returns HTTP code 0 with the exception instead of throwing, and sends no support
            // request.
            if (cancellationToken?.IsCancellationRequested == true)
            {
                // UTC time, formatted with the current culture's short date and time patterns.
                var timestamp = DateTime.UtcNow;
                var cancelMsg = $"Cancelation requested at {timestamp.ToShortDateString()} {timestamp.ToShortTimeString()}";
                return new Response
                {
                    HttpCode = 0,
                    NetworkEx = new OperationCanceledException(cancelMsg, cancellationToken.Value)
                };
            }
            // A null responses map still produces a request, just with an empty Files list.
            return await SendSupportEmailAsync(email,
                                               msg,
                                               pollId,
                                               userPollStateId,
                                               responses,
                                               progressUpdate,
                                               cancellationToken,
                                               extraData);
        }

        /// <summary>
        /// Called directly when attachments were uploaded earlier, or via
        /// SendSupportEmailWithAttachmentsAsync after its uploads.
        /// </summary>
        public async Task<Response> SendSupportEmailAsync(string email,
                                       string msg,
                                       long? pollId,
                                       string userPollStateId,
                                       IDictionary<GarmeRia.Device.Models.FileInfo, string> uploadedAttachments = null,
                                       IProgressUpdate progressUpdate = null,
                                       CancellationToken? cancellationToken = null,
                                       IDictionary<string, object> extraData = null)
        {
            // Device log text travels inline in the request's Logs field, separate from the
            // uploaded log files.
            string logs = await _deviceService.GetLogsAsync("GpCati", 1024);

            EnumeratorInfo enumeratorInfo = _enumeratorService?.EnumeratorInfo;
            if (string.IsNullOrEmpty(email))
            {
                // An empty email falls back to the signed-in enumerator's address, or a
                // placeholder when nobody is signed in.
                email = enumeratorInfo?.Email ?? "<not signed in>";
            }

            // Bundles package, device and enumerator details with the install and session ids from
            // the app database and any caller extras; it becomes the request's Info.
            var sysInfo = new
            {
                Package = _packageInfo,
                Device = _deviceInfo,
                UserData = enumeratorInfo,
                InstallId = _appDatabase.InstallId,
                SessionId = _appDatabase.SessionId,
                Additional = extraData
            };

            // EnumeratorId is 0 when nobody is signed in; Files starts empty and is filled from
            // the upload results below.
            RequestEnumeratorSupport.Data requestData = new RequestEnumeratorSupport.Data()
            {
                Email = email,
                AdditionalComments = msg,
                Logs = logs,
                EnumeratorId = enumeratorInfo?.Id ?? 0,
                PollId = pollId,
                UserPollStateId = userPollStateId,
                Files = new List<string>(),
                Info = sysInfo
            };

            // SendAttachmentsAsync returns null when nothing was sent, so a null here is normal.
            if (uploadedAttachments != null)
            {
                // Files follows the dictionary's enumeration order.
                foreach (var fileAttachment in uploadedAttachments.Keys)
                {
                    string uploadAddress = uploadedAttachments[fileAttachment];
                    // A failed upload still appears in the list as name, content type and a
                    // failure mark, so support can see it was attempted.
                    if (string.IsNullOrEmpty(uploadAddress))
                    {
                        // Example: a failed crash.log upload is listed as "crash.log(text/plain) -
                        // Failed".
                        requestData.Files.Add(fileAttachment.Name + "(" + fileAttachment.ContentType + ") - Failed");
                    }
                    else
                    {
                        requestData.Files.Add(uploadAddress ?? "");
                    }
                }
            }

            var request = new RequestEnumeratorSupport();
            // The payload is wrapped under a Data property before it is sent to the API endpoint.
            return await request.DoRequestAsync(new { Data = requestData },
                                                _restService,
                                                _networkSettings.ApiEndpoint,
                                                _networkSettings.AuthProvider,
                                                progressChanged: progressUpdate);
        }

        /// <summary>
        /// Uploads run one at a time, each awaited before the next starts.
        /// </summary>
        public async Task<IDictionary<GarmeRia.Device.Models.FileInfo, string>> SendAttachmentsAsync(IList<GarmeRia.Device.Models.FileInfo> attachments, IProgressUpdate progressUpdate = null, CancellationToken? cancellationToken = null, bool readFirst = false)
        {
            // Each attachment maps to its upload address, or null on failure; a duplicate
            // attachment object in the list throws on Add.
            IDictionary<GarmeRia.Device.Models.FileInfo, string> response = new Dictionary<GarmeRia.Device.Models.FileInfo, string>();
            foreach (var attachment in attachments)
            {
                // Checked before each upload, so a cancel mid-batch keeps results for files
                // already sent and leaves out the rest.
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    break;
                }
                // A failed upload yields null here and the loop moves on to the next file.
                string responseUpload = await SendAttachment(attachment, progressUpdate, cancellationToken, readFirst);
                response.Add(attachment, responseUpload);
            }
            // Returns null, not an empty dictionary, when the list is empty or cancellation came
            // before the first upload.
            return response.Count > 0 ? response : null;
        }

        public async Task<string> SendAttachment(GarmeRia.Device.Models.FileInfo attachment, IProgressUpdate progressUpdate, CancellationToken? cancellationToken, bool readFirst = false)
        {
            GarmeRia.Network.Common.Models.UploadData data = null;
            // A stream takes precedence over a path; with neither, data stays null and is still
            // passed to the request.
            if(attachment.Stream != null)
            {
                // Log files gathered by SendSupportEmailWithAttachmentsAsync always arrive with a
                // memory stream and take this branch.
                data = new StreamUploadData(attachment.Name, attachment.ContentType, attachment.Stream);
            }
            else if(!string.IsNullOrEmpty(attachment.Path))
            {
                // Caller attachments with only a path are uploaded from the file.
                data = new GarmeRia.Network.Common.Models.FileUploadData(attachment.Path, attachment.Name, attachment.ContentType);
            }

            var uploadRequest = new RequestSendMedia(data);
            // UserId is an empty string when no enumerator is signed in.
            var headers = new Dictionary<string, string>
                {
                    { "imgfilename", attachment.Name },
                    { "UserId", _enumeratorService.EnumeratorInfo?.Id.ToString() ?? "" },
                };
            // The token is forwarded, so a cancel can also interrupt an upload already in
            // progress.
            ResponseSendMedia uploadResponse = await uploadRequest.DoRequestAsync(headers, _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider, progressChanged: progressUpdate, cancellationToken: cancellationToken);
            if (!uploadResponse.IsSuccess())
            {
                Log.Warning($"Unable to upload file {attachment.Path}");
                // Null signals failure to callers, which record the file as failed instead of
                // stopping the batch.
                return null;
            }
            // On success the returned address is what SendSupportEmailAsync lists in the request's
            // Files.
            return uploadResponse.UploadAddress;
        }
    }
}
