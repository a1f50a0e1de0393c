// Stand-in for Xamarin.Essentials.Share: share requests are kept in a list the host reads.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Shares text and files with other apps.
    /// </summary>
    public static class Share
    {
        /// <summary>Requests made so far (ShareTextRequest or ShareFileRequest).</summary>
        public static List<object> Requests { get; } = new List<object>();

        /// <summary>Shares text.</summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            return Add(request);
        }

        /// <summary>Shares a file.</summary>
        public static Task RequestAsync(ShareFileRequest request)
        {
            return Add(request);
        }

        private static Task Add(object request)
        {
            lock (Requests)
            {
                Requests.Add(request);
            }

            return Task.CompletedTask;
        }
    }
}
