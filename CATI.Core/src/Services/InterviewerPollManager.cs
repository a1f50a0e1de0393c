/*
 * Keeps an in-memory list of poll display entries in step with the polls held by the survey
 * cacher, downloads missing poll contexts in the background, copies past-poll records from a gRPC
 * call into a local table, and builds paged case logs from a server feed merged with locally
 * stored progress records. One static semaphore guards the display list. A manual refresh, the
 * automatic process or a survey-context-loaded message can each trigger a rebuild, and the merge
 * step runs on the UI thread before a dashboard-update message is sent. The automatic process
 * starts a new run only while its running flag is clear, and it stamps a last-sync time that
 * ShouldSync compares against a 600-second window. Case log pages are cached per poll-id filter
 * until ClearCachedCaseLogData or ClearAllDataAsync discards them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CATI.Core.Messages;
using CATI.Core.Network;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Messaging.Xamarin;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Network.gRPC;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Package.Survey.Messaging;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;

namespace CATI.Core.Services
{
    /// <summary>
    /// Designed to reduce excessive network calls and manage progress display of available and future polls.
    /// The Progress states are saved locally as surveys are completed and when loading the app it must search the
    /// disk for progress states to load and put into the past polls list until something updates it with the server's
    /// latest information to present on the past poll list.
    /// </summary>
    public class InterviewerPollManager
    {
        /// <summary>
        /// Key under which AppDatabase stores the start time of the last automatic run that
        /// finished without throwing; ShouldSync reads it and ClearAllDataAsync removes it.
        /// </summary>
        private static readonly string LAST_SYNC_UTC_KEY = $"CatiPollManager_LastSyncUtc";

        private readonly Authentication _authentication;
        private readonly IMessagingService _messagingService;
        private readonly INetworkSettings _networkSettings;
        private readonly NetworkService _networkService;
        private readonly SampleService _sampleService;
        private readonly IRestService _restService;
        private readonly IGrpcService _grpcService;
        private readonly EnumeratorService _enumeratorService;
        private readonly SurveyProcessor _surveyProcessor;
        private readonly SurveySyncController _surveySyncController;
        private readonly SurveyCacher _surveyCacher;
        private readonly AppDatabase _appDatabase;
        private readonly AppPeriodicCheckService _appPeriodicService;

        /// <summary>
        /// Set for the duration of RefreshPollListAsync so that survey-context-loaded messages
        /// arriving meanwhile do not start a second, overlapping rebuild of the display list.
        /// </summary>
        private bool ManualPollListRefresh = false;

        /// <summary>
        /// This should be SemaphoreSlim because it has a function to support waiting on an asyn operation.
        /// The SemaphoreSlim reduces the amount of overhead to support faster runtime execution compared to typical
        /// Semaphores used in traditional multithreaded languages.
        /// </summary>
        public static SemaphoreSlim sSemaphorePollDisplayList = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Kept in descending PollId order by the merge in UpdatePollDisplayList. It is null
        /// between ClearAllDataAsync and the next RefreshPollListProcessAsync, and readers treat
        /// null as empty.
        /// </summary>
        private IList<PollDisplay> PollDisplayList { get; set; } = new List<PollDisplay>();

        public InterviewerPollManager(
            Authentication authentication,
            IMessagingService messagingService,
            INetworkSettings networkSettings,
            NetworkService networkService,
            SampleService sampleService,
            IRestService restService,
            IGrpcService grpcService,
            EnumeratorService enumeratorService,
            SurveyProcessor surveyProcessor,
            SurveySyncController surveySyncController,
            SurveyCacher surveyCacher,
            AppDatabase appDatabase,
            AppPeriodicCheckService appPeriodicService)
        {
            _authentication = authentication ?? throw new ArgumentNullException(nameof(authentication));
            _messagingService = messagingService ?? throw new ArgumentNullException(nameof(messagingService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkService));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _sampleService = sampleService ?? throw new ArgumentNullException(nameof(sampleService));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _grpcService = grpcService ?? throw new ArgumentNullException(nameof(grpcService));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));
            _surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            _appDatabase = appDatabase ?? throw new ArgumentNullException(nameof(appDatabase));
            _appPeriodicService = appPeriodicService ?? throw new ArgumentNullException(nameof(appPeriodicService));

            // Subscribing here means every instance reacts to survey data messages for as long as
            // the messaging service holds the subscription.
            _messagingService.Subscribe<SurveyDataMessage>(this, SurveyMessageHandler);
        }

        public async Task ClearAllDataAsync()
        {
            // Holding the semaphore stops a rebuild or a copy in GetPollDisplayList from seeing
            // the list while it is being discarded.
            await sSemaphorePollDisplayList.WaitAsync();
            try
            {
                // Nulling rather than emptying the list makes UpdatePollDisplayList wait and retry
                // until RefreshPollListProcessAsync creates a new list.
                PollDisplayList = null;
                _appDatabase.ClearKey(LAST_SYNC_UTC_KEY);
                // Cached case log pages are dropped too, so the next RequestCaseLogsAsync
                // refetches from page 1.
                ClearCachedCaseLogData();
                await _appDatabase.GetPastPollTable().ClearAllRecordsAsync();
            }
            finally
            {
                sSemaphorePollDisplayList.Release();
            }
        }

        private void SurveyMessageHandler(IMessagingService messagingService, SurveyDataMessage message)
        {
            // Only SurveyContextLoaded triggers a rebuild; all other message types are ignored.
            if (message.Type == SurveyDataMessageType.SurveyContextLoaded)
            {
                // The rebuild is fire-and-forget off the UI thread, so the handler returns at once
                // and any failure inside it surfaces only in the background task.
                if (ManualPollListRefresh == false)
                    ThreadHelper.RunOffUiThread(async () => { await UpdatePollDisplayList(); });
            }
        }

        #region AutomaticProcessRunning

        public bool AutomaticProcessRunning { get; private set; } = false;
        private Object AutomaticProcessRunningLock = new object();

        public bool ShouldSync()
        {
            // A missing key means no run has ever been recorded, so a sync is due at once.
            var lastSyncUtc = _appDatabase.GetDateTime(LAST_SYNC_UTC_KEY)?.ToUniversalTime();
            if (lastSyncUtc == null)
                return true;

            // The window is 600 seconds. With a last sync at 12:00:00, a check at 12:09:59 returns
            // false and a check at 12:10:01 returns true.
            return lastSyncUtc.Value.AddSeconds(600) < DateTime.UtcNow;
        }

        public void StartAutomaticProcesses()
        {
            // Double-checked locking: the outer test skips the lock in the common case, and the
            // inner test makes sure only one caller flips the flag and gets doStart.
            bool doStart = false;
            if (AutomaticProcessRunning == false)
            {
                lock (AutomaticProcessRunningLock)
                {
                    if (AutomaticProcessRunning == false)
                    {
                        AutomaticProcessRunning = true;
                        doStart = true;
                    }
                }
            }

            if (doStart == true)
            {
                // The start time, not the finish time, is what gets stored as the last sync, so
                // the 600-second window runs from when this run began.
                var startTime = DateTime.UtcNow;
                Log.Info($"UpdatePollsCacheAsync started at {startTime.ToShortDateString()} {startTime.ToShortTimeString()}");
                ThreadHelper.RunOffUiThread(async () =>
                {
                    try
                    {
                        // The past-poll refresh and the poll cache download run in parallel, and
                        // WhenAll waits for both. If either throws, the sync time below is not
                        // stored.
                        var pastPollTask = System.Threading.Tasks.Task.Run<Response>(async () => { return await RefreshPastPollsListAsync(); });
                        var pollsTask = System.Threading.Tasks.Task.Run(async () => { await UpdatePollsCacheAsync(); });
                        await System.Threading.Tasks.Task.WhenAll(pastPollTask, pollsTask);
                        // This line is reached only when both tasks complete without throwing. A
                        // failed Response returned by RefreshPastPollsListAsync still counts as
                        // completion.
                        _appDatabase.PutDateTime(LAST_SYNC_UTC_KEY, startTime.ToUniversalTime());
                    }
                    catch (Exception e)
                    {
                        // Any exception from the two tasks lands here; the finally block still
                        // clears the running flag.
                        Log.Critical($"Exception while marking the process as complete, if you see this the AutomaticProcessRunning flag may be stuck to true and require an application restart.", e);
                    }
                    finally
                    {
                        // Clearing the flag in finally lets StartAutomaticProcesses start again
                        // after both success and failure.
                        EndAutomaticProcesses();
                    }
                });
            }
        }

        /// <summary>
        /// First refreshes the poll list when online, then walks the display list and downloads any
        /// poll context not yet cached. It stops when the connection drops or the throttle count is
        /// reached, and the next period resumes the remaining entries.
        /// </summary>
        private async Task UpdatePollsCacheAsync()
        {
            try
            {
                // When logged out, nothing is refreshed or downloaded.
                if (_authentication.IsLoggedIn == true)
                {
                    // Without internet the refresh is skipped; the loop below then returns on its
                    // first connectivity check.
                    if (_networkService.HasInternet)
                    {
                        // A failed refresh is only logged. The loop still runs over whatever the
                        // display list already holds.
                        Response resp = await this.RefreshPollListProcessAsync();
                        if (!resp.IsSuccess())
                        {
                            Log.Error($"Error updating the list of available polls. HttpCode {resp.HttpCode}", resp.NetworkEx);
                        }
                    }

                    // This can be slow process as the poll sizes increase, so it may need to be moved to a more
                    // manual process where the user chooses to start them.
                    int i = 0;
                    int updated = 0;
                    // The count is read on each pass, so entries the merge adds or removes
                    // meanwhile change how far the loop goes.
                    while (i < (PollDisplayList?.Count ?? 0))
                    {
                        // Connectivity is rechecked before every download so a lost connection
                        // ends the run early.
                        if (this._networkService.HasInternet == false)
                        {
                            Log.Error("Internet connection lost, stopping the background download.");
                            return;
                        }
                        // Each pass takes a fresh locked copy and picks index i from it. If the
                        // list shrinks between passes, ElementAtOrDefault returns null and the
                        // loop ends.
                        PollDisplay pd = GetPollDisplayList().ElementAtOrDefault(i++);
                        if (pd == null)
                            break;

                        // Contexts already on disk for this exact id and version are skipped and
                        // do not count toward the throttle.
                        if (_surveyCacher.IsPollContextDownloaded(pd.PollId, pd.PollVersion))
                        {
                            Log.Info($"Data already downloaded for pollId {pd.PollId} and pollVersion {pd.PollVersion}");
                        }
                        else
                        {
                            Log.Info($"Requesting download for pollId {pd.PollId} and pollVersion {pd.PollVersion}");
                            // A null result counts as a failed download; it is logged and the loop
                            // moves on without counting it.
                            var context = await _surveyCacher.DownloadAndSaveSurveyContextAsync(pd.PollId, pd.PollVersion);
                            if (context != null)
                            {
                                Log.Info($"PollContext Downloaded for pollId {pd.PollId} and pollVersion {pd.PollVersion}");
                                updated++;
                            }
                            else if (context == null)
                            {
                                Log.Warning($"Error downloading survey context for pollId {pd.PollId} and pollVersion {pd.PollVersion}");
                            }
                        }

                        // Only successful downloads count. With ThrottlePollCount 3, the run ends
                        // right after the third new context is saved, however many polls remain.
                        if (updated >= CatiApp.Config.ThrottlePollCount)
                        {
                            Log.Info($"Hit the max updates of {updated}.  More polls will be updated in the next period.");
                            return;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // Any exception ends the whole pass. It is logged here and does not reach
                // StartAutomaticProcesses.
                Log.Error($"Exception while trying to download and update the latest polls, exiting out of the process", error);
            }
        }

        public void EndAutomaticProcesses()
        {
            // The flag is reset under the same lock StartAutomaticProcesses uses, so a start and
            // an end cannot interleave on it.
            if (AutomaticProcessRunning == true)
            {
                lock (AutomaticProcessRunningLock)
                {
                    if (AutomaticProcessRunning == true)
                        AutomaticProcessRunning = false;
                }
            }
        }
        #endregion


        /// <summary>
        /// Obtains a thread safe list of the polls to display
        /// </summary>
        /// <returns>a thread safe list of the polls to display</returns>
        public IList<PollDisplay> GetPollDisplayList()
        {
            // This is a blocking Wait, so a caller blocks for as long as a rebuild or clear holds
            // the semaphore.
            sSemaphorePollDisplayList.Wait();  // wait for process lock
            try
            {
                // A copy is returned so callers can enumerate it while the live list is merged; a
                // null list yields a new empty list.
                return PollDisplayList?.ToList() ?? new List<PollDisplay>();   // copy list and return it
            }
            finally
            {
                sSemaphorePollDisplayList.Release(); // release process lock
            }
        }

        /// <summary>
        /// Requests the server for the latest poll list to ensure the user sees the latest available polls.
        /// </summary>
        /// <returns></returns>
        public async Task<Response> RefreshPollListAsync()
        {
            Response resp = null;
            // While this flag is set, SurveyMessageHandler skips its own rebuild; the refresh
            // below performs one instead.
            this.ManualPollListRefresh = true;
            try
            {
                resp = await RefreshPollListProcessAsync();
            }
            catch (Exception error)
            {
                // Exceptions become a Response carrying the exception, so callers always receive a
                // response object.
                resp = new Response() { NetworkEx = error };
            }
            finally
            {
                this.ManualPollListRefresh = false;
            }

            // If no response was produced, a 408 response is returned instead of null.
            return resp ?? new Response() { HttpCode = 408 };
        }

        /// <summary>
        /// Bulk of the logic used to request the latest poll list and update the progress states
        /// </summary>
        /// <returns></returns>
        private async Task<Response> RefreshPollListProcessAsync()
        {
            // The list is recreated here after ClearAllDataAsync nulled it. This is what ends the
            // retry loop in UpdatePollDisplayList.
            if (PollDisplayList == null)
            {
                await sSemaphorePollDisplayList.WaitAsync();
                try
                {
                    PollDisplayList = new List<PollDisplay>();
                }
                finally
                {
                    sSemaphorePollDisplayList.Release();
                }
            }

            // Request the latest poll information from the survey services
            Response resp = await _surveyCacher.RequestPollUpdateAsync(CatiApp.Config.ExtraPollIds);
            // On success the periodic service is told the polls were updated, and the display list
            // is rebuilt. On failure the list is rebuilt only when it is empty, so polls already
            // stored by the cacher can still be shown offline.
            if (resp.IsSuccess())
            {
                _appPeriodicService.AcknowledgePollsUpdate();
                await UpdatePollDisplayList();
            }
            else if (PollDisplayList.Count == 0)  // Don't give up, see if nothing was stored
                await UpdatePollDisplayList();

            return resp;
        }


        /// <summary>
        /// Busines Logic to take the surveyCacher.Polls and combine with the current progress records
        /// to build the poll display list that includes unattempted and attempted polls.
        /// </summary>
        /// <returns></returns>
        private async Task UpdatePollDisplayList(int round = 0)
        {
            // The outer lock covers the null check and the poll fetch. The merge below takes the
            // semaphore again inside its own UI-thread callback.
            await sSemaphorePollDisplayList.WaitAsync();
            try
            {
                if (PollDisplayList == null)
                {
                    // The retry runs at most 10 times, 250 ms apart, each as a new background call
                    // holding the semaphore only for its own round. Rounds 0–4 log Info, 5–7
                    // Warning and 8–9 Error; round 10 logs Critical and gives up.
                    if (round < 10)
                    {
                        var logMessage = $"{nameof(PollDisplayList)} is null on round {round}, delaying and trying again";
                        if (round <= 4) Log.Info(logMessage);
                        else if (round <= 7) Log.Warning(logMessage);
                        else Log.Error(logMessage);

                        await System.Threading.Tasks.Task.Delay(250);
                        ThreadHelper.RunOffUiThread(async () =>
                        {
                            await UpdatePollDisplayList(round + 1);
                        });
                        return;
                    }
                    else
                    {
                        Log.Critical("Massive Error: PollDisplayList was never created and nothing will show.");
                        return;
                    }
                }

                // The cacher's polls are sorted by descending PollId to match the order the
                // display list is kept in, which the two-index merge below relies on.
                IList<Poll> polls = (await _surveyCacher.GetAllPolls());
                polls = polls.OrderByDescending(p => p.PollId).ToList();
                // The merge runs inside the UI-thread callback, which takes the semaphore itself,
                // so the list is only changed while the lock is held.
                ThreadHelper.RunOnUiThread(async () =>
                {
                    // The merge takes the semaphore before it edits the list, so readers see
                    // either the old state or the merged one.
                    await sSemaphorePollDisplayList.WaitAsync();
                    try
                    {
                    // Note: Stepping logic is applied in Descending order
                    int i = 0;
                    int j = 0;
                    // Two indexes step through the display list (i) and the fresh polls (j).
                    // Matching ids are updated in place, non-matching entries are removed or
                    // inserted, and leftovers at either end are appended or removed.
                    while (i <= PollDisplayList.Count && j <= polls.Count)
                    {
                        // Both lists are exhausted, so the merge is finished; this break is the
                        // loop's normal exit.
                        if (i == PollDisplayList.Count && j == polls.Count)
                            break;
                        else if (i < PollDisplayList.Count && j < polls.Count)
                        {
                            // Same id: a changed PollVersion replaces the entry with a freshly
                            // built display, while an unchanged version only updates the existing
                            // entry. For example, with a display list of [9,5] and polls of
                            // [9,7,5], 9 is updated; then 5 < 7 removes 5, and the tail step
                            // appends 7 and 5, giving [9,7,5].
                            if (PollDisplayList[i].PollId == polls[j].PollId)
                            {
                                bool? localSampleDepleted = null;
                                // Local-sample depletion is looked up only for polls that take no
                                // manual input and use a local dialer sample. In every other case
                                // it stays null.
                                if (polls[j].AllowManualInput == false && polls[j].DialerSampleType.HasFlag(DialerSampleType.Local))
                                    localSampleDepleted = _sampleService.IsLocalSampleDepleted(polls[j].PollId);

                                if (PollDisplayList[i].PollVersion != polls[j].PollVersion)
                                    PollDisplayList[i] = polls[j].CreatePollDisplay(localSampleDepleted);
                                else
                                    PollDisplayList[i].UpdateFrom(polls[j], localSampleDepleted);
                                i++;
                                j++;
                            }
                            // Meaning the user has a poll ID not on the current list
                            else if (PollDisplayList[i].PollId < polls[j].PollId)
                                PollDisplayList.RemoveAt(i);
                            else if (PollDisplayList[i].PollId > polls[j].PollId)
                            {
                                bool? localSampleDepleted = null;
                                if (polls[j].AllowManualInput == false && polls[j].DialerSampleType.HasFlag(DialerSampleType.Local))
                                    localSampleDepleted = _sampleService.IsLocalSampleDepleted(polls[j].PollId);

                                // The new entry is inserted at position i, and both indexes
                                // advance past it.
                                PollDisplayList.Insert(i, polls[j].CreatePollDisplay(localSampleDepleted));
                                i++;
                                j++;
                            }
                        }
                        else if (i == PollDisplayList.Count && j < polls.Count)
                        {
                            // The display list is used up but polls remain, so each remaining poll
                            // is appended in order.
                            bool? localSampleDepleted = null;
                            if (polls[j].AllowManualInput == false && polls[j].DialerSampleType.HasFlag(DialerSampleType.Local))
                                localSampleDepleted = _sampleService.IsLocalSampleDepleted(polls[j].PollId);

                            // Appending at the end keeps i equal to the list count, so this branch
                            // repeats until j reaches polls.Count.
                            PollDisplayList.Add(polls[j].CreatePollDisplay(localSampleDepleted));
                            i++;
                            j++;
                        }
                        else if (i < PollDisplayList.Count && j == polls.Count)
                            PollDisplayList.RemoveAt(i);
                    }
                    }
                    finally
                    {
                        sSemaphorePollDisplayList.Release();
                    }

                    // The dashboard update is sent only after the merge has released the
                    // semaphore, on the main messaging thread.
                    _messagingService.Send<CatiPollMessage>(new CatiPollMessage(CatiPollMessageType.UpdateDashboard, null), GarmeRia.Messaging.Common.Model.MessagingThread.MainThread);
                });
            }
            finally
            {
                // This releases only the outer hold. The UI-thread merge queued above takes and
                // releases its own.
                sSemaphorePollDisplayList.Release();
            }
        }

        public async Task<Response> RefreshPastPollsListAsync()
        {
            try
            {
                // The past polls are fetched over gRPC with the configured endpoint and auth
                // provider.
                var response = await _grpcService.GetProjectsAsync<ResponsePastPollData>(new RequestPastPollData(), _networkSettings.gRPCEndpoint, _networkSettings.AuthProvider);
                // The local table is replaced only on success with a non-null list. Any failure
                // leaves the previously stored past polls untouched.
                if (response.IsSuccess() && response.List != null)
                {
                    var table = _appDatabase.GetPastPollTable();
                    // The table is wiped before reinserting, so it holds exactly the server's
                    // latest set and not a merge with older rows.
                    await table.ClearAllRecordsAsync();

                    if (response.List != null)
                    {
                        foreach (PastPollRecord rec in response.List)
                        {
                            await table.AddAsync(rec);
                        }
                    }
                }
                // The response is returned whether or not the table changed, so callers can
                // inspect IsSuccess themselves.
                return response;
            }
            catch (Exception fatal)
            {
                Log.Error($"Error during {nameof(InterviewerPollManager)}:{nameof(RefreshPastPollsListAsync)}", fatal);
                // Exceptions are logged and returned inside a Response rather than rethrown.
                return new Response() { NetworkEx = fatal };
            }
        }

        public async Task<IList<PastPollRecord>> GetPastPollsAsync()
        {
            return await _appDatabase.GetPastPollTable().GetAllPastPollsAsync();
        }

        public async Task<bool> HasActiveOrPastPollsAsync()
        {
            var polls = await GetActivieAndPastPollsAsync();
            // True when the combined current-and-past list has at least one entry.
            return ((polls!=null ? polls.Count : 0) > 0);
        }


        public async Task<IList<PastPollRecord>> GetActivieAndPastPollsAsync()
        {
            List<PastPollRecord> polls = new List<PastPollRecord>();
            // Current display entries go in first, converted to past-poll records that carry only
            // id and name.
            foreach (PollDisplay poll in GetPollDisplayList())
            {
                polls.Add(new PastPollRecord() { PollId = poll.PollId.ToString(), PublicName = poll.Name });
            }

            var list = await GetPastPollsAsync();
            foreach (PastPollRecord rec in list)
            {
                // If we already have this poll ID it means there is a newer version of it so don't add the old one
                if (polls.Find(p => p.PollId == rec.PollId) == null)
                {
                    polls.Add(rec);
                }
            }

            return polls;
        }

        /// <summary>
        /// Case Log may be different for different poll list browsing scenarios so clear the cache
        /// when those scenarios occur.
        /// </summary>
        public void ClearCachedCaseLogData()
        {
            // The dictionary is replaced rather than cleared, so every filter starts again from
            // page 1 with an unknown total.
            this._caseLogDictionary = new Dictionary<string, CaseLogCache>();
        }

        /// <summary>
        /// Number of case logs asked for per server page.
        /// </summary>
        private const int CASE_LOG_PAGE_SIZE = 50;
        /// <summary>
        /// Keyed by filter: the empty string for the overall feed, or a poll id's string for a
        /// poll-specific feed.
        /// </summary>
        private IDictionary<string, CaseLogCache> _caseLogDictionary = new Dictionary<string, CaseLogCache>();
        /// <summary>
        /// Pages fetched so far for one filter. LastPage is the last page loaded (0 before any, so
        /// the first request asks for page 1), and a TotalCount of -1 means the server total is not
        /// yet known.
        /// </summary>
        private class CaseLogCache
        {
            public long? PollId { get; set; }
            public int LastPage { get; set; }
            public int TotalCount { get; set; }
            public List<CaseLog> CaseLogs { get; set; }
        }

        public async Task<CaseLog> RequestCaseLogAsync(string userPollStateId, CancellationToken? cancelToken)
        {
            CaseLog result = null;

            if (result == null)
            {
                // A single case log is fetched by REST first; the local fallbacks below run only
                // when this yields nothing.
                var response = await _restService.DoRequestAsync(new RequestCaseLog(userPollStateId), _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
                if (response.IsSuccess())
                {
                    result = response.CaseLog;

                    // Remove the Locally Cached items and replace them with updated results
                    if (result != null)
                    {
                        // A fetched log replaces any copy with the same UserPollStateId in the
                        // overall feed, keyed by the empty string, and in the feed filtered by the
                        // log's poll id.
                        foreach (string filter in this._caseLogDictionary.Keys)
                        {
                            CaseLogCache cache = this._caseLogDictionary[filter];
                            // Only the overall feed and the feed whose key equals the log's PollId
                            // are updated; all other cached filters are left alone.
                            if (!filter.Equals(string.Empty) && // not a default filter for the overall feed
                                !filter.Equals(result.PollId)) // not a poll specific feed that applies to this log
                            {
                                continue;
                            }

                            // Any cached copy with the same UserPollStateId is removed before the
                            // new one is added, so the cache holds one entry per state id.
                            if (cache.CaseLogs?.Where(cl => result.UserPollStateId.Equals(cl.UserPollStateId))?.Count() > 0)
                            {
                                cache.CaseLogs.RemoveAll(p => p.UserPollStateId.Equals(result.UserPollStateId));
                            }

                            // The refreshed log is added at the end of the cached list.
                            // RequestCaseLogsAsync re-sorts by creation time when it reads it.
                            cache.CaseLogs.Add(result);
                        }
                    }
                }
            }

            // This situation occurs when the poll context is not known on the remote device, or the remote service
            // is not available for the user.
            if (result == null)
            {
                // Try and find the progress record so the data is not too lost
                IList<PollProgress> progress = await _surveyCacher.QueryPollProgressAsync(userPollStateId);
                // Only the first progress record for this state id is used.
                PollProgress pp = progress?.FirstOrDefault()?? null;
                if (pp != null)
                {
                    // The poll is loaded through the survey processor, with the second argument
                    // true, to rebuild a case log from local data.
                    var surveyContext = await _surveyProcessor.LoadPoll(userPollStateId, true);
                    if (surveyContext != null)
                    {
                        // May Not Know if the syncStatus is accurate at this point, but reports on instances
                        // not in diagnostic status.
                        int syncStatus = await _surveySyncController.GetPendingTransfersCountAsync(userPollStateId);
                        // The log built here uses the progress record's status and the count of
                        // pending transfers.
                        result = surveyContext.CreateCaseLog(pp.PollStatus, syncStatus);
                    }
                }
            }

            if (result == null)
            {
                // The user id, email and install id are logged to help trace a case log that
                // neither the server nor local storage could produce.
                Log.Error($"Unable to find references to CaseLog for {userPollStateId} under user {_enumeratorService?.EnumeratorInfo?.Id} / {_enumeratorService?.EnumeratorInfo?.Email} and install ID {_appDatabase.InstallId}");
            }

            return result;
        }

        /// <summary>
        /// Gets the latest case logs for polls the user has opened and requires case log information about.
        /// </summary>
        /// <param name="startIndex">First Index is 0</param>
        /// <param name="count"></param>
        /// <param name="pollId"></param>
        public async Task<Tuple<ResponseCaseLogList, IEnumerable<CaseLog>>> RequestCaseLogsAsync(int startIndex, int count, long? pollId=null)
        {
            try
            {
                if (pollId != null)
                    Log.Info($"Requesting caseLogs {startIndex} to {startIndex+count} with pollId {pollId.Value.ToString()}");
                else
                    Log.Info($"Requesting caseLogs {startIndex} to {startIndex+count}");

                CaseLogCache cache;
                // A null pollId maps to the empty-string filter, so the overall feed and each poll
                // feed are cached separately.
                string filter = pollId?.ToString() ?? string.Empty;

                // The first request for a filter creates an empty cache with an unknown total;
                // later requests reuse its pages.
                if (!this._caseLogDictionary.ContainsKey(filter))
                {
                    cache = new CaseLogCache()
                    {
                        PollId = pollId,
                        LastPage = 0,
                        TotalCount = -1,
                        CaseLogs = new List<CaseLog>()
                    };
                    this._caseLogDictionary.Add(filter, cache);
                }
                else
                    cache = this._caseLogDictionary[filter];

                // End of the requested window, exclusive. For startIndex 40 and count 20, the
                // cache must hold 60 logs.
                int desiredEndIndexExcluded = startIndex + count;
                ResponseCaseLogList resp = null;
                // Pages are fetched until the total is known and enough logs are cached. For
                // example, with a 60-log target and 120 on the server, pages 1 and 2 give 100 logs
                // and the loop ends.
                while (cache.TotalCount < 0 || cache.CaseLogs.Count < desiredEndIndexExcluded)
                {
                    // The page number is LastPage + 1, so pages are requested in order, one per
                    // pass, each of CASE_LOG_PAGE_SIZE logs.
                    resp = await _grpcService.GetCaseLogsAsync<ResponseCaseLogList>(new RequestCaseLogList(cache.LastPage + 1, CASE_LOG_PAGE_SIZE, pollId?.ToString()), _networkSettings.gRPCEndpoint, _networkSettings.AuthProvider);
                    // A failed response or an empty page ends fetching; the window is then filled
                    // from whatever the cache holds.
                    if (resp.IsSuccess() == false)
                    {
                        Log.Info("CaseLog request failed to load because the network response was not successful");
                        break;
                    }
                    else if ((resp.Items?.Count() ?? 0) <= 0)
                    {
                        Log.Info("CaseLog request failed to load because the network responsedid not return any items");
                        break;
                    }
                    else
                        Log.Info("CaseLog request finishing as expected");

                    // The page counter, the cached logs and the server total are updated together
                    // after every successful page.
                    cache.LastPage++;
                    cache.CaseLogs.AddRange(resp.Items);
                    cache.TotalCount = resp.TotalItems;

                    // Once the cache holds every log the server reports, fetching stops even if
                    // the window reaches past the end.
                    if (cache.TotalCount == cache.CaseLogs.Count)
                    {
                        Log.Info("CaseLog Reached the end of the list on the internet");
                        break;
                    }
                }

                // Local logs are rebuilt on every call and never cached, so local progress changes
                // show up at once.
                IList<CaseLog> localCaseLogs = await GetLocalCaseLogs();
                if (pollId != null)
                {
                    // For a poll-specific request, local logs are kept only where the filter
                    // string equals the log's PollId.
                    localCaseLogs = localCaseLogs.Where(l => filter.Equals(l.PollId)).ToList();
                }

                // Instead of Caching the union, the union logs are queries in real time
                IList<CaseLog> localizedCaseLogs = cache?.CaseLogs?.ToList() ?? null;
                // The working list is a copy of the cached server logs, so the IsLocal flags set
                // below are the only changes made to cached objects.
                localizedCaseLogs = localizedCaseLogs.OrderByDescending(r => r.CreatedDateTime).ToList();
                foreach(CaseLog localLog in localCaseLogs)
                {
                    // Local logs are matched to server logs by UserPollStateId.
                    CaseLog remoteLog = localizedCaseLogs.FirstOrDefault(r => localLog.UserPollStateId.Equals(r.UserPollStateId));
                    if (remoteLog == null)
                    {
                        // A log that exists only on the device is flagged local and added.
                        localLog.IsLocal = true;
                        localizedCaseLogs.Add(localLog);
                    }
                    else
                    {
                        remoteLog.IsLocal = true;
                        // When the server still reports "Running", the device's state and sync
                        // status replace it.
                        if ("Running".Equals(remoteLog.PollState))
                        {
                            remoteLog.PollState = localLog.PollState;
                            remoteLog.SyncStatus = localLog.SyncStatus;
                        }
                    }
                }
                // The list is sorted again by creation time, newest first, so added local-only
                // logs fall into place before slicing.
                localizedCaseLogs = localizedCaseLogs.OrderByDescending(r => r.CreatedDateTime).ToList();

                var total = localizedCaseLogs.Count;
                var list = new List<CaseLog>();
                // Takes up to count logs from startIndex on. For startIndex 40 and count 20 with
                // 45 total, only indexes 40–44 are returned.
                for (int i = 0; i < count; i++)
                {
                    if ((i + startIndex) >= total)
                        break;
                    list.Add(localizedCaseLogs[i + startIndex]);
                }

                // When the cache already covered the window and no request was made, a 200
                // response is synthesized whose TotalItems is the size of the returned slice.
                if (resp == null)
                    resp = new ResponseCaseLogList() { HttpCode = 200, Items = new List<CaseLog>(), TotalItems = list.Count } ;

                return new Tuple<ResponseCaseLogList, IEnumerable<CaseLog>>(resp, list);
            }
            catch (Exception error)
            {
                Log.Error("Unexpected exception while updating the CaseLogList", error);
                // On any exception the caller gets HttpCode 0, the exception, a total of zero and
                // an empty list.
                var ans = new ResponseCaseLogList();
                ans.HttpCode = 0;
                ans.NetworkEx = error;
                ans.TotalItems = 0;
                var cc = new List<CaseLog>();
                return new Tuple<ResponseCaseLogList, IEnumerable<CaseLog>>(ans, cc);
            }
        }

        private async Task<IList<CaseLog>> GetLocalCaseLogs()
        {
            // A null result from the processor is treated as no progress records.
            IList<PollProgress> pprs = await _surveyProcessor.GetAllProgressRecords();
            if (pprs == null)
                pprs = new List<PollProgress>();

            var result = new List<CaseLog>();

            int len = pprs?.Count ?? 0;
            for (int i = 0; i < len; i++)
            {
                PollProgress p = pprs[i];
                try
                {
                    // Only paused, completed, diagnostic-complete, imported and exported records
                    // produce case logs; any other status is skipped.
                    if (p.PollStatus == PollStatus.Paused ||
                        p.PollStatus == PollStatus.Completed ||
                        p.PollStatus == PollStatus.CompleteDiagnostic ||
                        p.PollStatus == PollStatus.Imported ||
                        p.PollStatus == PollStatus.Exported)
                    {
                        CaseLog thisLog = null;
                        Log.Info("UserPollStateId: " + p.UserPollStateId);

                        // A record whose poll context cannot be loaded is removed from progress
                        // storage and yields no log.
                        QuavivioSurveyContext surveyContext = await _surveyCacher.LoadPollContextAsync(p);
                        if (surveyContext == null)
                        {
                            await _surveyProcessor.RemoveProgressRecord(p);
                            continue;
                        }
                        // The user poll state is attached before CreateCaseLog runs.
                        surveyContext.UserPollState = await _surveyCacher.LoadUserPollStateAsync(p);

                        // May Not Know if the syncStatus is accurate at this point, but reports on instances
                        // not in diagnostic status.
                        int syncStatus = await _surveySyncController.GetPendingTransfersCountAsync(p.UserPollStateId);

                        thisLog = surveyContext.CreateCaseLog(p.PollStatus, syncStatus);
                        result.Add(thisLog);
                    }
                }
                catch (Exception error)
                {
                    // A record that throws is logged and skipped, so one bad record does not stop
                    // the rest.
                    Log.Warning($"Unable to load poll progress record {p.UserPollStateId} for {p.PollId} - {p.PollVersion}", error);
                }
            }

            // Sorted with newest first
            result = result.OrderByDescending(pp => pp.CreatedDateTime).ToList();
            // The result is sorted newest first by creation time.
            return result;
        }
    }
}
