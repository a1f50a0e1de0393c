/*
 * Defines the recovery table row, which links a user poll state id to a file name and path with an
 * optional recovery time. It also defines a wrapper that adds, lists, clears and deletes those
 * rows. The wrapper catches nothing, so database errors reach the caller.
 */
using GarmeRia.Core;
using GarmeRia.Database.Relational;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace CATI.Core.Storage
{
    [SQLite.Table("userpollstate_recovery")]
    public class RecoveryUserPollState
    {
        [Column("id"), PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        /// <summary>
        /// Not a key, so one id can appear in several rows; the id-based delete and lookup below
        /// act on all of them.
        /// </summary>
        [Column("userpollstateid")]
        public string UserPollStateId { get; set; }

        [Column("filename")]
        public string FileName { get; set; }

        [Column("filepath")]
        public string FilePath { get; set; }

        [Column("recovered_on_utc")]
        public DateTime? RecoveredAtUtc { get; set; }

    }

    public class RecoveryTableUserPollState
    {
        private readonly IRelationalDatabaseTable<RecoveryUserPollState> _table;

        public RecoveryTableUserPollState(IRelationalDatabaseTable<RecoveryUserPollState> table)
        {
            _table = table;
        }

        public async Task AddAsync(RecoveryUserPollState record)
        {
            await _table.InsertAsync(record);
        }

        public async Task<IList<RecoveryUserPollState>> AllRecordsAsync()
        {
            return await _table.AllRecordsAsync();
        }

        public async Task ClearAllRecordsAsync()
        {
            await _table.DeleteAllAsync();
        }

        public async Task DeleteAsync(RecoveryUserPollState record)
        {
            await _table.DeleteAsync(record);
        }

        /// <summary>
        /// Removes every row with this user poll state id; an id with no rows deletes nothing.
        /// </summary>
        public async Task DeleteAsync(string userPollStateId)
        {
            var sql = "DELETE FROM userpollstate_recovery WHERE userpollstateid = ?";
            await _table.ExecuteAsync(sql, userPollStateId);
        }

        public async Task<bool> HasUserPollState(string userPollStateId)
        {
            var sql = "SELECT * FROM userpollstate_recovery WHERE userpollstateid = ?";
            var found = await _table.QueryAsync(sql, userPollStateId);

            // True when at least one row matches, and also when several do; the full matching rows
            // are loaded just to count them.
            return found.Count > 0;
        }
    }
}
