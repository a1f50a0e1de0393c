/*
 * Wraps the callback table with insert, delete, clear and expired-row lookups. Insert and Delete
 * catch and log failures and return false. The async clear and the query let exceptions reach the
 * caller.
 */
using System;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Database.Relational;
using System.Collections.Generic;

namespace CATI.Core.Storage
{
    [Obsolete("Use ReConnectTable")]
    public class CallbackTable
    {
        private readonly IRelationalDatabaseTable<CallBackRecord> _table;

        public CallbackTable(IRelationalDatabaseTable<CallBackRecord> table)
        {
            _table = table ?? throw new ArgumentNullException("table");
        }

        public async Task ClearAllRecordsAsync()
        {
            await _table.DeleteAllAsync();
        }

        public bool Delete(CallBackRecord record)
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
        /// Returns the rows whose expiry is set and earlier than the current UTC time, which is
        /// passed as the single query parameter. Rows with a null expiry are never returned.
        /// </summary>
        public async Task<IList<CallBackRecord>> GetExpiredCallBackRecords()
        {
            var now = DateTime.UtcNow;
            var sql = "SELECT * FROM callback WHERE expires_datetime_utc IS NOT NULL AND expires_datetime_utc < ?";
            return  await _table.QueryAsync(sql, now);
        }

        public bool Insert(CallBackRecord record)
        {
            try
            {
                _table.Insert(record);
                return true;
            }
            catch (Exception err)
            {
                Log.Error("Issue inserting a CallBackRecord into it's table", err);
                return false;
            }
        }

        /// <summary>
        /// Same as Insert but awaited; it returns true only when the insert completes without an
        /// exception.
        /// </summary>
        public async Task<bool> InsertAsync(CallBackRecord record)
        {
            try
            {
                await _table.InsertAsync(record);
                return true;
            }
            catch (Exception err)
            {
                Log.Error("Issue inserting a CallBackRecord into it's table", err);
                return false;
            }
        }

    }

}
