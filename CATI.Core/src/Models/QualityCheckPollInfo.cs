/*
 * Pairs a poll ID with its title; no behaviour beyond the two properties.
 */
using Newtonsoft.Json;

namespace CATI.Core.Models
{
    public class QualityCheckPollInfo
    {
        public long PollId { get; set; }
        public string Title { get; set; }
    }
}
