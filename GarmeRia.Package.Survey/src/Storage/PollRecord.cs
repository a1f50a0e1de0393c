using GarmeRia.Package.Survey.Models;
using SQLite;

namespace GarmeRia.Package.Survey.Storage
{
    /// <summary>
    /// A poll of the interviewer's poll list as stored.
    /// </summary>
    [Table("poll")]
    public class PollRecord : Poll
    {
        /// <summary>Creates an empty record.</summary>
        public PollRecord()
        {
        }

        /// <summary>Creates the record of poll.</summary>
        public PollRecord(Poll poll) : base(poll)
        {
        }

        /// <summary>Poll id (primary key).</summary>
        [PrimaryKey]
        public override long PollId { get; set; }
    }
}
