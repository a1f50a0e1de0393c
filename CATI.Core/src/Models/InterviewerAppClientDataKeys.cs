namespace CATI.Core.Models
{
    public enum CallBackResumeState
    {
        // same user, safe to continue survey
        SameUser_ContinueSurvey,

        // new user, must restart survey
        NewUser_RestartSurvey,

        // midnight rule (time between same user but after midnight), must restart survey
        MidnightRule_RestartSurvey,

        // the poll was updated while user did not closer the app or didn't have a power failure, must restart survey
        PollUpdated_RestartSurvey,

        /// <summary>
        /// Pinned to int.MaxValue so members added above it never shift its value.
        /// </summary>
        Unknown_RestartSurvey = int.MaxValue,
    }

    /// <summary>
    /// Each key equals its member name through nameof, so renaming a member changes the stored key.
    /// </summary>
    public static class InterviewerAppClientDataKeys
    {
        public const string CallBackRecord = nameof(CallBackRecord);
        public const string NewRespondent = nameof(NewRespondent);
        public const string CallBackResumeState = nameof(CallBackResumeState);
        public const string CallRecordData = nameof(CallRecordData);
    }
}
