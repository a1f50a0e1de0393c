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
        /// Where the poll's respondents come from and whether any are left: typed in by the
        /// interviewer (manual input or unique code), depleted on the device
        /// (<paramref name="isLocalSampleDepleted"/>), depleted on the server, available or not.
        /// </summary>
        public static SampleState GetSampleState(this Poll poll, bool? isLocalSampleDepleted = null)
        {
            if (poll.AllowManualInput || poll.UseUniqueCode)
            {
                return SampleState.ManualInput;
            }

            if (isLocalSampleDepleted == true)
            {
                return SampleState.Depleted;
            }

            if (poll.IsSampleDepleted == true)
            {
                return SampleState.DepletedRemote;
            }

            return poll.IsSampleAvailable ? SampleState.Available : SampleState.NotAvailable;
        }
    }
}
