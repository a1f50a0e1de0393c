/*
 * Keeps re-contact records (callbacks and appointments) as rows in the reconnect table, each
 * paired with a JSON file of its survey context on the device. The create methods serialize the
 * ReContact to JSON, save the survey context to a file named after the user poll state id under
 * the callback folder, and return a ReConnectRecord that points at that file; they do not insert
 * it, AddAsync does. Delete removes the file and then the row, and GetSurveyContextAsync reads the
 * file back. The remaining methods list or count rows by poll, by type and by retry time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeRia.Core.Extensions;
using GarmeRia.Core.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.NewtonSoft;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using CATI.Core.Models;
using CATI.Core.Storage;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GarmeRia.Core;
using LogSeverity = GarmeRia.Core.Services.LogSeverity;

namespace CATI.Core.Services
{
    public class ReConnectService
    {
        /// <summary>
        /// Folder under the app directory that holds the saved survey context files.
        /// </summary>
        private const string CALLBACK_DIR = "Callbacks";
        /// <summary>
        /// Appended to each saved context file name, e.g. id "abc" becomes "abc.sc".
        /// </summary>
        private const string SURVEY_CONTEXT_EXT = "sc";
        private readonly AppDatabase _appDatabase;
        private readonly IFileSystemMobile _fileSystem;
        private readonly SurveyProcessor _surveyProcessor;
        private readonly ReConnectTable _reConnectTable;
        /// <summary>
        /// Cache for CallBackSurveyContextDir; stays empty until that property is first read.
        /// </summary>
        private string _surveyContextDir;

        /// <summary>
        /// Built once on first read and then reused, e.g. app directory "/data/app" gives
        /// "/data/app/Callbacks" through Path.Combine.
        /// </summary>
        public string CallBackSurveyContextDir
        {
            get
            {
                if (string.IsNullOrEmpty(_surveyContextDir))
                {
                    var appDir = _fileSystem.GetAppDirectory();
                    _surveyContextDir = Path.Combine(appDir, CALLBACK_DIR);
                }
                return _surveyContextDir;
            }
        }

        public ReConnectService(AppDatabase appDatabase, IFileSystemMobile fileSystem, SurveyProcessor surveyProcessor)
        {
            _appDatabase = appDatabase ?? throw new ArgumentNullException(nameof(appDatabase));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));
            // Table handle fetched once here and used for insert, delete, clear and the expiry
            // query.
            _reConnectTable = _appDatabase.GetReConnectTable();
        }

        /// <summary>
        /// Persists the record as given; records built by the create methods exist only in memory
        /// until passed here.
        /// </summary>
        public async Task<bool> AddAsync(ReConnectRecord record)
        {
            return await _reConnectTable.InsertAsync(record);
        }


        /// <summary>
        /// Returns false only when fetching or deleting throws; a null list from the expiry query
        /// counts as nothing to delete. Each record goes through Delete, so its context file is
        /// removed along with its row.
        /// </summary>
        public async Task<bool> CleanReConnectRecordsAsync()
        {
            var success = true;
            try
            {
                var recordsToDelete = await _reConnectTable.GetExpiredCallBackRecords();
                if(recordsToDelete != null)
                {
                    foreach(var record in recordsToDelete)
                    {
                        Delete(record);
                    }
                }
            }
            catch(Exception e)
            {
                Log.Error("Error cleaning out the CallBack information table. Getting callback information may take longer than expected", e);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Deletes the whole callback folder first and then every row in the table.
        /// </summary>
        public async Task ClearAllDataAsync()
        {
            await _fileSystem.DirectoryDeleteAsync(CallBackSurveyContextDir);
            await _reConnectTable.ClearAllRecordsAsync();
        }

        /// <summary>
        /// Stored with the Appointment type, no dialer data and no retry time; the ReContact is
        /// kept as JSON in ServerJson.
        /// </summary>
        public async Task<ReConnectRecord> CreateRecordForNoContactAsync(
                                                                ReContact reContact,
                                                                QuavivioSurveyContext surveyContext, string enumeratorId,
                                                                string clientLanguage, string countryCode, string address,
                                                                DateTime? approachTimeUtc, DateTime? expiresTimeUtc,
                                                                bool isRecording, string notes)
        {
            var serverJson = JsonSerializer.SerializeToString(reContact);

            return await CreateReConnectRecordAsync(surveyContext, enumeratorId, clientLanguage, countryCode,
                                            EReContactType.Appointment, address,
                                            DialerSampleType.None, null, null,
                                            approachTimeUtc, null, expiresTimeUtc, isRecording, notes, serverJson);
        }

        /// <summary>
        /// Same shape as the no-contact record, but returnDateTimeUtc becomes the retry time that
        /// GetAppointmentsInbetweenAsync filters on.
        /// </summary>
        public async Task<ReConnectRecord> CreateRecordForAppointmentAsync(
                                                            ReContact reContact, 
                                                            QuavivioSurveyContext surveyContext, string enumeratorId,
                                                            string clientLanguage, string countryCode, string address,
                                                            DateTime? approachTimeUtc, DateTime? returnDateTimeUtc,
                                                            DateTime? expiresDateTimeUtc, bool isRecording, string notes)
        {
            var serverJson = JsonSerializer.SerializeToString(reContact);

            return await CreateReConnectRecordAsync(surveyContext, enumeratorId, clientLanguage, countryCode,
                                           EReContactType.Appointment, address,
                                           DialerSampleType.None, null, null,
                                           approachTimeUtc, returnDateTimeUtc, expiresDateTimeUtc, isRecording, notes, serverJson);

        }

        /// <summary>
        /// Callback records carry no address but keep the dialer type and values; blank dialer
        /// values are filled from the poll state in CreateReConnectRecordAsync.
        /// </summary>
        public async Task<ReConnectRecord> CreateRecordForCallBackAsync(ReContact reContact, QuavivioSurveyContext surveyContext, 
                                                                    string enumatorId, string clientLanguage, string countryCode,
                                                                    DialerSampleType dialerSampleType, string dialerValue, string dialerInternationalValue, 
                                                                    DateTime? approachedTimeUtc, DateTime? callBackTimeUtc, DateTime? expiresTimeUtc,
                                                                    bool isRecording, string notes)
        {
            var serverJson = JsonSerializer.SerializeToString(reContact);
            return await CreateReConnectRecordAsync(surveyContext, enumatorId, clientLanguage, countryCode,
                                EReContactType.Callback, null, dialerSampleType, dialerValue, dialerInternationalValue,
                                approachedTimeUtc, callBackTimeUtc,expiresTimeUtc,isRecording, notes, serverJson);
        }

        /// <summary>
        /// Shared builder for all three record kinds; returns null when the context cannot be saved
        /// or when any step throws, after logging.
        /// </summary>
        private async Task<ReConnectRecord> CreateReConnectRecordAsync(
                       QuavivioSurveyContext surveyContext,string enumeratorId, 
                       string clientLanguage, string countryCode, 
                       EReContactType reContactType, string address,
                       DialerSampleType dialerSampleType, string dialerValue, string dialerInternationalValue,
                       DateTime? approachTimeUtc, DateTime? callbackTimeUtc, DateTime? expiresTimeUtc,
                       bool isRecording, string notes, string serverJson)
        {
            try
            {
                // Saving first means a record is only built once its SurveyContextFilePath names a
                // written file; a null or empty path stops here with null.
                var filePath = await SaveSurveyContextAsync(surveyContext);
                if (string.IsNullOrEmpty(filePath))
                {
                    Log.Error("Unable to save surveyContext to device, exiting");
                    return null;
                }

                // A blank dialer value falls back to the poll state's mobile number, e.g.
                // dialerValue "" with MobileNumber "07 123" gives "07 123", and the international
                // value becomes "07123" because its spaces are stripped below while DialerValue
                // keeps them.
                dialerValue = string.IsNullOrEmpty(dialerValue) ? surveyContext?.UserPollState?.MobileNumber : dialerValue;
                dialerInternationalValue = string.IsNullOrEmpty(dialerInternationalValue) 
                                            ? surveyContext?.UserPollState?.MobileNumber 
                                            : dialerInternationalValue;

                // Poll and UserPollState are read here without null checks; if either is missing
                // the exception is caught below and null is returned.
                return new ReConnectRecord()
                {
                    EnumeratorId = enumeratorId,
                    UserPollStateId = surveyContext.UserPollState.Id,
                    ClientLanguage = clientLanguage,
                    DialerSampleType = dialerSampleType,
                    CountryCode = countryCode,
                    Address = address,

                    DialerValue = dialerValue,
                    DialerInternationalValue = dialerInternationalValue?.Replace(" ",""),
                    ApproachedDateTimeUtc = approachTimeUtc,
                    ReContactType = reContactType,
                    RetryDateTimeUtc = callbackTimeUtc,
                    PollExpiresDateTimeUtc = expiresTimeUtc,
                    PollId = surveyContext.Poll.Id,
                    PollVersion = surveyContext.Poll.Version,

                    IsRecording = isRecording,
                    Notes = notes,
                    SurveyContextFilePath = filePath,
                    CreatedDateTimeUtc = DateTime.UtcNow,
                    
                    ServerJson = serverJson
                };
            }
            catch(Exception e)
            {
                Log.Error("Error creating a CallbackRecord from a QuavivioSurveyContext", e);
            }

            return null;
        }




        /// <summary>
        /// Removes the context file only when the stored path splits into folder and file name; the
        /// row delete runs whether or not there was a file.
        /// </summary>
        public void Delete(ReConnectRecord record)
        {
            var split = record?.SurveyContextFilePath?.SplitPathAndFile();
            if (split != null)
            {
                _fileSystem.FileDelete(split.Item1, split.Item2);
            }
            
            _reConnectTable.Delete(record);
        }

        /// <summary>
        /// Returns one PollId and Count pair per poll, ordered by poll id; the aliases name the
        /// result columns and are reused in GROUP BY and ORDER BY. Returns null if the query
        /// throws.
        /// </summary>
        public async Task<IList<ReConnectPollIdAndCount>> GetPendingCallbackPollsAsync()
        {
            const string alisPollId = "PollId";
            const string alisCount = "Count";

            var sql = $"select poll_id as {alisPollId}, count(id) as {alisCount} FROM reconnect GROUP BY {alisPollId} ORDER BY {alisPollId}";
            Log.Info(sql);

            IList<ReConnectPollIdAndCount> polls = null;

            try
            {
                polls = await _appDatabase.QueryAsync<ReConnectPollIdAndCount>(sql);
            }
            catch(Exception e)
            {
                Log.Error("Exception trying to get polls", e);
            }

            return polls;
        }

        /// <summary>
        /// Lists every row, or only one poll's rows when pollId is given, ordered by
        /// return_datetime_utc. The long value is written straight into the SQL text. Unlike the
        /// poll count above, exceptions are not caught here.
        /// </summary>
        public async Task<IList<ReConnectRecord>> GetCallbackInterviewsAsync(long? pollId = null)
        {
            var sql = $@"select * from reconnect";

            if (pollId != null)
            {
                sql += $" where {ReConnectTable.COL_POLL_ID} = {pollId.Value}";
            }

            sql += $" order by return_datetime_utc";

            return await _appDatabase.QueryAsync<ReConnectRecord>(sql);
        }

        /// <summary>
        /// Counts appointment rows whose retry time lies in the closed range from startUtc to
        /// endUtc; the two placeholders bind to startUtc and endUtc in that order.
        /// </summary>
        public async Task<int> GetAppointmentsInbetweenAsync(DateTime startUtc, DateTime endUtc)
        {
            var sql = $"select count({ReConnectTable.COL_ID}) from {ReConnectTable.TABLE_NAME} " +
                      $"where {ReConnectTable.COL_RETRY_DATE_TIME_UTC} >= ? AND {ReConnectTable.COL_RETRY_DATE_TIME_UTC} <= ? " +
                      $"AND {ReConnectTable.COL_RE_CONTACT_TYPE} = {(int) EReContactType.Appointment}";

            return await _appDatabase.QueryScalarAsync<int>(sql, LogSeverity.Info, startUtc, endUtc);
        }

        /// <summary>
        /// Same count but for the Callback type; both counts read the same retry column, so the
        /// type filter is what keeps appointments and callbacks apart.
        /// </summary>
        public async Task<int> GetCallBacksInbetweenAsync(DateTime startUtc, DateTime endUtc)
        {
            var sql = $"select count({ReConnectTable.COL_ID}) from {ReConnectTable.TABLE_NAME} " +
                      $"where {ReConnectTable.COL_RETRY_DATE_TIME_UTC} >= ? AND {ReConnectTable.COL_RETRY_DATE_TIME_UTC} <= ? " +
                      $"AND {ReConnectTable.COL_RE_CONTACT_TYPE} = {(int) EReContactType.Callback}";

            return await _appDatabase.QueryScalarAsync<int>(sql,LogSeverity.Info, startUtc, endUtc);
        }

        /// <summary>
        /// Reads back the file written by SaveSurveyContextAsync and deserializes it; returns null
        /// when the record or its path is null or the path does not split.
        /// </summary>
        public async Task<QuavivioSurveyContext> GetSurveyContextAsync(ReConnectRecord record)
        {
            QuavivioSurveyContext context = null;

            Tuple<string,string> path = record?.SurveyContextFilePath?.SplitPathAndFile();
            if (path != null)
            {
                var bytes = await _fileSystem.ReadFileAsync(path?.Item1, path?.Item2);
                context = JsonSerializer.Deserialize<QuavivioSurveyContext>(bytes);
            }

            return context;
        }

        /// <summary>
        /// Returns the path reported by WriteFileAsync, or null when the context has no user poll
        /// state id. The folder is created if missing, and an existing file with the same name is
        /// deleted first, so saving again for the same poll state replaces the old context.
        /// </summary>
        private async Task<string> SaveSurveyContextAsync(QuavivioSurveyContext surveyContext)
        {
            var fileName = surveyContext?.UserPollState?.Id;
            if (string.IsNullOrEmpty(fileName))
            {
                Log.Error("No ID for the surveyContext, this file cannot be saved");
                return null;
            }

            fileName += $".{SURVEY_CONTEXT_EXT}";

            if(!_fileSystem.DirectoryExists(CallBackSurveyContextDir))
            {
                await _fileSystem.CreateFolderPathAsync(CallBackSurveyContextDir);
            }

            if(_fileSystem.FileExists(CallBackSurveyContextDir,fileName))
            {
                _fileSystem.FileDelete(CallBackSurveyContextDir,fileName);
            }

            var jsonString = JsonSerializer.SerializeToString(surveyContext);
            return await _fileSystem.WriteFileAsync(CallBackSurveyContextDir, fileName, jsonString);
        }
    }
}
