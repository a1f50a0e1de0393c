namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// A survey that ended, as LocVox reports it.
    /// </summary>
    public class SurveyCompletedModel
    {
        /// <summary>
        /// The poll id LocVox uses for a visit that is not tied to one poll.
        /// </summary>
        public const long GEOPOLL_ID = 0;
    }
}
