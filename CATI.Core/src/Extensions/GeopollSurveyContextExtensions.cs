/*
 * Answers two questions about a survey context: whether its poll metadata turns on manual input,
 * and whether any of its questions is a GetLocation control.
 */
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using System;

namespace CATI.Core.Extensions
{
    public static class GeopollSurveyContextExtensions
    {
        public static bool IsManualInput(this QuavivioSurveyContext surveyContext)
        {
            // True only when the "AllowManualInput" metadata value equals "True", ignoring case. A
            // missing poll, metadata map or key gives false instead of throwing.
            return surveyContext.Poll != null 
                && surveyContext.Poll.PollMetadata != null 
                && surveyContext.Poll.PollMetadata.ContainsKey("AllowManualInput")
                && surveyContext.Poll.PollMetadata["AllowManualInput"].Equals("True", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Survey uses a GetLocation control that requires location services
        /// </summary>
        public static bool UsesLocationServices(this QuavivioSurveyContext surveyContext)
        {
            // Questions must be non-null. Question types are compared ignoring case, and a null
            // type simply does not match.
            return surveyContext.Questions.Exists(question=>"GetLocation".Equals(question.QuestionType, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
