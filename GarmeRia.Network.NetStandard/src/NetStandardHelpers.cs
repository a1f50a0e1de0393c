/*
 * Builds multipart form-data bodies out of named text fields and file uploads. Text fields are
 * added before any file, and each part comes from one of the two helper methods below.
 */
using GarmeRia.Network.Common.Models;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;

namespace GarmeRia.Network.NetStandard
{
    public static class NetStandardHelpers
    {
        public static MultipartFormDataContent CreateMultipartFormDataFromFile(IList<UploadData> files = null, IDictionary<string, string> contentInformation = null)
        {
            var content = new MultipartFormDataContent();

            if(contentInformation != null)
            {
                foreach(var name in contentInformation.Keys)
                {
                    var information = contentInformation[name];
                    // Each dictionary key becomes the form name of its text part.
                    content.Add(CreateContentInformation(information), name);
                }
            }

            if(files != null)
            {
                foreach(var file in files)
                {
                    // Each upload opens its own stream; for a file upload a missing file throws out
                    // of this method.
                    var stream = file.GetStream();
                    var contentType = file.ContentType;
                    var fileName = file.FileName;

                    var fileContent = CreateFileStreamContent(stream, contentType, fileName);
                    // File parts are added without a name argument, since their
                    // content-disposition already carries the name.
                    content.Add(fileContent);
                }
            }

            return content;
        }
        /// <summary>
        /// Wraps a text value and clears its content type, so the part goes out with no
        /// Content-Type header.
        /// </summary>
        public static StringContent CreateContentInformation(string data)
        {
            var content = new StringContent(data)
            {
                Headers =
                    {
                        ContentType = null
                    }
            };

            return content;
        }
        /// <summary>
        /// Each file part has its form name fixed to "file", so several uploads share that one
        /// field name.
        /// </summary>
        public static StreamContent CreateFileStreamContent(Stream stream, string contentType, string fileName)
        {
            var content = new StreamContent(stream);
            content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            // Name and filename are set as content-disposition parameters.
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "file", FileName = fileName };

            return content;
        }
    }
}
