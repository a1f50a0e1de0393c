// Stand-in for Xamarin.Essentials.FilePicker: the "user" picks the file the host named in NextFilePath (none means cancel).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Lets the user pick a file.
    /// </summary>
    public static class FilePicker
    {
        /// <summary>The file the next pick returns, or null when the user cancels.</summary>
        public static string NextFilePath { get; set; }

        /// <summary>Picks a file.</summary>
        public static Task<FileResult> PickAsync()
        {
            return Task.FromResult(NextFilePath == null ? null : new FileResult(NextFilePath));
        }
    }
}
