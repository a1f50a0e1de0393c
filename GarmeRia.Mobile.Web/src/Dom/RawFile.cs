using GarmeRia.Mobile.Web.Models;

namespace GarmeRia.Mobile.Web.Dom
{
    /// <summary>
    /// Content read as it is from a file.
    /// </summary>
    public class RawFile : INode
    {
        /// <summary>
        /// Where the file is read from.
        /// </summary>
        public FileInputSource InputSource { get; set; }

        /// <summary>
        /// The file's path within its source.
        /// </summary>
        public string Path { get; set; }
    }
}
