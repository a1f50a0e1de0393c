/*
 * Wraps the reconnect table with insert, delete, clear and expired-row lookups. It exposes the
 * table and column names as constants taken from ReConnectConsts for callers that build SQL.
 * Insert and Delete catch and log failures and return false; the async clear and the query let
 * exceptions propagate.
 */
using System;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Database.Relational;
using System.Collections.Generic;

namespace CATI.Core.Storage
{
    
    public class ReConnectTable
    {
        /// <summary>
        /// The table's name.
        /// </summary>
        public const string TABLE_NAME = ReConnectConsts.TABLE_NAME;

        /// <summary>
        /// The record id column.
        /// </summary>
        public const string COL_ID = ReConnectConsts.COLUMN_ID;

        /// <summary>
        /// The poll id column.
        /// </summary>
        public const string COL_POLL_ID = ReConnectConsts.COLUMN_POLL_ID;

        /// <summary>
        /// The column holding when the respondent is to be contacted again.
        /// </summary>
        public const string COL_RETRY_DATE_TIME_UTC = ReConnectConsts.COLUMN_RETURN_DATETIME_UTC;

        /// <summary>
        /// The column holding the kind of recontact (callback, appointment, revisit).
        /// </summary>
        public const string COL_RE_CONTACT_TYPE = ReConnectConsts.COLUMN_RECONTACT_TYPE;

        private readonly IRelationalDatabaseTable<ReConnectRecord> _table;

        public ReConnectTable(IRelationalDatabaseTable<ReConnectRecord> table)
        {
            _table = table ?? throw new ArgumentNullException("table");
        }

        public async Task ClearAllRecordsAsync()
        {
            await _table.DeleteAllAsync();
        }

        /// <summary>
        /// A failed delete is logged and returns false instead of throwing.
        /// </summary>
        public bool Delete(ReConnectRecord record)
        {
            try
            {
                _table.Delete(record);
                return true;
            }
            catch (Exception err)
            {
                Log.Error("Error removing record from database", err);
                return false;
            }
        }   

        /// <summary>
        /// The query does not filter on recontact_type: it returns any reconnect row whose expiry
        /// is set and before the current UTC time, whatever its type. Rows with a null expiry are
        /// never returned.
        /// </summary>
        public async Task<IList<ReConnectRecord>> GetExpiredCallBackRecords()
        {
            var now = DateTime.UtcNow;
            // The table and column names are written literally here, not built from the constants
            // above.
            var sql = "SELECT * FROM reconnect WHERE expires_datetime_utc IS NOT NULL AND expires_datetime_utc < ?";
            return  await _table.QueryAsync(sql, now);
        }

        public bool Insert(ReConnectRecord record)
        {
            try
            {
                _table.Insert(record);
                return true;
            }
            catch (Exception err)
            {
                Log.Error("Issue inserting a ReConnectRecord into it's table", err);
                return false;
            }
        }

        /// <summary>
        /// Awaits the insert and returns true only when it completes without an exception.
        /// </summary>
        public async Task<bool> InsertAsync(ReConnectRecord record)
        {
            try
            {
                await _table.InsertAsync(record);
                return true;
            }
            catch (Exception err)
            {
                Log.Error("Issue inserting a ReConnectRecord into it's table", err);
                return false;
            }
        }

    }

}
