/*
 * Describes one file part of an upload: a name, a content type and a way to get its bytes, either
 * from a file on disk or from a stream already in hand.
 */
using System;
using System.IO;

namespace GarmeRia.Network.Common.Models
{
    public abstract class UploadData
    {
        public abstract Stream GetStream();
        public string FileName { get; set; }
        public string ContentType { get; set; }

        public UploadData() { }
        public UploadData(string fileName, string contentType)
        {
            FileName = fileName;
           ContentType = contentType;
        }
    }

    public class FileUploadData : UploadData 
    {
        public string Dir { get; set; }
        public FileUploadData(string dir, string fileName, string contentType) : base(fileName, contentType)
        {
            Dir = dir ?? throw new ArgumentNullException("dir");
        }

        /// <summary>
        /// Opens a new read stream from Dir joined with FileName on each call, and nothing here
        /// keeps it. A missing file throws from File.OpenRead.
        /// </summary>
        public override Stream GetStream()
        {
            return File.OpenRead(Path.Combine(Dir, FileName));
        }

    }

    public class StreamUploadData : UploadData
    {
        private Stream _stream;

        public StreamUploadData(string fileName, string contentType, Stream stream):base(fileName, contentType)
        {
            _stream = stream ?? throw new ArgumentNullException("stream");
        }

        /// <summary>
        /// Returns the stream given to the constructor every time, so its position carries over
        /// between reads.
        /// </summary>
        public override Stream GetStream()
        {
            return _stream;
        }

    }
}
