/*
 * Forwards typed requests to an IGrpcService. Each extension method awaits the service method of
 * the same name and moves the request from the receiver slot to the second argument, after the
 * endpoint. TResult is taken from the request, so the result type always matches it. TResult must
 * implement IResponse and have a public parameterless constructor. The methods keep no state, and
 * an optional cancellation token is forwarded as a nullable, so leaving it out passes null.
 */
using GarmeRia.Network.Common.Models;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeRia.Network.Common.Services
{
    /// <summary>
    /// Thin wrappers that pass a typed request to an IGrpcService, so callers can write
    /// request.Method(service, ...) the same way as the REST extensions.
    /// </summary>
    public static class gRPCRequestExtensions
    {
        private static bool forceAllLogging = false;
        /// <summary>
        /// Same as the other wrappers, except it also forwards a progress callback.
        /// </summary>
        public static async Task<TResult> GetPollAsync<TResult>(this Request<TResult> request, IGrpcService gRpcService, string endpoint, IAuthenticationProvider authProvider, IProgressUpdate progressChanged = null, CancellationToken? cancelToken = null) where TResult : IResponse, new()
        {
            // Because the wrapper is async, a null gRpcService or an exception thrown by the
            // service call shows up when the returned task is awaited, not at the call site.
            return await gRpcService.GetPollAsync<TResult>(endpoint, request, authProvider, progressChanged, cancelToken);
        }
        /// <summary>
        /// Although it lacks the Async suffix, this returns a task like the other wrappers and must
        /// be awaited.
        /// </summary>
        public static async Task<TResult> GetQuotaResults<TResult>(this Request<TResult> request, IGrpcService gRpcService, string endpoint, IAuthenticationProvider authProvider, CancellationToken? cancelToken = null) where TResult : IResponse, new()
        {
            return await gRpcService.GetQuotaResults<TResult>(endpoint, request, authProvider, cancelToken);
        }

        public static async Task<TResult> LookupMobileNumberAsync<TResult>(this Request<TResult> request, IGrpcService gRpcService, string endpoint, IAuthenticationProvider authProvider, CancellationToken? cancelToken = null) where TResult : IResponse, new()
        {
            // The Request object is passed as is; no gRPC message is built from it here.
            return await gRpcService.LookupMobileNumberAsync<TResult>(endpoint, request, authProvider, cancelToken);
        }
        public static async Task<TResult> IsEligibleForInterviewAsync<TResult>(this Request<TResult> request, IGrpcService gRpcService, string endpoint, IAuthenticationProvider authProvider, CancellationToken? cancelToken = null) where TResult : IResponse, new()
        {
            // The result is returned as the service produces it, without any check of its status.
            return await gRpcService.IsEligibleForInterviewAsync<TResult>(endpoint, request, authProvider, cancelToken);
        }
        public static async Task<TResult> GetEnumeratorSurveysAsync<TResult>(this Request<TResult> request, IGrpcService gRpcService, string endpoint, IAuthenticationProvider authProvider, CancellationToken? cancelToken = null) where TResult : IResponse, new()
        {
            return await gRpcService.GetEnumeratorSurveysAsync<TResult>(endpoint, request, authProvider, cancelToken);
        }
        public static async Task<TResult> FetchSampleAsync<TResult>(this Request<TResult> request, IGrpcService gRpcService, string endpoint, IAuthenticationProvider authProvider, CancellationToken? cancelToken = null) where TResult : IResponse, new()
        {
            // TResult is inferred from the request, so callers need not state it unless the
            // compiler cannot infer it.
            return await gRpcService.FetchSampleAsync<TResult>(endpoint, request, authProvider, cancelToken);
        }
        public static async Task<TResult> GetFamilyLocalizationsAsync<TResult>(this Request<TResult> request, IGrpcService gRpcService, string endpoint, IAuthenticationProvider authProvider, CancellationToken? cancelToken = null) where TResult : IResponse, new()
        {
            return await gRpcService.GetFamilyLocalizationsAsync<TResult>(endpoint, request, authProvider, cancelToken);
        }
        /// <summary>
        /// Passes the request, endpoint, auth provider and token through unchanged; no options are
        /// added here.
        /// </summary>
        public static async Task<TResult> StoreCouchDbDocument<TResult>(this Request<TResult> request, IGrpcService gRpcService, string endpoint, IAuthenticationProvider authProvider, CancellationToken? cancelToken = null) where TResult : IResponse, new()
        {
            return await gRpcService.StoreCouchDbDocument<TResult>(endpoint, request, authProvider, cancelToken);
        }
    }
}
