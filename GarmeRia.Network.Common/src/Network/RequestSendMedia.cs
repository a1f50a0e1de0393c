/*
 * Uploads one file as a multipart form post to a fixed path under the given endpoint. Form fields,
 * auth, progress and cancellation are passed on to the rest service, and the UploadData given at
 * construction is the only part on each call.
 */
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Services;
using GarmeRia.Network.Common.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeRia.Network.Common.Network
{
    public class RequestSendMedia
    {
        public const string PATH = "/api/quavivio/upload";
        private readonly UploadData _uploadData;
        public RequestSendMedia(UploadData uploadData)
        {
            _uploadData = uploadData ?? throw new ArgumentNullException(nameof(uploadData));
        }

        public async Task<ResponseSendMedia> DoRequestAsync(IDictionary<string, string> formData, IRestService restService, string endpoint, IAuthenticationProvider authProvider,
          bool skipValidation = false, IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
        {
            var uri = new UriBuilder(endpoint).GetFullPath(PATH);
            var uploads = new List<UploadData>() { _uploadData };

            return await restService.PostMultiPartFormAsync<ResponseSendMedia>(uri, formData, uploads, authProvider, skipValidation, progressChanged, cancellationToken);
        }
    }

    public class ResponseSendMedia : Response
    {
        public string UploadAddress { get; set; }
    }
}
