/*
 * Lets callers put the service first and the request second. Each method only reorders its
 * arguments and passes them to the request-first or interface call, so results, errors and
 * cancellation behave exactly as there.
 */
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Network.Common.Services
{
    /// <summary>
    /// The service-first forms of the request calls, service.Call(request, endpoint, auth), as
    /// some callers write them. Each sends the request the same way as the request-first form.
    /// </summary>
    public static class ServiceCallExtensions
    {
        public static Task<TResult> DoRequestAsync<TResult>(this IRestService restService, Request<TResult> request,
            string endpoint, IAuthenticationProvider authProvider, CancellationToken? cancelToken = null)
            where TResult : IResponse, new()
        {
            // Only cancelToken is passed by name; the request's other optional parameters keep
            // their defaults.
            return request.DoRequestAsync(restService, endpoint, authProvider, cancelToken: cancelToken);
        }

        public static Task<TResult> GetProjectsAsync<TResult>(this IGrpcService grpcService, Request<TResult> request,
            string endpoint, IAuthenticationProvider authProvider, CancellationToken? cancelToken = null)
            where TResult : IResponse, new()
        {
            // The endpoint moves ahead of the request to match the interface's url-first order. C#
            // picks the matching instance method over this extension, so the call reaches
            // IGrpcService and does not recurse.
            return grpcService.GetProjectsAsync(endpoint, request, authProvider, cancelToken);
        }

        public static Task<TResult> GetCaseLogsAsync<TResult>(this IGrpcService grpcService, Request<TResult> request,
            string endpoint, IAuthenticationProvider authProvider, CancellationToken? cancelToken = null)
            where TResult : IResponse, new()
        {
            // Same swap as GetProjectsAsync: endpoint first, then request, auth provider and
            // token.
            return grpcService.GetCaseLogsAsync(endpoint, request, authProvider, cancelToken);
        }
    }
}
