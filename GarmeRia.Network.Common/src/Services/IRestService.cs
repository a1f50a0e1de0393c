using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Network.Common.Services
{
    /// <summary>
    /// Sends REST calls and turns each reply into a typed response: the status in HttpCode, the
    /// body parsed on success, and a failure to reach the server in NetworkEx instead of a throw.
    /// </summary>
    public interface IRestService
    {
        /// <summary>
        /// GET uri; the body is parsed into TResult on a 2xx reply.
        /// </summary>
        Task<TResult> GetAsync<TResult>(string uri, bool writeToFile, IAuthenticationProvider authProvider,
            bool skipValidation = false, IProgressUpdate progressChanged = null,
            CancellationToken? cancellationToken = null, bool hideResponse = false)
            where TResult : IResponse, new();

        /// <summary>
        /// GET uri; the body is kept as text in Data whatever the status.
        /// </summary>
        Task<ResponseString> GetWithStringResponseAsync(string uri, IAuthenticationProvider authProvider,
            bool skipValidation = false, IProgressUpdate progressChanged = null,
            CancellationToken? cancellationToken = null);

        /// <summary>
        /// POST data as a JSON body.
        /// </summary>
        Task<TResult> PostJsonObjectAsync<TData, TResult>(string uri, TData data, IAuthenticationProvider authProvider,
            bool skipValidation = false, IProgressUpdate progressChanged = null,
            CancellationToken? cancellationToken = null, bool hideData = false, bool hideResponse = false)
            where TResult : IResponse, new();

        /// <summary>
        /// POST a text body with the given content type.
        /// </summary>
        Task<TResult> PostStringAsync<TResult>(string uri, string data, string typeHeader, IAuthenticationProvider authProvider,
            bool skipValidation = false, IProgressUpdate progressChanged = null,
            CancellationToken? cancellationToken = null, bool hideData = false, bool hideResponse = false)
            where TResult : IResponse, new();

        /// <summary>
        /// POST form fields and uploads as multipart/form-data.
        /// </summary>
        Task<TResult> PostMultiPartFormAsync<TResult>(string uri, IDictionary<string, string> formData,
            IList<UploadData> uploads, IAuthenticationProvider authProvider, bool skipValidation = false,
            IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new();

        /// <summary>
        /// POST the contents of a file with the given content type.
        /// </summary>
        Task<TResult> PostFromFileCacheAsync<TResult>(string uri, string filePath, string contentType,
            IAuthenticationProvider authProvider, bool skipValidation = false, IProgressUpdate progressChanged = null,
            CancellationToken? cancellationToken = null, bool hideResponse = false)
            where TResult : IResponse, new();
    }
}
