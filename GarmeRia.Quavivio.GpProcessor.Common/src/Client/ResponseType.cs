namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// The values of OutboundQuaviVioMessage.ResponseType.
    /// </summary>
    public static class ResponseType
    {
        /// <summary>
        /// A question that takes an answer.
        /// </summary>
        public const string Question = "Question";

        /// <summary>
        /// A text-only question: shown, no answer kept.
        /// </summary>
        public const string QuestionText = "QuestionText";

        /// <summary>
        /// The end of the survey.
        /// </summary>
        public const string ThankYouMsg = "ThankYouMsg";

        /// <summary>
        /// The respondent asked to be called back.
        /// </summary>
        public const string Callback = "Callback";

        /// <summary>
        /// The respondent gave no answer.
        /// </summary>
        public const string NoResponse = "NoResponse";
    }
}
