/*
 * Maps a past poll row keyed by poll id, so each poll id is stored once.
 */
using SQLite;

namespace CATI.Core.Storage
{
    [Table("past_polls")]
    public class PastPollRecord
    {
        [Column("poll_id"), PrimaryKey]
        public string PollId { get; set; }

        [Column("public_name")]
        public string PublicName { get; set; }
    }
}
