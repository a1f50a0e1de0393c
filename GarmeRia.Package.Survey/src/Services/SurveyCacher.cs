using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.FileSystem.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Messaging;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Network;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using Newtonsoft.Json;

namespace GarmeRia.Package.Survey.Services
{
    /// <summary>
    /// Keeps the interviewer's poll list (from the server, in the survey database), the downloaded
    /// survey contexts (files under SurveyCacher/PollData), the interviews' states (files under
    /// SurveyCacher/PollProgress, with a progress record each) and the latest quota results.
    /// </summary>
    public class SurveyCacher
    {
        private const string CACHE_DIR = "SurveyCacher";
        private const string POLL_DATA_DIR = "PollData";
        private const string POLL_PROGRESS_DIR = "PollProgress";
        private const string STATE_SUFFIX = ".state.json";

        private static readonly SemaphoreSlim _pollsReplacing = new SemaphoreSlim(1, 1);
        private readonly INetworkSettings _networkSettings;
        private readonly IGrpcService _grpcService;
        private readonly SurveyDatabase _surveyDatabase;
        private readonly IFileSystemMobile _fileSystem;
        private readonly IMessagingService _messagingService;

        /// <summary>
        /// Creates the cacher.
        /// </summary>
        public SurveyCacher(INetworkSettings networkSettings, IGrpcService grpcService, SurveyDatabase surveyDatabase, IFileSystemMobile fileSystem, IMessagingService messagingService)
        {
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _grpcService = grpcService ?? throw new ArgumentNullException(nameof(grpcService));
            _surveyDatabase = surveyDatabase ?? throw new ArgumentNullException(nameof(surveyDatabase));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _messagingService = messagingService;
        }

        /// <summary>
        /// The latest quota results by poll id.
        /// </summary>
        public Dictionary<string, ResponseQuotaResults> QuotaResults { get; } = new Dictionary<string, ResponseQuotaResults>();

        private string PollDataDir => Path.Combine(_fileSystem.GetAppDirectory(), CACHE_DIR, POLL_DATA_DIR);

        /// <summary>
        /// The folder of the interviews' state files.
        /// </summary>
        public string PollProgressDir => Path.Combine(_fileSystem.GetAppDirectory(), CACHE_DIR, POLL_PROGRESS_DIR);

        private static string ContextFileName(long pollId, int pollVersion) => $"{pollId}-{pollVersion}.json";

        /// <summary>
        /// Asks the server for the interviewer's polls (plus extraPollIds) and, on success,
        /// replaces the stored list with them.
        /// </summary>
        public async Task<Response> RequestPollUpdateAsync(IList<string> extraPollIds)
        {
            var resp = await _grpcService.GetEnumeratorSurveysAsync(_networkSettings.gRPCEndpoint, new RequestPollsEnumerated(extraPollIds: extraPollIds), _networkSettings.AuthProvider);
            if (resp.IsSuccess())
            {
                // One replacement at a time: the task list and the upload service refresh together at
                // start, and two interleaved replacements insert the same polls twice.
                await _pollsReplacing.WaitAsync();
                try
                {
                    var table = _surveyDatabase.Polls;
                    await table.DeleteAllAsync();
                    await table.InsertAllAsync((resp.Items ?? new List<Poll>()).Select(p => new PollRecord(p)));
                }
                finally
                {
                    _pollsReplacing.Release();
                }
            }
            return resp;
        }

        /// <summary>
        /// The stored polls.
        /// </summary>
        public async Task<IList<Poll>> GetAllPolls()
        {
            return (await _surveyDatabase.Polls.AllRecordsAsync()).Cast<Poll>().ToList();
        }

        /// <summary>
        /// The stored poll, or null.
        /// </summary>
        public Poll GetPoll(long pollId)
        {
            return _surveyDatabase.Polls.Get(pollId);
        }

        /// <summary>
        /// The stored poll, or null.
        /// </summary>
        public async Task<Poll> GetPollAsync(long pollId)
        {
            return await _surveyDatabase.Polls.GetAsync(pollId);
        }

        /// <summary>
        /// Whether the survey context of the poll's version is on the device.
        /// </summary>
        public bool IsPollContextDownloaded(long pollId, int pollVersion)
        {
            return _fileSystem.FileExists(PollDataDir, ContextFileName(pollId, pollVersion));
        }

        /// <summary>
        /// Downloads the poll's survey context and stores it as that version's. Null when the
        /// download fails. With notify, subscribers get a SurveyDataMessage (SurveyContextLoaded).
        /// </summary>
        public async Task<QuavivioSurveyContext> DownloadAndSaveSurveyContextAsync(long pollId, int pollVersion, bool notify = false, IProgressUpdate progress = null)
        {
            var resp = await _grpcService.GetPollAsync(_networkSettings.gRPCEndpoint, new RequestQuaviVioSurveyContext(pollId), _networkSettings.AuthProvider, progress);
            var context = resp.IsSuccess() ? resp.List?.FirstOrDefault() : null;
            if (context == null)
            {
                return null;
            }
            _fileSystem.CreateFolderPath(PollDataDir);
            await _fileSystem.WriteFileAsync(PollDataDir, ContextFileName(pollId, pollVersion), JsonConvert.SerializeObject(context));
            if (notify)
            {
                _messagingService?.Send(new SurveyDataMessage(SurveyDataMessageType.SurveyContextLoaded, pollId));
            }
            return context;
        }

        /// <summary>
        /// The stored survey context of the poll's version; when it is not on the device it is
        /// downloaded, unless localOnly. Null when neither gives one.
        /// </summary>
        public async Task<QuavivioSurveyContext> GetPollContext(long pollId, int pollVersion, bool localOnly)
        {
            if (IsPollContextDownloaded(pollId, pollVersion))
            {
                return await LoadPollContextAsync(pollId, pollVersion);
            }
            return localOnly ? null : await DownloadAndSaveSurveyContextAsync(pollId, pollVersion);
        }

        /// <summary>
        /// The stored survey context of the poll's version, or null.
        /// </summary>
        public async Task<QuavivioSurveyContext> LoadPollContextAsync(long pollId, int pollVersion)
        {
            var file = ContextFileName(pollId, pollVersion);
            if (!_fileSystem.FileExists(PollDataDir, file))
            {
                return null;
            }
            var context = JsonConvert.DeserializeObject<QuavivioSurveyContext>(System.Text.Encoding.UTF8.GetString(await _fileSystem.ReadFileAsync(PollDataDir, file)));
            context.FolderPath = PollDataDir;
            return context;
        }

        /// <summary>
        /// The stored survey context of the interview's poll version, or null.
        /// </summary>
        public Task<QuavivioSurveyContext> LoadPollContextAsync(PollProgress pollProgress)
        {
            return LoadPollContextAsync(pollProgress.PollId, pollProgress.PollVersion);
        }

        /// <summary>
        /// The stored state of the interview, or null.
        /// </summary>
        public Task<ContextUserPollState> LoadUserPollStateAsync(PollProgress pollProgress)
        {
            return LoadUserPollStateAsync(PollProgressDir, pollProgress.FileName ?? pollProgress.UserPollStateId + STATE_SUFFIX);
        }

        /// <summary>
        /// The interview state stored in the file, or null.
        /// </summary>
        public async Task<ContextUserPollState> LoadUserPollStateAsync(string path, string file)
        {
            if (!_fileSystem.FileExists(path, file))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<ContextUserPollState>(System.Text.Encoding.UTF8.GetString(await _fileSystem.ReadFileAsync(path, file)));
        }

        /// <summary>
        /// Stores the interview's state and its progress record with status.
        /// </summary>
        public async Task SaveUserPollStateAsync(QuavivioSurveyContext context, PollStatus status)
        {
            var state = context.UserPollState;
            var file = state.Id + STATE_SUFFIX;
            _fileSystem.CreateFolderPath(PollProgressDir);
            await _fileSystem.WriteFileAsync(PollProgressDir, file, JsonConvert.SerializeObject(state));
            await _surveyDatabase.Progress.InsertAsync(new PollProgressRecord
            {
                UserPollStateId = state.Id,
                TaskType = state.TaskType,
                PollId = context.Poll.Id,
                PollVersion = (int)context.Poll.Version,
                SurveyState = state.State,
                FileName = file,
                PollStatus = status,
                UpdatedUtc = DateTime.UtcNow
            }, true);
        }

        /// <summary>
        /// Every stored interview progress record.
        /// </summary>
        public async Task<IList<PollProgress>> GetAllPollProgressAsync()
        {
            return (await _surveyDatabase.Progress.AllRecordsAsync()).Cast<PollProgress>().ToList();
        }

        /// <summary>
        /// Deletes the interview's progress record and state file.
        /// </summary>
        public async Task RemovePollProgressAsync(PollProgress pollProgress)
        {
            await _surveyDatabase.Progress.DeleteAsync(new PollProgressRecord { UserPollStateId = pollProgress.UserPollStateId });
            _fileSystem.FileDelete(PollProgressDir, pollProgress.FileName ?? pollProgress.UserPollStateId + STATE_SUFFIX);
        }

        /// <summary>
        /// The interview's progress record, or null.
        /// </summary>
        public async Task<PollProgress> GetPollProgressAsync(string userPollStateId)
        {
            return await _surveyDatabase.Progress.GetAsync(userPollStateId);
        }

        /// <summary>
        /// The interview's progress records (none or one).
        /// </summary>
        public async Task<IList<PollProgress>> QueryPollProgressAsync(string userPollStateId)
        {
            var found = await GetPollProgressAsync(userPollStateId);
            return found == null ? new List<PollProgress>() : new List<PollProgress> { found };
        }

        /// <summary>
        /// Fetches the poll's quota results into QuotaResults (kept as they were when the call fails).
        /// </summary>
        public async Task LoadQuotaData(string pollId)
        {
            var resp = await _grpcService.GetQuotaResults(_networkSettings.gRPCEndpoint, new RequestQuotaResults(pollId), _networkSettings.AuthProvider);
            if (resp.IsSuccess())
            {
                lock (QuotaResults)
                {
                    QuotaResults[pollId] = resp;
                }
            }
        }

        /// <summary>
        /// Whether a reached quota covers the respondent: every key of the quota matches the
        /// respondent's demographics.
        /// </summary>
        public bool IsQuotaReached(IDictionary<string, string> demographics, IList<QuotaResult> results)
        {
            return results?.Any(q => q.IsQuotaReached && (q.Keys ?? new List<Network.NameValue>()).All(k =>
                demographics != null && demographics.TryGetValue(k.Name, out var value) && value == k.Value)) == true;
        }

        /// <summary>
        /// Deletes the stored polls, progress records, contexts and interview states.
        /// </summary>
        public async Task ClearAllDataAsync()
        {
            await _surveyDatabase.Polls.DeleteAllAsync();
            await _surveyDatabase.Progress.DeleteAllAsync();
            var cacheDir = Path.Combine(_fileSystem.GetAppDirectory(), CACHE_DIR);
            if (_fileSystem.DirectoryExists(cacheDir))
            {
                await _fileSystem.DirectoryDeleteAsync(cacheDir);
            }
            lock (QuotaResults)
            {
                QuotaResults.Clear();
            }
        }
    }
}
