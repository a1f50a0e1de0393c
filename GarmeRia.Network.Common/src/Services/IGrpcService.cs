using System.Threading;
using System.Threading.Tasks;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Network.Common.Services
{
    /// <summary>
    /// The app's gRPC calls. Each takes the endpoint, a request that gives its gRPC message and
    /// the caller's token, and returns a typed response; RPC errors come back as its HttpCode.
    /// </summary>
    public interface IGrpcService
    {
        /// <summary>
        /// Saves a document (CouchDb.Save).
        /// </summary>
        Task<TResult> StoreCouchDbDocument<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        /// <summary>
        /// Fetches a poll's survey context (QuaviVio.FetchPoll).
        /// </summary>
        Task<TResult> GetPollAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, IProgressUpdate progressChanged = null,
            CancellationToken? cancellationToken = null) where TResult : IResponse, new();

        /// <summary>
        /// Asks whether a respondent may be interviewed (Enumerator.IsEligible).
        /// </summary>
        Task<TResult> IsEligibleForInterviewAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        /// <summary>
        /// The polls the enumerator worked on (Enumerator.GetProjects).
        /// </summary>
        Task<TResult> GetProjectsAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        /// <summary>
        /// Fetches numbers to call for a poll (Enumerator.FetchSample).
        /// </summary>
        Task<TResult> FetchSampleAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        /// <summary>
        /// The enumerator's surveys, a page at a time (Enumerator.EnumeratorSurveys).
        /// </summary>
        Task<TResult> GetEnumeratorSurveysAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        /// <summary>
        /// Looks up a mobile number (Enumerator.Lookupmobile).
        /// </summary>
        Task<TResult> LookupMobileNumberAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        /// <summary>
        /// The enumerator's case logs, a page at a time (CaseLog.GetCaseLogs).
        /// </summary>
        Task<TResult> GetCaseLogsAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        /// <summary>
        /// A poll's quota results (Quota.QuotaResults).
        /// </summary>
        Task<TResult> GetQuotaResults<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        /// <summary>
        /// The app's translations (Config.GetFamilyLocalizations).
        /// </summary>
        Task<TResult> GetFamilyLocalizationsAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();
    }
}
