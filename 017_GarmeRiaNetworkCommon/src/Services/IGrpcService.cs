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
        Task<TResult> StoreCouchDbDocument<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        Task<TResult> GetPollAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, IProgressUpdate progressChanged = null,
            CancellationToken? cancellationToken = null) where TResult : IResponse, new();

        Task<TResult> IsEligibleForInterviewAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        Task<TResult> GetProjectsAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        Task<TResult> FetchSampleAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        Task<TResult> GetEnumeratorSurveysAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        Task<TResult> LookupMobileNumberAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        Task<TResult> GetCaseLogsAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        Task<TResult> GetQuotaResults<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        Task<TResult> GetFamilyLocalizationsAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();
    }
}
