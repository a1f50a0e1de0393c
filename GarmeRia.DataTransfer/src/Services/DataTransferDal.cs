/*
 * Keeps the upload queue in one table: AddAsync inserts a record and returns its new Id,
 * GetQueuedAsync reads the records waiting to be sent, and UpdateAsync saves a record after each
 * send attempt.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeRia.Database.Relational;
using GarmeRia.DataTransfer.Models;

namespace GarmeRia.DataTransfer.Services
{
    /// <summary>
    /// The upload queue in a relational table.
    /// </summary>
    public class DataTransferDal : IDataTransferDal
    {
        private readonly IRelationalDatabaseTable<DataTransferRecord> _table;

        /// <summary>A queue over the table.</summary>
        public DataTransferDal(IRelationalDatabaseTable<DataTransferRecord> table)
        {
            _table = table;
        }

        /// <inheritdoc/>
        public async Task<int> AddAsync(DataTransferRecord record)
        {
            await _table.InsertAsync(record);
            // Id is read only after the insert, because the AutoIncrement key is assigned when the
            // row is stored.
            return record.Id;
        }

        /// <inheritdoc/>
        public Task<IList<DataTransferRecord>> GetQueuedAsync()
        {
            // Status is matched by its integer value (Queued = 0); ORDER BY Id returns records in
            // the order they were added.
            return _table.QueryAsync("SELECT * FROM data_transfer WHERE Status = ? ORDER BY Id", (int)DataTransferStatus.Queued);
        }

        /// <inheritdoc/>
        public Task UpdateAsync(DataTransferRecord record)
        {
            return _table.UpdateAsync(record);
        }
    }
}
