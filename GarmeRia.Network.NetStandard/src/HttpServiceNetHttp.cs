/*
 * Sends HTTP GET and POST requests through a lazily created HttpClient and turns each reply into a
 * ResponseBinary that holds the body bytes and the status code. Each public method builds its own
 * request message, copies the caller's headers onto it, and builds the address with GetUri from
 * the path and the encoded query parameters. The reply then passes to ProcessResultsAsync, which
 * reads the body in chunks through StreamToByteArrayAsync and can report progress. Any exception
 * thrown while sending is caught and logged, and the method returns a response with HttpCode -1
 * and the exception in NetworkEx instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.NewtonSoft;
using System.Net;
using System.Web;
using System.Linq;

namespace GarmeRia.Network.NetStandard
{
    /// <summary>
    /// One shared HttpClient serves every call, and each call sends its headers on its own
    /// request message.
    /// </summary>
    public class HttpServiceNetHttp : IHttpService
    {
        /// <summary>
        /// Backing field for the HttpClient property; it stays null until that property is first
        /// read.
        /// </summary>
        private HttpClient _httpClient;

        HttpClient HttpClient
        {
            get
            {
                if(_httpClient == null)
                {
                    // With clientHandler left at its default of null, the client is built with the
                    // parameterless constructor.
                    var clientHandler = default(HttpClientHandler);

                    _httpClient = clientHandler != null ? new HttpClient(clientHandler) : new HttpClient();

                }

                return _httpClient;
            }
        }

        public async Task<ResponseBinary> GetAsync(string path, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, IProgressUpdate progressChanged = null)
        {
            string uri = null;
            try
            {
                // The client's default user agent is used when the caller supplies none.
                var agent = HttpClient.DefaultRequestHeaders.UserAgent.ToString();
                var request = new HttpRequestMessage { Method = HttpMethod.Get };
                if (headers != null)
                {
                    foreach (var header in headers.Keys)
                    {
                        request.Headers.Add(header, headers[header]);
                    }
                }

                // The key looked up is the enum member name, such as "UserAgent", so only a caller
                // key spelled that way stops this default from being added.
                if (headers == null || !headers.ContainsKey(HttpRequestHeader.UserAgent.ToString()))
                {
                    request.Headers.Add(HttpRequestHeader.UserAgent.ToString(), agent);
                }

                if (headers == null || !headers.ContainsKey(HttpRequestHeader.ContentType.ToString()))
                {
                    request.Headers.Add(HttpRequestHeader.ContentType.ToString(), "text/http");
                }

                if (headers == null || !headers.ContainsKey(HttpRequestHeader.Accept.ToString()))
                {
                    request.Headers.Add(HttpRequestHeader.Accept.ToString(), "*/*");
                }

                uri = GetUri(path, parameters);
                request.RequestUri = new Uri(uri, UriKind.RelativeOrAbsolute);
                // Only GetAsync hands progressChanged on to ProcessResultsAsync, so only GET
                // replies report download progress.
                var response = await HttpClient.SendAsync(request);

                return await ProcessResultsAsync(response, uri, progressChanged);
            }
            catch (Exception ex)
            {
                Log.Error($"Error in PostBinaryAsync for {uri}");
                // uri is still null here if the failure came before GetUri returned.
                return new ResponseBinary(null) { HttpCode = -1, NetworkEx = ex };
            }
        }

        public async Task<ResponseBinary> PostAsync<TData>(TData data, string path, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, IProgressUpdate progressChanged = null) where TData : new()
        {
            string uri = null;
            try
            {
                var request = new HttpRequestMessage { Method = HttpMethod.Post };
                if (headers != null)
                {
                    foreach (var header in headers.Keys)
                    {
                        request.Headers.Add(header, headers[header]);
                    }
                }

                uri = GetUri(path, parameters);
                // The object is serialized to JSON and sent as UTF-8 with the application/json
                // type, and upload progress goes to progressChanged through the wrapper.
                var content = await UploadHttpContent.CreateAsync(new StringContent(JsonSerializer.SerializeToString(data), Encoding.UTF8, "application/json"), progressChanged);
                request.RequestUri = new Uri(uri, UriKind.RelativeOrAbsolute);
                request.Content = content;
                var response = await HttpClient.SendAsync(request);

                return await ProcessResultsAsync(response, uri);
            }
            catch (Exception ex)
            {
                Log.Error($"Error in PostBinaryAsync for {uri}");
                return new ResponseBinary(null) { HttpCode = -1, NetworkEx = ex };
            }
        }

        public async Task<ResponseBinary> PostBinaryAsync(string filePath, string contentType, string path, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, IProgressUpdate progressChanged = null)
        {
            string uri = null;
            try
            {
                var request = new HttpRequestMessage { Method = HttpMethod.Post };
                if (headers != null)
                {
                    foreach (var header in headers.Keys)
                    {
                        request.Headers.Add(header, headers[header]);
                    }
                }

                uri = GetUri(path, parameters);

                // The file is opened for reading when the request is built, so a missing file
                // throws here and ends in the catch block below.
                var postContent = new StreamContent(File.OpenRead(filePath))
                {
                    Headers =
                        {
                            ContentType = new MediaTypeHeaderValue(contentType),
                        }
                };

                var content = await UploadHttpContent.CreateAsync(postContent, progressChanged);
                request.RequestUri = new Uri(uri, UriKind.RelativeOrAbsolute);
                request.Content = content;
                var response = await HttpClient.SendAsync(request);

                return await ProcessResultsAsync(response, uri);
            }
            catch (Exception ex)
            {
                Log.Error($"Error in PostBinaryAsync for {uri}");
                return new ResponseBinary(null) { HttpCode = -1, NetworkEx = ex };
            }
        }

        /// <summary>
        /// Builds the request address by keeping the text before the first '?' and the text after
        /// the last '?', then appending each parameter as a URL-encoded pair joined with '&amp;'.
        /// </summary>
        private string GetUri(string path, IDictionary<string, string> parameters)
        {
            var uriPath = path.Split('?').FirstOrDefault();
            // If the path has more than one '?', segments between the first and the last are
            // dropped.
            var uriQuery = path.Contains("?") ? path.Split('?').LastOrDefault().Trim() : string.Empty;

            if (parameters != null)
            {
                foreach (var key in parameters.Keys)
                {
                    // Keys and values are both encoded, so a value such as "b c" becomes "b+c".
                    var encodedParam = HttpUtility.UrlEncode(key);
                    var encodedValue = HttpUtility.UrlEncode(parameters[key]);

                    if (string.IsNullOrWhiteSpace(uriQuery))
                    {
                        uriQuery = $"{encodedParam}={encodedValue}";
                    }
                    else
                    {
                        uriQuery = $"{uriQuery}&{encodedParam}={encodedValue}";
                    }
                }
            }

            // Example: path "api/items?x=1" with parameter a = "b c" gives "api/items?x=1&a=b+c",
            // while "api/items" with no parameters gives "api/items?", which the trim below
            // reduces to "api/items".
            var uriBuilder = $"{uriPath}?{uriQuery}";
            uriBuilder = uriBuilder.Trim(new char[] { '?', ' ' }).Trim();

            return uriBuilder;
        }

        private async Task<ResponseBinary> ProcessResultsAsync(HttpResponseMessage response, string uri, IProgressUpdate progressChanged = null)
        {
            // A null response yields code -1 rather than throwing.
            var httpCode = response?.GetStatusCodeInt() ?? -1;

            Log.Info($"{httpCode} {uri}");
            // ContentLength is -1 when the reply carries no length header, and that value is
            // passed on to progress reporting.
            var contentLength = response?.Content?.Headers?.ContentLength ?? -1;
            var content = await response?.Content?.ReadAsStreamAsync();
            Log.Info($"{httpCode} {uri}");
            return new ResponseBinary(await StreamToByteArrayAsync(contentLength, content, progressChanged)) { HttpCode = httpCode, NetworkEx = null };
        }

        /// <summary>
        /// Reads the whole stream into one array by storing each chunk with its byte count, then
        /// copying the chunks in order into an array of the exact total size.
        /// </summary>
        private async Task<byte[]> StreamToByteArrayAsync(long contentLength, Stream stream, IProgressUpdate progressChanged)
        {
            progressChanged?.UpdateProgressStatus(ProgressChangedStatus.Start, contentLength, 0, 0);

            long totalRead = 0;
            var dataRead = new List<Tuple<int, byte[]>>();

            while (true)
            {
                // A fresh buffer is allocated on every pass because each buffer is kept in
                // dataRead, and reusing one would overwrite earlier chunks.
                var buff = new byte[4096];
                var read = await stream.ReadAsync(buff, 0, buff.Length);

                if (read <= 0)
                {
                    break;
                }

                dataRead.Add(new Tuple<int, byte[]>(read, buff));
                totalRead += read;

                // Example: 2048 bytes read of 8192 gives 0.25, and with an unknown length of -1
                // the ratio comes out negative.
                var percentage = (double)totalRead / contentLength;
                progressChanged?.UpdateProgressStatus(ProgressChangedStatus.Downloading, contentLength, totalRead, percentage);
            }

            var size = 0;

            foreach (var curr in dataRead)
            {
                size += curr.Item1;
            }

            // Example: reads of 4096 and 1000 bytes give a 5096-byte array.
            var data = new byte[size];

            var offset = 0;
            foreach (var curr in dataRead)
            {
                Buffer.BlockCopy(curr.Item2, 0, data, offset, curr.Item1);
                offset += curr.Item1;
            }

            // The end notice always reports a percentage of 1, whatever the stated length was.
            progressChanged?.UpdateProgressStatus(ProgressChangedStatus.End, contentLength, totalRead, 1);

            return data;
        }
    }
}
