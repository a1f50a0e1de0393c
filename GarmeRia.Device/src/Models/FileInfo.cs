/*
 * Describes a file by a name and path fixed at construction, with a content type and an open
 * stream that can be set afterwards.
 */
using System.IO;

namespace GarmeRia.Device.Models
{
    public class FileInfo
    {
        public string ContentType { get; set; }
        public string Name { get; }
        public string Path { get; }
        /// <summary>
        /// Nothing here disposes the stream, so whoever assigns it must close it.
        /// </summary>
        public Stream Stream { get; set; }

        public FileInfo( string name, string path )
        {
            Name = name;
            Path = path;
        }

        /// <summary>
        /// A file with its content type known at creation.
        /// </summary>
        public FileInfo(string name, string path, string contentType) : this(name, path)
        {
            ContentType = contentType;
        }
    }
}
