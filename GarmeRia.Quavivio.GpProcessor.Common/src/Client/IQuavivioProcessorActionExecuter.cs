using GarmeRia.Quavivio.GpProcessor.Common.Models;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// Builds what the respondent is shown: the text of a question with its tags filled in, and
    /// the outbound message of a question with its options and progress.
    /// </summary>
    public interface IQuavivioProcessorActionExecuter
    {
        /// <summary>
        /// msg with its #tags#, {^fields} and {fields} replaced from the context.
        /// </summary>
        string UpdateText(QuavivioSurveyContext context, string msg);

        /// <summary>
        /// The message that shows question in the user's language, with the progress so far; for
        /// a null question, the end-of-survey message.
        /// </summary>
        OutboundQuaviVioMessage BuildMessage(QuavivioSurveyContext context, QuestionModel question);
    }
}
