/*
 * A settable record describing one binary file: id, revision, content type, name, length, request
 * URI, and a poster flag held as a string.
 */
namespace GarmeRia.Package.Survey.Models
{
    public class BinaryMetadataSupportFiles
    {
        public string Id { get; set; }

        public string Revision { get; set; }

        public string BynaryContentType { get; set; }

        public string Name { get; set; }

        public int ContentLength { get; set; }

        public string RequestUri { get; set; }

        public string IsPoster { get; set; }
    }
}
