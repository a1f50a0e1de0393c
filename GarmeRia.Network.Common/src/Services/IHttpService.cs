using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Network.Common.Services
{
    /// <summary>
    /// Plain HTTP calls to any address (not the app's API), returning the reply's bytes.
    /// </summary>
    public interface IHttpService
    {
        /// <summary>
        /// GET path with the given headers and query parameters.
        /// </summary>
        Task<ResponseBinary> GetAsync(string path, IDictionary<string, string> headers = null,
            IDictionary<string, string> parameters = null, IProgressUpdate progressChanged = null);
    }
}
