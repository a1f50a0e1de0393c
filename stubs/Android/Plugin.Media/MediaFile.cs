// Stand-in for Plugin.Media.Abstractions.MediaFile: a picked or captured file.
using System.IO;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// A picked or captured media file.
    /// </summary>
    public class MediaFile
    {
        /// <summary>A media file at a path.</summary>
        public MediaFile(string path)
        {
            Path = path;
        }

        /// <summary>The path.</summary>
        public string Path { get; }

        /// <summary>Opens the file.</summary>
        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        /// <summary>Opens the file as stored (the stored orientation is kept as is).</summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return File.OpenRead(Path);
        }
    }
}
