using System.Threading.Tasks;
using GarmeRia.Quavivio.GpProcessor.Common.Client;

namespace GarmeRia.Package.Survey.Services
{
    /// <summary>
    /// Checks the quality of an interview when a question loads and tells the interviewer when it fails.
    /// No survey defines quality rules, so no check ever runs: <see cref="ShouldRunQualityChecks"/>
    /// returns false.
    /// </summary>
    public class SurveyQualityCheckService
    {
        /// <summary>
        /// Whether quality checks run for the question being loaded: false, since no quality rules exist.
        /// </summary>
        public bool ShouldRunQualityChecks(QuavivioSurveyContext surveyContext, OutboundQuaviVioMessage message)
        {
            return false;
        }

        /// <summary>
        /// The result of the quality checks for the question being loaded: with no rules, none fails.
        /// </summary>
        public Task<SurveyQualityCheckState> CreateSurveyQualityCheckState(QuavivioSurveyContext surveyContext, OutboundQuaviVioMessage message)
        {
            return Task.FromResult(new SurveyQualityCheckState());
        }
    }
}
