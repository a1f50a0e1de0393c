/*
 * Sends a Request through an IRestService, with one overload for each way of carrying data: none
 * for Get, an object for Post, a multipart form, a raw string with its own content type, or a
 * file. Each builds the URI with the request's GetUri and then dispatches on the request type.
 * Types that overload cannot carry throw ArgumentException or NotSupportedException. The file also
 * holds null guards and a server clock measurement built on RequestServerTime.
 */
using Google.Protobuf;
using GarmeRia.Network.Common.Models;
using GarmeRia.Core;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace GarmeRia.Network.Common.Services
{
    public static class RequestExtensions
    {
        /// <summary>
        /// Static and read on every call. While true it clears any hideData or hideResponse flag
        /// before the rest service is called.
        /// </summary>
        private static bool forceAllLogging = false;
        public static async Task<TResult> DoRequestAsync<TResult>(
            this Request<TResult> request,
            IRestService restService,
            string endpoint,
            IAuthenticationProvider authProvider,
            bool writeToFile = false,
            bool skipValidation = false,
            IProgressUpdate progressChanged = null,
            CancellationToken? cancelToken = null,
            bool hideResponse = false)
            where TResult : IResponse, new()
        {
            // GetUri runs before the type check, so an endpoint UriBuilder cannot parse throws
            // even for a type this overload rejects.
            var uri = request.GetUri(endpoint);
            if (forceAllLogging) hideResponse = false;

            // Only this overload applies TimeoutMilliseconds; the others pass cancelToken through
            // unchanged.
            CancellationToken? cToken = null;
            if (request.TimeoutMilliseconds > 0)
            {
                var ts = System.TimeSpan.FromMilliseconds(request.TimeoutMilliseconds);

                if (cancelToken.HasValue)
                {
                    // With a timeout of 5000 and a caller token, the linked token cancels after 5
                    // seconds or when the caller cancels, whichever comes first.
                    var tokenTs = new CancellationTokenSource(ts).Token;
                    var myCancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken.Value, tokenTs);
                    cToken = myCancelSource.Token;
                }
                else
                {
                    cToken = new CancellationTokenSource(ts).Token;
                }
            }
            else
            {
                // With no timeout, the caller's token, or null, is passed as is.
                cToken = cancelToken;
            }


            // Get is the only type this overload sends. Post, Put and PostRaw carry a body and go
            // through the other overloads.
            switch (request.Type)
            {
                case RequestType.Get:
                    return await restService.GetAsync<TResult>(uri, writeToFile, authProvider, skipValidation, progressChanged, cToken, hideResponse);
                case RequestType.Post:
                    throw new System.ArgumentException($"Type {RequestType.Post} not supported, request should include data.");
                case RequestType.Put:
                    throw new System.ArgumentException($"Type {RequestType.Put} not supported, request should include data.");
                case RequestType.PostRaw:
                    throw new System.ArgumentException($"Type {RequestType.PostRaw} not supported, request should include data.");
                default:
                    throw new System.NotSupportedException($"Type {request.Type} not implemented.");
            }
        }

        /// <summary>
        /// Hands data to PostJsonObjectAsync; only Post is accepted, and no timeout comes from the
        /// request.
        /// </summary>
        public static async Task<TResult> DoRequestAsync<TData, TResult>(
            this Request<TResult> request,
            TData data,
            IRestService restService,
            string endpoint,
            IAuthenticationProvider authProvider,
            bool skipValidation = false,
            IProgressUpdate progressChanged = null,
            CancellationToken? cancelToken = null,
            bool hideData = false,
            bool hideResponse = false)
            where TResult : IResponse, new()
        {
            var uri = request.GetUri(endpoint);

            if (forceAllLogging) { hideData = false; hideResponse = false; }

            switch (request.Type)
            {
                case RequestType.Post:
                    return await restService.PostJsonObjectAsync<TData, TResult>(uri, data, authProvider, skipValidation, progressChanged, cancelToken, hideData, hideResponse);
                case RequestType.Get:
                    throw new System.ArgumentException($"Type {RequestType.Get} not supported.  No location to put the data information.");
                case RequestType.PostRaw:
                    throw new System.ArgumentException($"Type {RequestType.PostRaw} not supported, not enought data.");
                default:
                    throw new System.NotSupportedException($"Type {request.Type} not implemented.");
            }
        }

        /// <summary>
        /// Accepts both Post and PostRaw. formData and uploads go to PostMultiPartFormAsync as
        /// given, without being checked here.
        /// </summary>
        public static async Task<TResult> DoRequestAsync<TResult>(
            this Request<TResult> request,
            IRestService restService,
            IDictionary<string, string> formData,
            IList<UploadData> uploads,
            string endpoint,
            IAuthenticationProvider authProvider,
            bool skipValidation = false,
            IProgressUpdate progressChanged = null,
            CancellationToken? cancelToken = null) where TResult : IResponse, new()
        {
            var uri = request.GetUri(endpoint);

            switch (request.Type)
            {
                case RequestType.Post:
                case RequestType.PostRaw:
                    return await restService.PostMultiPartFormAsync<TResult>(uri, formData, uploads, authProvider, skipValidation, progressChanged, cancelToken);
                case RequestType.Get:
                case RequestType.Put:
                    throw new System.ArgumentException($"Type {request.Type} not supported. Can not override the header type.");
                default:
                    throw new System.NotSupportedException($"Type {request.Type} not implemented.");
            }
        }

        /// <summary>
        /// Only PostRaw is sent. data and typeHeader go to PostStringAsync, so the caller picks the
        /// content type, for example text/plain.
        /// </summary>
        public static async Task<TResult> DoRequestAsync<TResult>(
            this Request<TResult> request,
            IRestService restService,
            string data,
            string typeHeader,
            string endpoint,
            IAuthenticationProvider authProvider,
            bool skipValidation = false,
            IProgressUpdate progressChanged = null,
            CancellationToken? cancelToken = null,
            bool hideData = false,
            bool hideResponse = false)
            where TResult : IResponse, new()
        {
            var uri = request.GetUri(endpoint);
            if (forceAllLogging) { hideData = false; hideResponse = false; }
            switch (request.Type)
            {
                case RequestType.PostRaw:
                    return await restService.PostStringAsync<TResult>(uri, data, typeHeader, authProvider, skipValidation, progressChanged, cancelToken, hideData, hideResponse);
                case RequestType.Get:
                case RequestType.Put:
                case RequestType.Post:
                    throw new System.ArgumentException($"Type {request.Type} not supported. Can not override the header type.");
                default:
                    throw new System.NotSupportedException($"Type {request.Type} not implemented.");
            }
        }

        /// <summary>
        /// Posts the file at filePath, with the content type defaulting to
        /// application/octet-stream. Post and PostRaw are both accepted, and the file is not opened
        /// here.
        /// </summary>
        public static async Task<TResult> DoPostRequestFromFile<TResult>(
            this Request<TResult> request,
            string filePath,
            IRestService restService,
            string endpoint,
            IAuthenticationProvider authProvider,
            string contentType = "application/octet-stream",
            bool skipValidation = false,
            IProgressUpdate progressChanged = null,
            CancellationToken? cancelToken = null,
            bool hideResponse = false)
            where TResult : IResponse, new()
        {
            var uri = request.GetUri(endpoint);
            if (forceAllLogging) hideResponse = false;
            switch (request.Type)
            {
                case RequestType.Post:
                case RequestType.PostRaw:
                    return await restService.PostFromFileCacheAsync<TResult>(uri, filePath, contentType, authProvider, skipValidation, progressChanged, cancelToken, hideResponse);
                case RequestType.Get:
                case RequestType.Put:
                    throw new System.ArgumentException($"Type {request.Type} not supported. Can not override the header type.");
                default:
                    throw new System.NotSupportedException($"Type {request.Type} not implemented.");
            }
        }

        /// <summary>
        /// Throws ArgumentException when parameter is null; request is only the extension target
        /// and is never read.
        /// </summary>
        public static void RequiredParameter<TResult>(
            this Request<TResult> request,
            object parameter,
            string nameofParameter, string msg = null)
            where TResult : IResponse, new()
        {
                if (parameter == null)
                {
                    throw new System.ArgumentException($"{nameofParameter} is a required parameter and cannot be null. {msg}");
                }
        }

        /// <summary>
        /// A string argument binds to this overload rather than the object one, so "" fails too,
        /// while whitespace-only text passes.
        /// </summary>
        public static void RequiredParameter<TResult>(
            this Request<TResult> request,
            string parameter,
            string nameofParameter,
            string msg = null)
            where TResult : IResponse, new()
        {
            if (string.IsNullOrEmpty(parameter))
            {
                throw new System.ArgumentException($"{nameofParameter} is a required parameter and cannot be empty or null. {msg}");
            }
        }

        /// <summary>
        /// Times a RequestServerTime round trip. The clock is read before the call and again after
        /// a successful reply, and both readings plus the server's date go into TimeVariance.
        /// Returns null when the call does not succeed.
        /// </summary>
        public static async Task<TimeVariance> GetTimeVarianceAsync(this IRestService restService, string endpoint, IAuthenticationProvider authProvider)
        {
            TimeVariance timeVariance = null;
            var startUtc = System.DateTime.UtcNow;
            // RequestServerTime sets no timeout and no cancel token is passed, so this waits as
            // long as the rest service does.
            var result = await DoRequestAsync(new Network.RequestServerTime(), restService, endpoint,authProvider, false, false);
            if (result.IsSuccess())
            {
                var serverTime = result.Date;
                // Read only after the await, so the interval from startUtc covers the whole
                // awaited call.
                var endUtc = System.DateTime.UtcNow;
                timeVariance = new TimeVariance
                {
                    RequestTimeUtc = startUtc,
                    ServerTimeUtc = serverTime,
                    ResponseTimeUtc = endUtc,
                    OutOfBounds = TimeVariance.CalculateOutOfBounds(startUtc, endUtc, serverTime),
                    Uncertainty = TimeVariance.CalculateTimeOffset(startUtc, endUtc, serverTime)
                };
            }

            return timeVariance;
        }
    }

}
