namespace GarmeRia.Package.Survey.Messaging
{
    /// <summary>
    /// What happened to the survey data.
    /// </summary>
    public enum SurveyDataMessageType
    {
        /// <summary>A survey context was downloaded and stored.</summary>
        SurveyContextLoaded
    }
}
