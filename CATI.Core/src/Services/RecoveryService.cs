/*
 * Recovers user poll state files kept on the device under SurveyCacher/PollProgress by posting
 * each file's JSON to the server's recover endpoint and recording every handled file in a local
 * recovery table. Two recovery runs share one flow: list the files, derive each state id from the
 * file name, skip ids the table already holds, read and decode the file, post it, then add a table
 * row on success or when the content can't be read. The recovery database is also the key-value
 * store for the markers that tell later runs where to start or whether a run finished. Progress
 * goes to an optional callback as total, succeeded, failed and a final-call flag.
 */
using CATI.Core.Storage;

using GarmeRia.FileSystem.Common;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.KeyValueStorage.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CATI.Core.Services
{
    public class RecoveryService
    {
        /// <summary>
        /// Key of the UTC time of the last user poll state recovery run that had no failures; the
        /// next scan only takes files written after it.
        /// </summary>
        public const string LAST_RECOVERY_RUN = "lastRecoveryRunOn";
        /// <summary>
        /// Key of an int flag that is set to 1 once the PollData folder has been cleared.
        /// </summary>
        public const string UTF_32_POLL_DIR_DATA_DELETED = "deletedUtf32PollData";
        /// <summary>
        /// Key of the UTC time the data-loss recovery finished with no failures and no cancel; the
        /// completion check reads it.
        /// </summary>
        public const string RECOVERY_FOR_2023_03_01_BUG_COMPLETED_ON_UTC = "recoveryFor_2023-03-01_CompletedOnUtc";

        /// <summary>
        /// Holds the table of state ids already handled; a row there means a file is never posted
        /// again by either run.
        /// </summary>
        readonly RecoveryDatabase _recoveryDatabase;
        readonly EnumeratorService _enumeratorService;
        readonly IFileSystemMobile _fileSystem;
        readonly INetworkSettings _networkSettings;
        readonly IRestService _restService;
        readonly SurveyCacher _surveyCacher;
        readonly IKeyValueStorage _keyValueStorage;

        public RecoveryService(
            RecoveryDatabase recoveryDatabase,
            EnumeratorService enumeratorService,
            IFileSystemMobile fileSystem,
            INetworkSettings networkSettings,
            IRestService restService,
            SurveyCacher surveyCacher)
        {
            _recoveryDatabase = recoveryDatabase ?? throw new ArgumentNullException(nameof(recoveryDatabase));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            // The recovery database serves as the key-value store too, so markers and recovery
            // rows live in the same database.
            _keyValueStorage = recoveryDatabase;
        }

        /// <summary>
        /// Builds &lt;app dir&gt;/SurveyCacher/PollProgress, where each state file is named
        /// &lt;id&gt;.state.json; the id extraction elsewhere relies on this path's length.
        /// </summary>
        string GetPollProgressDir()
        {
            string appDir = _fileSystem.GetAppDirectory();
            string pollDataDir = Path.Combine(appDir, "SurveyCacher");
            string userPollProgressDir = Path.Combine(pollDataDir, "PollProgress");
            return userPollProgressDir;
        }

        /// <summary>
        /// Sibling PollData folder, used only by the deletion below.
        /// </summary>
        string GetPollDataDir()
        {
            string appDir = _fileSystem.GetAppDirectory();
            string pollDataDir = Path.Combine(appDir, "SurveyCacher");
            string userPollDataDir = Path.Combine(pollDataDir, "PollData");
            return userPollDataDir;
        }

        /// <summary>
        /// Posts each changed state file that has no recovery row, oldest first. The last-run
        /// marker moves forward only when nothing failed, so failed files keep write times after
        /// the old marker and are offered again next run, while handled ones are skipped through
        /// their table rows.
        /// </summary>
        public async Task RunUserPollStateRecoveryProcess(CancellationTokenSource cancellationSource, Action<int, int, int, bool>? updateStatus = null)
        {
            var filesToSave = await GetFilesToRecoverAsync();
            var count = filesToSave?.Count() ?? 0;
            var success = 0;
            var failed = 0;

            if (count > 0)
            {
                var table = _recoveryDatabase.GetRecoveryTableUserPollState();
                // The first report has zero counts so the caller can show the total before any
                // request is made.
                updateStatus?.Invoke(count, success, failed, false);
                var url = $"{_networkSettings.ApiEndpoint}/api/couchdb/app-userpollstate-recover";
                var enumeratorId = _enumeratorService.UserId;

                for (int i = 0; i < count; i++)
                {
                    Tuple<DateTime, string, string> e = filesToSave![i];

                    // Cancelling counts the current and every remaining file as failed, e.g. count
                    // 10 cancelled at i = 3 adds 7, which keeps the last-run marker from
                    // advancing.
                    if (cancellationSource.IsCancellationRequested)
                    {
                        failed += (count - i);
                        break;
                    }

                    var userPollStateId = e.Item2;

                    var pathAndFile = StringExtensions.SplitPathAndFile(e.Item3);

                    string? encoded = null;
                    try
                    {
                        // The file is read as bytes and decoded with Encoding.Default; a read or
                        // decode exception is logged and leaves encoded null.
                        var fileContent = await _fileSystem.ReadFileAsync(pathAndFile.Item1, pathAndFile.Item2);
                        encoded = Encoding.Default.GetString(fileContent);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Default decoding failure for {userPollStateId} and enumerator {enumeratorId}", ex);
                        encoded = null;
                    }

                    // Empty or unreadable content can't be sent, so the file is still recorded and
                    // counted as a success, and it won't be offered again.
                    if (string.IsNullOrEmpty(encoded))
                    {
                        Log.Critical($"Recovery unavailable for {userPollStateId}, user {enumeratorId}");
                        await table.AddAsync(
                            new RecoveryUserPollState()
                            {
                                UserPollStateId = userPollStateId,
                                FilePath = pathAndFile.Item1,
                                FileName = pathAndFile.Item2,
                                RecoveredAtUtc = DateTime.UtcNow
                            });
                        success++;
                    }
                    else
                    {
                        // The decoded text is the request body with a JSON content type; only a
                        // successful response adds the row that marks the id as sent.
                        var resp = await new RecoverLossUserPollStateRequest().DoRequestAsync(_restService, encoded, "application/json", _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
                        if (resp.IsSuccess())
                        {
                            Log.Info($"Recovery successful for {userPollStateId}, user {enumeratorId}");
                            await table.AddAsync(
                                new RecoveryUserPollState()
                                {
                                    UserPollStateId = userPollStateId,
                                    FilePath = pathAndFile.Item1,
                                    FileName = pathAndFile.Item2,
                                    RecoveredAtUtc = DateTime.UtcNow
                                });
                            success++;
                        }
                        else
                        {
                            // No row is added, so the id stays eligible on the next run.
                            Log.Error($"Failed sync of {userPollStateId}, user {enumeratorId}");
                            failed += 1;
                        }
                    }

                    updateStatus?.Invoke(count, success, failed, false);
                }

                // The final report passes true so the caller knows the loop has ended.
                updateStatus?.Invoke(count, success, failed, true);

                if(failed == 0)
                {
                    _keyValueStorage.PutDateTime(LAST_RECOVERY_RUN, DateTime.UtcNow);
                }
            }
        }

        /// <summary>
        /// Returns the stored time of the last run without failures, or a fixed UTC fallback
        /// instant when none was stored, which bounds the first scan.
        /// </summary>
        DateTime RecoveryLastRun()
        {
            return _keyValueStorage.GetDateTime(LAST_RECOVERY_RUN) ?? new DateTime(2023, 12, 13, 00, 00, 00, DateTimeKind.Utc).ToUniversalTime();
        }

        /// <summary>
        /// Lists PollProgress files written after the last run whose id has no recovery row, as
        /// (last write UTC, id, full path) sorted oldest first; a null folder listing yields an
        /// empty list.
        /// </summary>
        async Task<IList<Tuple<DateTime, string, string>>> GetFilesToRecoverAsync()
        {
            var table = _recoveryDatabase.GetRecoveryTableUserPollState();
            var lastRun = RecoveryLastRun();
            string userPollStateDir = GetPollProgressDir();
            var l = _fileSystem.GetFolderFiles(userPollStateDir);
            var filesToSave = new List<Tuple<DateTime, string, string>>();
            if (l != null)
            {
                // Cuts the folder prefix plus separator and the 11-character suffix, e.g. folder
                // "/a/SurveyCacher/PollProgress" (28 chars) gives startAt 29, and
                // "/a/SurveyCacher/PollProgress/abc.state.json" (43 chars) yields Substring(29, 3)
                // = "abc".
                var startAt = userPollStateDir.Length + 1;
                var trimOffEnd = ".state.json".Length;

                foreach (var filePath in l)
                {
                    // The write time is read directly through System.IO; it must be strictly later
                    // than the marker, so a file written exactly at the marker time is left out.
                    var accessed = File.GetLastWriteTimeUtc(filePath);
                    if (accessed > lastRun)
                    {
                        var pathAndFile = StringExtensions.SplitPathAndFile(filePath);
                        var userPollStateId = filePath.Substring(startAt, filePath.Length - startAt - trimOffEnd);
                        var sent = await table.HasUserPollState(userPollStateId);
                        if (!sent)
                        {
                            filesToSave.Add(new Tuple<DateTime, string, string>(accessed, userPollStateId, filePath));
                        }
                    }
                }
            }
            if (filesToSave.Any())
            {
                // Oldest first, so the earliest changes reach the server first.
                filesToSave = filesToSave.OrderBy(rec => rec.Item1).ToList();
            }

            return filesToSave;
        }

        /// <summary>
        /// Deletes every file in PollData, then sets the flag to 1 even when the folder is missing
        /// or empty, so the check below reports true after any call.
        /// </summary>
        public void DeleteUtf32UserPollData()
        {
            var userPollDataDir = GetPollDataDir();
            if (_fileSystem.DirectoryExists(userPollDataDir))
            {
                var l = _fileSystem.GetFolderFiles(userPollDataDir);
                if ((l?.Count() ?? 0) > 0)
                {
                    foreach (var filePath in l!)
                    {
                        var pathAndFile = StringExtensions.SplitPathAndFile(filePath);
                        _fileSystem.FileDelete(pathAndFile.Item1, pathAndFile.Item2);
                    }
                }
            }
            _keyValueStorage.PutInt(UTF_32_POLL_DIR_DATA_DELETED, 1);
        }

        /// <summary>
        /// True only when a positive value was stored; a missing key gives false.
        /// </summary>
        public bool Utf32PollDataDeleted()
        {
            var deleted = _keyValueStorage.GetInt(UTF_32_POLL_DIR_DATA_DELETED);
            return (deleted != null) && (deleted.Value > 0);
        }

        /// <summary>
        /// Returns the PollProgress listing, or null with a log entry when the SurveyCacher folder
        /// or its PollProgress folder is missing.
        /// </summary>
        public IEnumerable<string>? GetPollProgressFiles()
        {
            string appDir = _fileSystem.GetAppDirectory();
            string pollDataDir = Path.Combine(appDir, "SurveyCacher");
            if (!_fileSystem.DirectoryExists(pollDataDir))
            {
                Log.Info($"No directory {pollDataDir}");
                return null;
            }
            string userPollProgressDir = Path.Combine(pollDataDir, "PollProgress");
            if (!_fileSystem.DirectoryExists(userPollProgressDir))
            {
                Log.Info($"No directory {userPollProgressDir}");
                return null;
            }
            return _fileSystem.GetFolderFiles(userPollProgressDir);
        }
        /// <summary>
        /// Reports whether the data-loss backup is done: true when the completion marker is later
        /// than a fixed cutoff, when there are no files, or when every file's id has a recovery
        /// row, and false at the first id without one. It writes no marker itself.
        /// </summary>
        public async Task<bool> DataLossOn20230301BackupCompletedAsync()
        {
            var backupLastRun = _keyValueStorage.GetDateTime(RECOVERY_FOR_2023_03_01_BUG_COMPLETED_ON_UTC);
            if (backupLastRun != null)
            {
                // The cutoff is built as local time and converted to UTC so it compares with the
                // marker, which is stored from DateTime.UtcNow.
                var restrictedTo = new DateTime(2023, 2, 28, 12, 00, 0, DateTimeKind.Local).ToUniversalTime();
                if (backupLastRun.Value > restrictedTo)
                {
                    Log.Info($"Emergency Backup Already Done on {backupLastRun.Value}");
                    return true;
                }
            }

            //  Locate data ...
            var files = GetPollProgressFiles();
            if (files == null)
            {
                Log.Info("Files returns null, nothing to recover");
                return true;
            }

            // An empty listing means there is nothing left to back up.
            if (files.Count() <= 0)
            {
                Log.Info($"Files count is {files.Count()}");
                return true;
            }

            var table = _recoveryDatabase.GetRecoveryTableUserPollState();

            string userPollStateDir = GetPollProgressDir();
            //  NOTE: Assuming the path doesn't differ when getting different examples of
            //  the directory for the platform
            var startAt = userPollStateDir.Length + 1;
            var trimOffEnd = ".state.json".Length;
            foreach (var filePath in files)
            {
                // Same id extraction as the scan above: folder length plus one, minus the
                // ".state.json" suffix.
                var userPollState = filePath.Substring(startAt, filePath.Length - startAt - trimOffEnd);
                Log.Info($"Looking for userPollState {userPollState} from {filePath}");
                var sent = await table.HasUserPollState(userPollState);
                if (!sent)
                {
                    Log.Info($"No Sync Record for {userPollState}. Emergency Backup Still Needs to Complete.");
                    return false;
                }
            }

            Log.Info("All records have been checked and ensured that they have been synced to the server. Turning off emergency backup.");
            return true;
        }

        /// <summary>
        /// Posts every PollProgress state file without a recovery row, checking for UTF-32 content
        /// before decoding. Unlike the other run it has no write-time filter or ordering, counts
        /// files already recorded as successes, and a cancel just stops the loop without adding to
        /// failed.
        /// </summary>
        public async Task DataLossOn20230301RecoveryProcessAsync(IKeyValueStorage appKeyValueStorage, CancellationTokenSource cancellationSource, Action<int, int, int, bool>? updateStatus = null)
        {
            var table = _recoveryDatabase.GetRecoveryTableUserPollState();

            string userPollStateDir = GetPollProgressDir();
            var fileCollection = _fileSystem.GetFolderFiles(userPollStateDir);
            var count = fileCollection?.Count() ?? 0;
            var success = 0;
            var failed = 0;

            if (count > 0)
            {
                updateStatus?.Invoke(count, success, failed, false);
                var url = $"{_networkSettings.ApiEndpoint}/api/couchdb/app-userpollstate-recover";
                var enumeratorId = _enumeratorService.UserId;

                var startAt = userPollStateDir.Length + 1;
                var trimOffEnd = ".state.json".Length;
                foreach (var filePath in fileCollection!)
                {
                    if (cancellationSource.IsCancellationRequested)
                    {
                        break;
                    }

                    var pathAndFile = StringExtensions.SplitPathAndFile(filePath);
                    var userPollStateId = filePath.Substring(startAt, filePath.Length - startAt - trimOffEnd);

                    // Files already recorded count as successes so the succeeded and failed counts
                    // can reach the total.
                    var alreadySynced = await table.HasUserPollState(userPollStateId);
                    if (alreadySynced)
                    {
                        success++;
                        updateStatus?.Invoke(count, success, failed, false);
                        continue;
                    }

                    // This read has no try block, so a read exception leaves the method and the
                    // run ends without the final status call.
                    var fileContent = await _fileSystem.ReadFileAsync(pathAndFile.Item1, pathAndFile.Item2);

                    string? encoded = null;
                    // Files of four bytes or fewer are not decoded, leave encoded null and are
                    // recorded as unavailable.
                    if (fileContent.Length > 4)
                    {
                        // Zero bytes at offsets 1 to 3 mean the first character took four bytes
                        // with only the lowest set, as little-endian UTF-32 stores '{' as 7B 00 00
                        // 00; Encoding.UTF32 is little-endian, so it decodes such files.
                        if (fileContent[1] == 0 && fileContent[2] == 0 && fileContent[3] == 0)
                        {
                            try
                            {
                                encoded = Encoding.UTF32.GetString(fileContent);
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"UTF32 decoding failure for {userPollStateId} and enumerator {enumeratorId}", ex);
                                encoded = null;
                            }
                        }
                        else
                        {
                            try
                            {
                                encoded = Encoding.Default.GetString(fileContent);
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"Default decoding failure for {userPollStateId} and enumerator {enumeratorId}", ex);
                                encoded = null;
                            }
                        }
                    }

                    // Content that can't be decoded is recorded and counted as a success, so it is
                    // not retried.
                    if (string.IsNullOrEmpty(encoded))
                    {
                        Log.Critical($"Recovery unavailable for {userPollStateId}, user {enumeratorId}");
                        await table.AddAsync(
                            new RecoveryUserPollState()
                            {
                                UserPollStateId = userPollStateId,
                                FilePath = pathAndFile.Item1,
                                FileName = pathAndFile.Item2,
                                RecoveredAtUtc = DateTime.UtcNow
                            });
                        success++;
                    }
                    else
                    {
                        // Uses the POST request type instead of the raw post of the other run,
                        // against the same endpoint path.
                        var resp = await new Recover20230301DataLoss().DoRequestAsync(_restService, encoded, "application/json", _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
                        if (resp.IsSuccess())
                        {
                            Log.Info($"Recovery successful for {userPollStateId}, user {enumeratorId}");
                            await table.AddAsync(
                                new RecoveryUserPollState()
                                {
                                    UserPollStateId = userPollStateId,
                                    FilePath = pathAndFile.Item1,
                                    FileName = pathAndFile.Item2,
                                    RecoveredAtUtc = DateTime.UtcNow
                                });
                            success++;
                        }
                        else
                        {
                            Log.Error($"Failed sync of {userPollStateId}, user {enumeratorId}");
                            failed += 1;
                        }
                    }

                    updateStatus?.Invoke(count, success, failed, false);
                }

                updateStatus?.Invoke(count, success, failed, true);
                // The completion marker is written only when no file failed and the run was not
                // cancelled. After that the completion check skips the file scan.
                if (failed == 0 && !cancellationSource.IsCancellationRequested)
                {
                    _keyValueStorage.PutDateTime(RECOVERY_FOR_2023_03_01_BUG_COMPLETED_ON_UTC, DateTime.UtcNow);
                }
            }
        }

        /// <summary>
        /// Loads &lt;id&gt;.state.json from PollProgress through the survey cacher and returns its
        /// ReContacts list, or null when the file is absent or the loaded state or its list is
        /// null.
        /// </summary>
        public async Task<List<ReContact>?> RecoverReContactEntriesAsync(string userPollStateId)
        {
            List<ReContact>? resp = null;
            var path = GetPollProgressDir();
            var file = userPollStateId + ".state.json";
            if (_fileSystem.FileExists(path, file))
            {
                var data = await _surveyCacher.LoadUserPollStateAsync(path, file);
                if(data?.ReContacts != null)
                {
                    resp = data.ReContacts;
                }
            }
            return resp;
        }

        /// <summary>
        /// Request for the recover endpoint, used by the first recovery run.
        /// </summary>
        internal class RecoverLossUserPollStateRequest : Request<RecoverLossUserPollStateResponse>
        {
            // The body is the file's JSON as it is, which a raw post sends.
            public const RequestType TYPE = RequestType.PostRaw;

            public static readonly string PATH = "/api/couchdb/app-userpollstate-recover";

            public RecoverLossUserPollStateRequest() : base(TYPE, PATH)
            {
            }
        }


        internal class RecoverLossUserPollStateResponse : ResponseSelfParse
        {
            public string? Body { get; private set; }

            /// <summary>
            /// Keeps the status code and body and returns true for every response, so success is
            /// judged by the caller's IsSuccess check.
            /// </summary>
            public override bool ParseResponse(int httpCode, string body)
            {
                HttpCode = httpCode;
                Body = body;
                return true;
            }
        }
    }

    /// <summary>
    /// Request for the same recover path as the nested request but typed POST; used by the
    /// data-loss recovery run.
    /// </summary>
    internal class Recover20230301DataLoss : Request<Response20230301DataLoss>
    {
        public const RequestType TYPE = RequestType.POST;

        public static readonly string PATH = "/api/couchdb/app-userpollstate-recover";

        public Recover20230301DataLoss() : base(TYPE, PATH)
        {
        }
    }

    internal class Response20230301DataLoss : ResponseSelfParse
    {
        public string? Body { get; private set; }

        /// <summary>
        /// Stores the code and body and accepts any response; the caller's IsSuccess check decides
        /// whether the row is added.
        /// </summary>
        public override bool ParseResponse(int httpCode, string body)
        {
            HttpCode = httpCode;
            Body = body;
            return true;
        }
    }
}
