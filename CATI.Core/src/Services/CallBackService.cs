/*
 * Manages callbacks, each stored as a row in the callback table plus a JSON file of its serialized
 * survey context under the app directory's Callbacks folder. CreateCallbackRecordAsync saves the
 * context file first and builds a record that points at it; the caller then passes that record to
 * AddAsync to insert it. GetSurveyContextAsync reads the file back from the record's path. Delete
 * removes the file and then the row, and CleanCallBacksAsync applies Delete to each expired
 * record. The remaining methods query the table with SQL to list or count callbacks.
 */
using CATI.Core.Models;
using CATI.Core.Storage;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.FileSystem.Common;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.NewtonSoft;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CATI.Core.Services
{
    public class CallBackService
    {
        private const string CALLBACK_DIR = "Callbacks";
        private const string SURVEY_CONTEXT_EXT = "sc";
        private readonly AppDatabase _appDatabase;
        private readonly IFileSystemMobile _fileSystem;
        private readonly SurveyProcessor _surveyProcessor;
        private readonly CallbackTable _callBackTable;

        /// <summary>
        /// Cache for CallBackSurveyContextDir, filled on first access.
        /// </summary>
        private string _surveyContextDir;

        // path where all the survey context records are stored if any
        public string CallBackSurveyContextDir
        {
            get
            {
                // The path is resolved once from the app directory and reused, e.g. appDir
                // "/data/app" gives "/data/app/Callbacks".
                if (string.IsNullOrEmpty(_surveyContextDir))
                {
                    var appDir = _fileSystem.GetAppDirectory();
                    _surveyContextDir = Path.Combine(appDir, CALLBACK_DIR);
                }

                return _surveyContextDir;
            }
        }
      
        public CallBackService(AppDatabase appDatabase,
                               IFileSystemMobile fileSystem,
                               SurveyProcessor surveyProcessor)
        {
            _appDatabase = appDatabase ?? throw new ArgumentNullException(nameof(appDatabase));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));

            // The table handle is taken once here and used by the insert, delete, expiry and clear
            // operations.
            _callBackTable = _appDatabase.GetCallbackTable();
        }

        /// <summary>
        /// Returns the table's insert result. The record is expected to come from
        /// CreateCallbackRecordAsync, so its context file already exists on disk.
        /// </summary>
        public async Task<bool> AddAsync(CallBackRecord record)
        {
            return await _callBackTable.InsertAsync(record);
        }

        /// <summary>
        /// Returns false if fetching or deleting throws. The loop stops at the first exception, and
        /// deletions made before it are kept.
        /// </summary>
        public async Task<bool> CleanCallBacksAsync()
        {
            var fullSuccess = true;

            try
            {
                var expiredCallBacks = await _callBackTable.GetExpiredCallBackRecords();

                // A null result is treated as having nothing expired.
                if(expiredCallBacks != null)
                {
                    foreach (var callback in expiredCallBacks)
                    {
                        // Delete is synchronous and removes both the context file and the table
                        // row.
                        Delete(callback);
                    } 
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error cleaning out the CallBack information table. Getting callback information may take longer than expected", ex);
                fullSuccess = false;
            }

            return fullSuccess;          
        }


        /// <summary>
        /// Clears all data from the database
        /// </summary>
        public async Task ClearAllDataAsync()
        {
            // deletes the files
            await _fileSystem.DirectoryDeleteAsync(CallBackSurveyContextDir);
            // deletes the DB records
            await _callBackTable.ClearAllRecordsAsync();
        }

        /// <summary>
        /// Builds the record without inserting it; the caller must pass it to AddAsync. Returns
        /// null when the context cannot be saved or any step throws.
        /// </summary>
        public async Task<CallBackRecord> CreateCallbackRecordAsync(
            QuavivioSurveyContext surveyContext,
            string enumeratorId,
            string countryCode,
            DialerSampleType dialerSampleType,
            string dialerValue,
            string dialerInternationalValue,
            DateTime callbackTimeUtc,
            DateTime? expiresTimeUtc,
            bool isRecording,
            string notes)
        {
            try
            {
                // The file is written first because the record stores the returned path.
                var surveyContextFilePath = await SaveSurveyContextAsync(surveyContext);

                if (string.IsNullOrEmpty(surveyContextFilePath))
                {
                    Log.Error("Unable to save surveyContext to device, exiting");
                    return null;
                }

                // Without an explicit dialer value, the respondent's mobile number from the poll
                // state is used.
                if (string.IsNullOrEmpty(dialerValue))
                {
                    dialerValue = surveyContext?.UserPollState?.MobileNumber;
                }

                if (string.IsNullOrEmpty(dialerInternationalValue))
                {
                    dialerInternationalValue = surveyContext?.UserPollState?.MobileNumber;
                }

                // Only the international value has its spaces stripped, e.g. "+1 555 0100" becomes
                // "+15550100". CreatedDateUtc is stamped here, not at insert time.
                var record = new CallBackRecord()
                {
                    EnumeratorId = enumeratorId,
                    ParentUserPollStateId = surveyContext.UserPollState.Id,
                    DialerSampleType = dialerSampleType,
                    CountryCode = countryCode,
                    DialerValue = dialerValue,
                    DialerInternationalValue = dialerInternationalValue?.Replace(" ", ""),
                    CallbackDateTimeUtc = callbackTimeUtc,
                    ExpiresDateTimeUtc = expiresTimeUtc,
                    PollId = surveyContext.Poll.Id,
                    PollVersion = surveyContext.Poll.Version,
                    IsRecording = isRecording,
                    Notes = notes,
                    SurveyContextFilePath = surveyContextFilePath,
                    CreatedDateUtc = DateTime.UtcNow
                };

                return record;
            }
            catch (Exception ex)
            {
                Log.Error("Error creating a CallbackRecord from a QuavivioSurveyContext", ex);
                return null;
            }
        }

        /// <summary>
        /// The file is deleted only when the record has a path, but deleting the row is always
        /// attempted.
        /// </summary>
        public void Delete(CallBackRecord record)
        {
            var folderAndFile = record?.SurveyContextFilePath?.SplitPathAndFile();
            if (folderAndFile != null)
            {
                _fileSystem.FileDelete(folderAndFile.Item1, folderAndFile.Item2);
            }

            this._callBackTable.Delete(record);
        }

        /// <summary>
        /// Counts callback rows per poll, in ascending poll id order. The PollId and Count aliases
        /// match the model's property names so each row maps onto CallBackPollIdAndCount. Returns
        /// null on error instead of throwing.
        /// </summary>
        public async Task<IList<CallBackPollIdAndCount>> GetPendingCallbackPollsAsync()
        {
            var pollIdColumnName = "PollId";
            var countColumnName = "Count";

            var sql = "select poll_id as " + pollIdColumnName + ", count(id) as " + countColumnName + 
                     " FROM callback GROUP BY " + pollIdColumnName + " ORDER BY " + pollIdColumnName;

            Log.Info(sql);
            IList<CallBackPollIdAndCount> polls = null;
            try
            {
                polls = await _appDatabase.QueryAsync<CallBackPollIdAndCount>(sql);
            }
            catch (Exception ex)
            {

                Log.Error("Exception trying to get polls", ex);
            }

            return polls;
        }


        /// <summary>
        /// With no pollId, all callbacks are returned; otherwise only that poll's. Either way, the
        /// earliest callback time comes first.
        /// </summary>
        public async Task<IList<CallBackRecord>> GetCallbackInterviewsAsync(long? pollId = null)
        {
            var sql = "select * from callback";
            if (pollId.HasValue)
            {
                sql += string.Format(" where {0} = {1}", CallbackSqlConstants.COLUMN_POLL_ID, pollId.Value);
            }

            sql += " order by " + CallbackSqlConstants.COLUMN_CALLBACK_DATETIME_UTC;
            return await _appDatabase.QueryAsync<CallBackRecord>(sql);
        }

        /// <summary>
        /// Both ends of the range are inclusive, and the bounds are bound as query parameters.
        /// </summary>
        public async Task<int> GetCallBacksInbetweenAsync(DateTime startUtc, DateTime endUtc)
        {
            var sql = "select count(id) from callback where callback_datetime_utc >= ? AND callback_datetime_utc <= ?";
            return await _appDatabase.QueryScalarAsync<int>(sql, startUtc, endUtc);
        }

        /// <summary>
        /// Returns null when the record or its path is missing; otherwise deserializes the whole
        /// file.
        /// </summary>
        public async Task<QuavivioSurveyContext> GetSurveyContextAsync(CallBackRecord record)
        {
            var folderAndFile = record?.SurveyContextFilePath?.SplitPathAndFile();
            QuavivioSurveyContext surveyContext = null;
            if (folderAndFile != null)
            {
                var bytes = await _fileSystem.ReadFileAsync(folderAndFile?.Item1, folderAndFile?.Item2);
                surveyContext = JsonSerializer.Deserialize<QuavivioSurveyContext>(bytes);
            }

            return surveyContext;
        }

        /// <summary>
        /// Saves a QuavivioSurveyContext to the applications collected surveys data directory. 
        /// This is only for the purposes of persisting the context to be loaded again at a later date.
        /// </summary>
        /// <returns>The path to where the file has been saved, null if unsuccessful</returns>
        private async Task<string> SaveSurveyContextAsync(QuavivioSurveyContext surveyContext)
        {
            // The file is named after the user poll state id, e.g. id "abc" gives "abc.sc", so
            // saving the same poll state again targets the same file.
            var fileName = surveyContext?.UserPollState?.Id;

            if(string.IsNullOrEmpty(fileName))
            {
                Log.Error("No ID for the surveyContext, this file cannot be saved");
                return null;
            }

            fileName = fileName + "." + SURVEY_CONTEXT_EXT;

            // The folder is created on first save, or again after ClearAllDataAsync has deleted
            // it.
            if (!_fileSystem.DirectoryExists(CallBackSurveyContextDir))
            {
                await _fileSystem.CreateFolderPathAsync(CallBackSurveyContextDir);
            }

            // Any existing file for this poll state is removed first, so the new write replaces
            // it.
            if (_fileSystem.FileExists(CallBackSurveyContextDir, fileName))
            {
                _fileSystem.FileDelete(CallBackSurveyContextDir, fileName);
            }

            var value = JsonSerializer.SerializeToString(surveyContext);
            var filePath = await _fileSystem.WriteFileAsync(CallBackSurveyContextDir, fileName, value);

            // This path is stored in the record and later split back into folder and file by
            // Delete and GetSurveyContextAsync.
            return filePath;
        }
    }
}
