// Stand-in for Xamarin.Essentials.FileResult.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A picked file.
    /// </summary>
    public class FileResult
    {
        /// <summary>A file at a path.</summary>
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        /// <summary>The full path.</summary>
        public string FullPath { get; }

        /// <summary>The file name.</summary>
        public string FileName => Path.GetFileName(FullPath);

        /// <summary>The content type (unknown).</summary>
        public string ContentType { get; set; } = "application/octet-stream";

        /// <summary>Opens the file.</summary>
        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }
}
