namespace GarmeRia.Package.Survey.Subviews
{
    /// <summary>
    /// A question subview's view model that sends its answers to a receiver.
    /// </summary>
    public interface ISendQuestionAnswer
    {
        /// <summary>
        /// Where the answers go.
        /// </summary>
        IReceieveQuestionAnswer AnswerReceiver { get; set; }
    }
}
