// Stand-in for Xamarin.Essentials.ShareFile.
namespace Xamarin.Essentials
{
    /// <summary>
    /// A file with its content type.
    /// </summary>
    public class ShareFile
    {
        /// <summary>A file at a path.</summary>
        public ShareFile(string fullPath, string contentType)
        {
            FullPath = fullPath;
            ContentType = contentType;
        }

        /// <summary>The path.</summary>
        public string FullPath { get; }
        /// <summary>The content type.</summary>
        public string ContentType { get; }
    }
}
