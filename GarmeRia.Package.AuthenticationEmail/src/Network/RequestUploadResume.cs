/*
 * Builds the multipart POST that uploads the interviewer's CV. The constructor adds the file name
 * and user id as the request's parameters, and BuildFormData gives the matching form fields.
 * DoRequestAsync hands the form fields and the files to send to RequestExtensions.DoRequestAsync,
 * along with an optional progress listener.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;

namespace GarmeRia.Package.AuthenticationEmail.Network
{
    /// <summary>
    /// Uploads the interviewer's CV: multipart POST api/enumerator/uploadresume.
    /// </summary>
    public class RequestUploadResume : Request<ResponseGeneric>
    {
        public const RequestType TYPE = RequestType.Post;
        public const string PATH = "api/enumerator/uploadresume";
        public const string KEY_FILE_NAME = "fileName";
        /// <summary>
        /// Serves both as a parameter name and as the form field key, so the same user id is sent
        /// twice.
        /// </summary>
        public const string KEY_USER_ID = "UserId";

        public RequestUploadResume(string fileName, string userId) : base(TYPE, PATH)
        {
            AddParameter(KEY_FILE_NAME, fileName);
            AddParameter(KEY_USER_ID, userId);
        }

        /// <summary>
        /// The form fields sent with the file.
        /// </summary>
        public static IDictionary<string, string> BuildFormData(string userId)
        {
            return new Dictionary<string, string> { [KEY_USER_ID] = userId };
        }

        /// <summary>
        /// Sends the form fields and the file, reporting progress.
        /// </summary>
        public Task<ResponseGeneric> DoRequestAsync(IRestService restService, IDictionary<string, string> formData,
            IList<UploadData> uploads, string endpoint, IAuthenticationProvider authProvider, IProgressUpdate progress = null)
        {
            // The authentication provider is passed on as given; progress is passed by name and
            // may stay null.
            return RequestExtensions.DoRequestAsync(this, restService, formData, uploads, endpoint, authProvider, progressChanged: progress);
        }
    }
}
