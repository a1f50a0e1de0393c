namespace GarmeRia.Package.Survey.Network
{
    /// <summary>
    /// The state of one sample item (a respondent's number) on the server.
    /// </summary>
    public enum SampleStatus
    {
        Pending,
        _PreSystemProcessingStarted,
        InProgress,
        Successful,
        NoAnswer,
        CallBack,
        CallClosed,
        CallCompleted,
        Complete,
        Abandoned,
        SurveyNotTransferred
    }
}
