/*
 * Tests the SQLite database and key-value storage against real files in a fresh temporary folder.
 * The first test creates a table, inserts rows with and without replace, backs up, deletes a row,
 * restores, then checks the restore by reopening the file through a second factory. The second
 * test writes settings through one storage and reads them back through another on the same file.
 * xUnit builds a new instance for each test, so each test gets its own folder, which Dispose
 * removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarmeRia.Database.Relational;
using GarmeRia.Database.RelationalSqLite;
using SQLite;
using Xunit;

namespace CATI.Tests.Database
{
    /// <summary>
    /// The app's settings and tables live in SQLite through <see cref="DatabaseFactoryMobileSqLiteAsync"/>:
    /// records and settings survive reopening the file, and a restored backup undoes later changes.
    /// </summary>
    public class DatabaseRelationalSqLiteTests : IDisposable
    {
        /// <summary>
        /// The raw query in the first test uses the table and column names given here, so renaming
        /// them breaks that query.
        /// </summary>
        [Table("past_polls")]
        public class PollRecord
        {
            /// <summary>
            /// The key is why a second plain insert of "p1" throws, and why a delete needs only
            /// PollId set.
            /// </summary>
            [PrimaryKey, Column("poll_id")]
            public string PollId { get; set; }

            [Column("public_name")]
            public string PublicName { get; set; }
        }

        /// <summary>
        /// Stored whole under a single key; only Count is checked after the round trip.
        /// </summary>
        public class Settings
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each test instance gets its own
        /// folder name.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cati-db-" + Guid.NewGuid().ToString("N"));

        public DatabaseRelationalSqLiteTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // A recursive delete, so the database files inside go too.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task TableRecordsQueryAndBackupRestore()
        {
            IDatabaseRelational db = new DatabaseFactoryMobileSqLiteAsync().GetRelationalBuilder().Build(_folder, "app.db");
            // With false, GetTable gives null because the table does not exist yet; GetTableAsync
            // below returns a usable table.
            Assert.Null(db.GetTable<PollRecord>(false));
            var table = await db.GetTableAsync<PollRecord>();

            await table.InsertAsync(new PollRecord { PollId = "p1", PublicName = "First" });
            await table.InsertAsync(new PollRecord { PollId = "p2", PublicName = "Second" });
            // A plain insert of a key that already exists fails; ThrowsAnyAsync also accepts types
            // derived from SQLiteException.
            await Assert.ThrowsAnyAsync<SQLiteException>(() => table.InsertAsync(new PollRecord { PollId = "p1", PublicName = "Dup" }));
            // With true, the insert replaces the row, so p1's name becomes "Renamed".
            await table.InsertAsync(new PollRecord { PollId = "p1", PublicName = "Renamed" }, true);

            // The backup holds p1 ("Renamed") and p2, before the delete below.
            var backup = db.CreateBackup();
            await table.DeleteAsync(new PollRecord { PollId = "p2" });
            // The ? is bound to "p1"; only the replaced row comes back.
            Assert.Equal(new[] { "Renamed" }, (await table.QueryAsync("select * from past_polls where poll_id = ?", "p1")).Select(r => r.PublicName));
            Assert.False(table.HasValue("p2"));

            db.RestoreFromBackup(backup);
            // Opening through a new factory shows that the restore reached the file: p2 is back.
            var reopened = await new DatabaseFactoryMobileSqLiteAsync().OpenDatabaseAsync(_folder, "app.db");
            // Row order is not asserted, hence OrderBy.
            Assert.Equal(new[] { "p1", "p2" }, (await reopened.GetTable<PollRecord>(false).AllRecordsAsync()).Select(r => r.PollId).OrderBy(x => x));
            // Opening a file that does not exist fails rather than creating it.
            await Assert.ThrowsAnyAsync<SQLiteException>(() => new DatabaseFactoryMobileSqLiteAsync().OpenDatabaseAsync(_folder, "missing.db"));
        }

        [Fact]
        public void KeyValueSettingsSurviveANewStorageOnTheSameFile()
        {
            var first = new KeyValueStorageSql(new DatabaseFactoryMobileSqLiteAsync().Build(_folder, "kv.db").GetTable<KeyValueSql>());
            // DateTime equality compares ticks only, so the value read back must keep the full
            // time to the second.
            var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            first.PutInt("count", 42);
            first.PutDateTime("when", when);
            first.PutObject("settings", new Settings { Name = "n", Count = 3 });
            first.PutString("gone", "x");
            // Putting null clears "gone" even though it held a string, so GetString below returns
            // null.
            first.PutInt("gone", null);

            // GetTable with false works here because the first storage already created the table.
            var second = new KeyValueStorageSql(new DatabaseFactoryMobileSqLiteAsync().Build(_folder, "kv.db").GetTable<KeyValueSql>(false));
            Assert.Equal(42, second.GetInt("count"));
            Assert.Equal(when, second.GetDateTime("when"));
            Assert.Equal(3, second.GetObject("settings", new Settings()).Count);
            Assert.Null(second.GetString("gone"));
            // The default 7 comes back for a key that was never stored.
            Assert.Equal(7, second.GetInt("missing", 7));

            second.ClearKey("count");
            // A key cleared through the second storage reads as null through the first, since both
            // sit on the same file.
            Assert.Null(first.GetInt("count"));
        }
    }
}
