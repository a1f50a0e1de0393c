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

        /// <summary>
        /// The sample state shown for a poll: manual input when the interviewer types the numbers
        /// in; depleted when the sample on this device is used up; otherwise available when the
        /// server has sample for it, depleted when the server reports its sample used up, and not
        /// available else. A null isLocalSampleDepleted counts as not depleted.
        /// </summary>
        public static SampleState GetSampleState(this Poll poll, bool? isLocalSampleDepleted = null)
        {
            if (poll.AllowManualInput)
            {
                return SampleState.ManualInput;
            }

            if (isLocalSampleDepleted == true)
            {
                return SampleState.Depleted;
            }

            if (poll.IsSampleAvailable)
            {
                return SampleState.Available;
            }

            return poll.IsSampleDepleted == true ? SampleState.DepletedRemote : SampleState.NotAvailable;
        }
    }
}
