namespace GarmeRia.Package.Survey.Messaging
{
    /// <summary>
    /// An action a survey question asks the app to carry out.
    /// </summary>
    public enum SurveyExternalActionType
    {
        /// <summary>Start or stop the call recording.</summary>
        AudioRecord,
        /// <summary>Schedule a call-back.</summary>
        CallBack,
        /// <summary>Enter or edit the respondent's physical address.</summary>
        AddEditPhysicalAdress
    }
}
