/*
 * Holds one row of a per-poll count of pending callbacks.
 */
namespace CATI.Core.Models
{
    public class CallBackPollIdAndCount
    {
        public const string COLUMN_COUNT = "count";

        public long PollId { get; set; }
        public int Count { get; set; }
    }
}
