using GarmeRia.Package.Survey.Models;
using SQLite;

namespace GarmeRia.Package.Survey.Storage
{
    /// <summary>
    /// The progress of one interview as stored.
    /// </summary>
    [Table("poll_progress")]
    public class PollProgressRecord : PollProgress
    {
        /// <summary>Interview id (primary key).</summary>
        [PrimaryKey]
        public override string UserPollStateId { get; set; }
    }
}
