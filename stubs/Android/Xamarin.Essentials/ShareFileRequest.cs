// Stand-in for Xamarin.Essentials.ShareFileRequest.
namespace Xamarin.Essentials
{
    /// <summary>
    /// A file to share.
    /// </summary>
    public class ShareFileRequest
    {
        /// <summary>Chooser title.</summary>
        public string Title { get; set; }
        /// <summary>The file.</summary>
        public ShareFile File { get; set; }
    }
}
