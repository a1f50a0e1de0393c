/*
 * Pairs a poll ID with a count; COLUMN_COUNT is a constant column name for that count.
 */
namespace CATI.Core.Models
{
    public class ReConnectPollIdAndCount
    {
        public long PollId { get; set; }
        public int Count { get; set; }
        public const string COLUMN_COUNT = "count";
    }
}
