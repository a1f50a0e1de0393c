/*
 * Implements IRestService explicitly, so these methods are reached only through an IRestService
 * reference. Each one forwards to the same-named overload of this class and passes the provider's
 * Token in place of the provider, which is null when the provider itself is null. Only GetAsync
 * adds anything: it wraps the forwarded task so that the caller's token can end the wait. The
 * other methods hand their cancellation token straight on to the overload.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;

namespace GarmeRia.Network.NetStandard
{
    /// <summary>
    /// IRestService as the requests call it: with the caller's IAuthenticationProvider, whose
    /// token each call sends, in place of the token string the methods above take.
    /// </summary>
    public partial class RestServiceNetHttp
    {
        /// <summary>
        /// The GET above has no cancellation token, so the wait for it is cancelled here; a
        /// cancelled wait gives a response carrying the cancellation as NetworkEx.
        /// </summary>
        async Task<TResult> IRestService.GetAsync<TResult>(string uri, bool writeToFile, IAuthenticationProvider authProvider,
            bool skipValidation, IProgressUpdate progressChanged, CancellationToken? cancellationToken, bool hideResponse)
        {
            // The request starts here, before the token is looked at, so it is already in flight
            // whichever branch runs below.
            var call = GetAsync<TResult>(uri, authProvider?.Token, skipValidation, progressChanged);
            if (!cancellationToken.HasValue)
            {
                // Without a token the task is awaited as it is, and whatever response it yields
                // passes through unchanged.
                return await call;
            }
            try
            {
                // WaitAsync throws OperationCanceledException as soon as the token is cancelled,
                // or at once if it already is. Only the await ends; the forwarded request keeps
                // running and its eventual result is dropped.
                return await call.WaitAsync(cancellationToken.Value);
            }
            catch (OperationCanceledException ex)
            {
                // A TaskCanceledException raised by the call itself is also an
                // OperationCanceledException, so it lands here too and becomes a TResult instead
                // of escaping.
                return ProcessResultObjectException<TResult>(ex);
            }
        }

        Task<ResponseString> IRestService.GetWithStringResponseAsync(string uri, IAuthenticationProvider authProvider,
            bool skipValidation, IProgressUpdate progressChanged, CancellationToken? cancellationToken)
        {
            // The token goes straight to the overload, so unlike GetAsync there is no extra wait
            // wrapper, and cancellation behaves however that overload handles it.
            return GetWithStringResponseAsync(uri, authProvider?.Token, skipValidation, progressChanged, cancellationToken);
        }

        Task<TResult> IRestService.PostJsonObjectAsync<TData, TResult>(string uri, TData data, IAuthenticationProvider authProvider,
            bool skipValidation, IProgressUpdate progressChanged, CancellationToken? cancellationToken, bool hideData, bool hideResponse)
        {
            // The post methods forward the same way: the provider becomes its Token, and the
            // cancellation token is passed on unchanged.
            return PostJsonObjectAsync<TData, TResult>(uri, data, authProvider?.Token, skipValidation, progressChanged, cancellationToken);
        }

        Task<TResult> IRestService.PostStringAsync<TResult>(string uri, string data, string typeHeader, IAuthenticationProvider authProvider,
            bool skipValidation, IProgressUpdate progressChanged, CancellationToken? cancellationToken, bool hideData, bool hideResponse)
        {
            return PostStringAsync<TResult>(uri, data, typeHeader, authProvider?.Token, skipValidation, progressChanged, cancellationToken);
        }

        Task<TResult> IRestService.PostMultiPartFormAsync<TResult>(string uri, IDictionary<string, string> formData,
            IList<UploadData> uploads, IAuthenticationProvider authProvider, bool skipValidation,
            IProgressUpdate progressChanged, CancellationToken? cancellationToken)
        {
            return PostMultiPartFormAsync<TResult>(uri, formData, uploads, authProvider?.Token, skipValidation, progressChanged, cancellationToken);
        }

        Task<TResult> IRestService.PostFromFileCacheAsync<TResult>(string uri, string filePath, string contentType,
            IAuthenticationProvider authProvider, bool skipValidation, IProgressUpdate progressChanged,
            CancellationToken? cancellationToken, bool hideResponse)
        {
            return PostFromFileCacheAsync<TResult>(uri, filePath, contentType, authProvider?.Token, skipValidation, progressChanged, cancellationToken);
        }
    }
}
