namespace CATI.Core.Messages
{
    /// <summary>
    /// What LocVox sends to the app on a visit.
    /// </summary>
    public interface ILocVoxMessage
    {
        /// <summary>
        /// The poll the message is for (SurveyCompletedModel.GEOPOLL_ID when none).
        /// </summary>
        long? PollId { get; }
    }
}
