/*
 * Thin async wrapper over the past-polls table with no error handling. Failures reach the caller
 * as exceptions, including a primary-key conflict when a poll id that already exists is inserted
 * again.
 */
using GarmeRia.Core;
using GarmeRia.Database.Relational;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CATI.Core.Storage
{
    public class PastPollTable
    {
        private readonly IRelationalDatabaseTable<PastPollRecord> _table;

        public PastPollTable(IRelationalDatabaseTable<PastPollRecord> table)
        {
            _table = table ?? throw new ArgumentNullException("table");
        }

        public async Task AddAsync(PastPollRecord record)
        {
            await _table.InsertAsync(record);
        }

        public async Task ClearAllRecordsAsync()
        {
            await _table.DeleteAllAsync();
        }

        public async Task DeleteAsync(PastPollRecord record)
        {
            await _table.DeleteAsync(record);
        }

        /// <summary>
        /// Returns every stored past poll; no ordering is applied.
        /// </summary>
        public async Task<IList<PastPollRecord>> GetAllPastPollsAsync()
        {
            return await _table.AllRecordsAsync();
        }
    }
}
