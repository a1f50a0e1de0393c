using GarmeRia.Package.Survey.Models;

namespace GarmeRia.Package.Survey.Extensions
{
    /// <summary>
    /// The kind of interview a poll of the poll list is for.
    /// </summary>
    public static class PollExtensions
    {
        /// <summary>
        /// True for a telephone (CATI) poll.
        /// </summary>
        public static bool IsCati(this Poll poll)
        {
            return poll?.TaskType == Poll.CATI;
        }

        /// <summary>
        /// True for a face-to-face (CAPI) poll.
        /// </summary>
        public static bool IsCapi(this Poll poll)
        {
            return poll?.TaskType == Poll.CAPI;
        }
    }
}
