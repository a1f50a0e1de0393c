/*
 * Sends HTTP GET and POST requests through cached HttpClient instances and returns every outcome,
 * including failures, as an IResponse result instead of throwing. Each public method gets a client
 * from GetHttpClient, wraps any request body in UploadHttpContent so upload progress can be
 * reported, and hands the response to ProcessResultObjectAsync or ProcessResultStringAsync. Those
 * two read the body through StreamToStringAsync, which reports download progress. Exceptions are
 * caught in each public method and stored in the result's NetworkEx. The client cache is static,
 * so every instance shares it, and calling Dispose on any one instance empties it.
 */
using System;
using System.Collections.Generic;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.NewtonSoft;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeRia.Network.NetStandard
{
    public partial class RestServiceNetHttp : IRestService, IDisposable
    {
        /// <summary>
        /// Serves both as the Accept header of every client this class requests and as the content
        /// type of serialized JSON bodies.
        /// </summary>
        public const string APP_JSON_HEADER = "application/json";
        /// <summary>
        /// Matched only as a case-insensitive prefix, so a content type that carries parameters
        /// such as a boundary still matches.
        /// </summary>
        public const string MULTIPART_FORM_HEADER = "multipart/form-data";
        /// <summary>
        /// Cache key is built from the token and the Accept type, so all requests with the same
        /// credentials reuse one client and its default headers. Guarded by locking on the
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, HttpClient> _httpClients = new Dictionary<string, HttpClient>();

        public RestServiceNetHttp()
        {
        }

        /// <summary>
        /// With no timeoutInterval, the request is bounded only by the HttpClient's own timeout.
        /// The result's HttpCode holds the status, or NetworkEx holds the exception.
        /// </summary>
        public async Task<TResult> GetAsync<TResult>(string uri, string token = null, bool skipValidation = false, IProgressUpdate progressChanged = null, TimeSpan? timeoutInterval = null)
            where TResult : IResponse, new()
        {
            try
            {
                HttpClient httpClient = GetHttpClient(token, APP_JSON_HEADER);

                Log.Info("GetAsync " + uri);
                
                ClassCheck<TResult>(uri, nameof(GetAsync));

                // A supplied interval builds a CancellationTokenSource that cancels itself after
                // that span. The using block disposes it only after the body has been read and
                // parsed, so the timeout also covers reading the body.
                if (timeoutInterval == null )
                {
                    // ResponseHeadersRead returns as soon as the headers arrive, which leaves the
                    // body to be streamed in chunks by StreamToStringAsync so download progress
                    // can be reported.
                    HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
                    return await ProcessResultObjectAsync<TResult>(response, uri, skipValidation, progressChanged);
                }
                else
                {
                    using (var cts = new CancellationTokenSource(timeoutInterval.Value))
                    {
                        HttpResponseMessage response =
                            await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                        return await ProcessResultObjectAsync<TResult>(response, uri, skipValidation, progressChanged);
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                // Both an expired timeoutInterval and HttpClient's own timeout arrive here as
                // TaskCanceledException. They are logged at Info rather than Warning, but the
                // caller receives the same NetworkEx-filled result.
                Log.Info($"TaskCanceledException while running GetAsync on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultObjectException<TResult>(ex);
            }            
            catch (SocketException ex)
            {
                Log.Info($"SocketException while running GetAsync on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultObjectException<TResult>(ex);
            }
            catch (Exception ex)
            {
                Log.Warning($"Error while running GetAsync on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultObjectException<TResult>(ex);
            }
        }

        /// <summary>
        /// The empty-string default token produces the cache key "_application/json". A null token
        /// produces "null_application/json". Neither adds an Authorization header, but they occupy
        /// separate cache entries. Cancellation here surfaces through the general catch.
        /// </summary>
        public async Task<ResponseString> GetWithStringResponseAsync(string uri, string token = "", bool skipValidation = false, IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
        {
            try
            {
                HttpClient httpClient = GetHttpClient(token, APP_JSON_HEADER);

                Log.Info("GetWithStringResponseAsync " + uri);
                ClassCheck<ResponseString>(uri, nameof(GetWithStringResponseAsync));

                HttpResponseMessage response;
                if (cancellationToken.HasValue)
                {
                    response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken.Value);
                }
                else
                {
                    response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
                }

                // The body is returned as raw text whatever the status code, so a 500 still yields
                // Data plus HttpCode 500 rather than NetworkEx.
                return await ProcessResultStringAsync(response, uri, progressChanged);
            }
            catch (SocketException ex)
            {
                Log.Info($"SocketException while running GetWithStringResponseAsync on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultStringException(ex);
            }
            catch (Exception ex)
            {
                Log.Warning($"Error while running GetWithStringResponseAsync on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultStringException(ex);
            }
        }

        /// <summary>
        /// Builds a multipart body from the form fields and files. The same progressChanged
        /// receives upload progress first and then download progress of the response.
        /// </summary>
        public async Task<TResult> PostMultiPartFormAsync<TResult>(string uri, IDictionary<string, string> formData, IList<UploadData> fileUploads, string token = null, bool skipValidation = false, IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new()
        {
            try
            {
                HttpClient httpClient = GetHttpClient(token, APP_JSON_HEADER);

                // Wrapping in UploadHttpContent replaces the helper's content with a chunked copy
                // that reports each block written. The multipart headers, including the boundary,
                // are copied onto it.
                var content = await UploadHttpContent.CreateAsync(NetStandardHelpers.CreateMultipartFormDataFromFile(fileUploads, formData), progressChanged);

                HttpResponseMessage response;
                if (cancellationToken.HasValue)
                {
                    response = await httpClient.PostAsync(uri, content, cancellationToken.Value);
                }
                else
                {
                    response = await httpClient.PostAsync(uri, content);
                }

                return await ProcessResultObjectAsync<TResult>(response, uri, skipValidation, progressChanged);
            }
            catch (SocketException ex)
            {
                Log.Info($"SocketException while running PostJsonObjectAsync on '{GetType().Name}', Url:{uri}",ex);
                return ProcessResultObjectException<TResult>(ex);
            }
            catch (Exception ex)
            {
                Log.Warning($"Error while running PostJsonObjectAsync on '{GetType().Name}', Url:{uri}",ex);
                return ProcessResultObjectException<TResult>(ex);
            }
        }

        /// <summary>
        /// Has no try/catch of its own. Errors such as a missing file (FileNotFoundException from
        /// File.OpenRead) or an unparsable content type propagate to the two public callers, which
        /// turn them into NetworkEx.
        /// </summary>
        private async Task<HttpResponseMessage> PostFileCacheRequestAsync(string uri, string filePath, string contentType, string token = null, IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
        {
            HttpClient httpClient = GetHttpClient(token, APP_JSON_HEADER);
            var fileStream = File.OpenRead(filePath);
            HttpContent httpContent = null;

            if (contentType.StartsWith(MULTIPART_FORM_HEADER, StringComparison.InvariantCultureIgnoreCase))
            {
                //Content-Type: multipart/form-data; boundary="--ED5020003350448E90A11E2BC17B427F"
                string boundary = string.Empty;
                string delimiter = "boundary=\"";
                // Example: for `multipart/form-data; boundary="abc"`, delimiterIndex lands on
                // `boundary="`. Adding its 10 characters points at 'a', the closing quote is found
                // after 'c', and boundary becomes "abc". An unquoted boundary= does not match, so
                // boundary stays empty.
                int delimiterIndex = contentType.IndexOf(delimiter, StringComparison.InvariantCultureIgnoreCase);
                if (delimiterIndex >= 0)
                {
                    delimiterIndex = delimiterIndex + delimiter.Length;
                    int delimiterEndIndex = contentType.IndexOf("\"", delimiterIndex, StringComparison.InvariantCultureIgnoreCase);
                    // If the opening quote is present but the closing one is missing,
                    // delimiterEndIndex is -1 and Substring throws ArgumentOutOfRangeException.
                    boundary = contentType.Substring(delimiterIndex, delimiterEndIndex - delimiterIndex);
                }
                
                // An empty boundary lets MultipartFormDataContent generate its own. A found
                // boundary is reused so the body matches the boundary the caller declared.
                var multipartFormDataContent = string.IsNullOrEmpty(boundary) ? 
                    new MultipartFormDataContent() : new MultipartFormDataContent(boundary);
                // The whole file goes in as a single part with no part name or file name.
                multipartFormDataContent.Add(new StreamContent(fileStream));

                httpContent = multipartFormDataContent;
            }
            else
            {
                // MediaTypeHeaderValue.Parse throws FormatException on a malformed content type
                // before any request is sent.
                httpContent =  new StreamContent(fileStream)
                {
                    Headers = { ContentType = MediaTypeHeaderValue.Parse(contentType) } 
                };
            }

            Log.Info("PostFromFileCacheWithStringResponseAsync " + uri + "\n" + contentType + "\n" + filePath);

            ClassCheck<ResponseString>(uri, nameof(PostFromFileCacheWithStringResponseAsync));

            if (httpContent == null)
            {
                throw new Exception("httpContent can't be null here and shouldn't be null unless someone broke it.");
            }

            // Converts the built content into a progress-reporting UploadHttpContent. The HTTP
            // request starts only after this step.
            var content = await UploadHttpContent.CreateAsync(httpContent, progressChanged);

            HttpResponseMessage response;
            if (cancellationToken.HasValue)
            {
                response = await httpClient.PostAsync(uri, content, cancellationToken.Value);
            }
            else
            {
                response = await httpClient.PostAsync(uri, content);
            }

            return response;
        }

        /// <summary>
        /// Upload progress is reported, but the response is processed with a null progress handler,
        /// so no download progress follows.
        /// </summary>
        public async Task<TResult> PostFromFileCacheAsync<TResult>(string uri, string filePath, string contentType, string token = null, bool skipValidation = false, IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new()
        {
            try
            {
                HttpResponseMessage response = await PostFileCacheRequestAsync(uri, filePath, contentType, token, progressChanged, cancellationToken);

                return await ProcessResultObjectAsync<TResult>(response, uri, skipValidation, null);
            }
            catch (SocketException ex)
            {
                Log.Info($"SocketException while running PostJsonObjectAsync on '{GetType().Name}', Url:{uri}",ex);
                return ProcessResultObjectException<TResult>(ex);
            }
            catch (Exception ex)
            {
                Log.Warning($"Error while running PostJsonObjectAsync on '{GetType().Name}', Url:{uri}",ex);
                return ProcessResultObjectException<TResult>(ex);
            }
        }

        /// <summary>
        /// Returns the response body as text with its status code. Like PostFromFileCacheAsync, it
        /// reports upload progress only.
        /// </summary>
        public async Task<ResponseString> PostFromFileCacheWithStringResponseAsync(string uri, string filePath, string contentType, string token = null, bool skipValidation = false, IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
        {
            try
            {
                HttpResponseMessage response = await PostFileCacheRequestAsync(uri, filePath, contentType, token, progressChanged, cancellationToken);

                return await ProcessResultStringAsync(response, uri);
            }
            catch (SocketException ex)
            {
                Log.Info($"SocketException while running PostFromFileCacheWithStringResponseAsync<ResultString> on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultStringException(ex);
            }
            catch (Exception ex)
            {
                Log.Warning($"Error while running PostFromFileCacheWithStringResponseAsync<ResultString> on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultStringException(ex);
            }
        }

        /// <summary>
        /// Serializes data with the project's JsonSerializer on a thread-pool thread, sends it as
        /// UTF-8 application/json, and deserializes the reply into TResult.
        /// </summary>
        public async Task<TResult> PostJsonObjectAsync<TResult>(string uri, object data, string token = null, bool skipValidation = false, IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new()
        {
            try
            {
                HttpClient httpClient = GetHttpClient(token, APP_JSON_HEADER);
                string serialized = await System.Threading.Tasks.Task.Run(() => JsonSerializer.SerializeToString(data));

                // The full serialized body is written to the Info log.
                Log.Info("PostJsonObjectAsync " + uri + "\n" + serialized);

                ClassCheck<TResult>(uri, nameof(PostJsonObjectAsync));

                var content = await UploadHttpContent.CreateAsync(new StringContent(serialized, Encoding.UTF8, APP_JSON_HEADER), progressChanged);
                HttpResponseMessage response;
                if (cancellationToken.HasValue)
                {
                    response = await httpClient.PostAsync(uri, content, cancellationToken.Value);
                }
                else
                {
                    response = await httpClient.PostAsync(uri, content);
                }

                // No progress handler is passed, so progressChanged covers only the upload.
                return await ProcessResultObjectAsync<TResult>(response, uri, skipValidation);
            }
            catch (SocketException ex)
            {
                Log.Info($"SocketException while running PostJsonObjectAsync on '{GetType().Name}', Url:{uri}",ex);
                return ProcessResultObjectException<TResult>(ex);
            }
            catch (Exception ex)
            {
                Log.Warning($"Error while running PostJsonObjectAsync on '{GetType().Name}', Url:{uri}",ex);
                return ProcessResultObjectException<TResult>(ex);
            }
        }

        /// <summary>
        /// Serializes data and delegates to PostStringAsync with the JSON content type. Exceptions
        /// from that call are already converted there, so these catches mostly see serialization
        /// failures.
        /// </summary>
        public async Task<TResult> PostJsonObjectAsync<TRequest, TResult>(string uri, TRequest data, string token = null, bool skipValidation = false, IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new()
        {
            try
            {
                string serialized = await System.Threading.Tasks.Task.Run(() => JsonSerializer.SerializeToString(data));

                return await PostStringAsync<TResult>(uri, serialized, APP_JSON_HEADER, token,skipValidation, progressChanged, cancellationToken);
            }
            catch (SocketException ex)
            {
                Log.Info($"SocketException while running PostJsonObjectAsync on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultObjectException<TResult>(ex);
            }
            catch (Exception ex)
            {
                Log.Warning($"Error while running PostJsonObjectAsync on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultObjectException<TResult>(ex);
            }
        }

        /// <summary>
        /// typeHeader sets only the body's Content-Type. The Accept header remains application/json
        /// because the client comes from the same JSON-keyed cache.
        /// </summary>
        public async Task<ResponseString> PostStringWithStringResponseAsync(string uri, string data, string typeHeader, string token="", bool skipValidation = false, IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
        {
            try
            {
                HttpClient httpClient = GetHttpClient(token, APP_JSON_HEADER);

                Log.Info("PostStringWithStringResponseAsync " + uri + "\n" + data);

                ClassCheck<ResponseString>(uri, nameof(PostStringWithStringResponseAsync));

                // The body is encoded as UTF-8. StringContent appends a charset parameter to
                // typeHeader.
                var content = await UploadHttpContent.CreateAsync(new StringContent(data, Encoding.UTF8, typeHeader), progressChanged);
                HttpResponseMessage response;
                if (cancellationToken.HasValue)
                {
                    response = await httpClient.PostAsync(uri, content, cancellationToken.Value);
                }
                else
                {
                    response = await httpClient.PostAsync(uri, content);
                }

                return await ProcessResultStringAsync(response, uri);
            }
            catch (SocketException ex)
            {
                Log.Info($"SocketException while running PostStringWithStringResponseAsync on '{GetType().Name}', Url:{uri}",ex);
                return ProcessResultStringException(ex);
            }
            catch (Exception ex)
            {
                Log.Warning($"Error while running PostStringWithStringResponseAsync on '{GetType().Name}', Url:{uri}",ex);
                return ProcessResultStringException(ex);
            }

        }

        /// <summary>
        /// Same flow as PostStringWithStringResponseAsync, but the reply is parsed into TResult by
        /// ProcessResultObjectAsync.
        /// </summary>
        public async Task<TResult> PostStringAsync<TResult>(string uri, string data, string typeHeader, string token="", bool skipValidation = false, IProgressUpdate progressChanged = null, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new()
        {
            try
            {
                HttpClient httpClient = GetHttpClient(token, APP_JSON_HEADER);
                
                Log.Info("PostStringAsync " + uri + "\n" + data);

                ClassCheck<TResult>(uri, nameof(PostStringAsync));

                var content = await UploadHttpContent.CreateAsync(new StringContent(data, Encoding.UTF8, typeHeader), progressChanged);
                HttpResponseMessage response;
                if (cancellationToken.HasValue)
                {
                    response = await httpClient.PostAsync(uri, content, cancellationToken.Value);
                }
                else
                {
                    response = await httpClient.PostAsync(uri, content);
                }

                return await ProcessResultObjectAsync<TResult>(response, uri, skipValidation);
            }
            catch (SocketException ex)
            {
                Log.Info($"SocketException while running PostStringAsync on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultObjectException<TResult>(ex);
            }
            catch (Exception ex)
            {
                Log.Warning($"Error while running PostStringAsync on '{GetType().Name}', Url:{uri}", ex);
                return ProcessResultObjectException<TResult>(ex);
            }
            
        }

        /// <summary>
        /// Returns a cached client for the token and Accept type, creating and configuring one on
        /// first use. Because default headers are fixed at creation, a client must never be
        /// reconfigured per request.
        /// </summary>
        public HttpClient GetHttpClient(string token = null, string acceptContentType = "application/json")
        {
            // Example: token "abc" with the default Accept type gives the key
            // "abc_application/json". A null token gives "null_application/json".
            string key = (token ?? "null") + "_" + acceptContentType ?? "null";
            // The lock is held only for the lookup, so the client is built outside it. A second
            // lock below settles races between threads.
            lock (_httpClients)
            {
                if (_httpClients.ContainsKey(key))
                {
                    return _httpClients[key];
                }
            }

            Log.Info("Create new HttpClient for " + acceptContentType);

            HttpClientHandler handler = null;
            HttpClient httpClient = handler != null ? new HttpClient(handler) : new HttpClient();

            // The Accept header is set once here and stays on every request made through this
            // client.
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(acceptContentType));
            if (!string.IsNullOrEmpty(token))
            {
                // A token with a space is split into scheme and parameter using the first and last
                // pieces. For example, "Basic xyz" becomes scheme "Basic" and parameter "xyz".
                // With more than one space, the middle pieces are dropped.
                if (token.Contains(" "))
                {
                    var split = token.Split(' ');
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(split.FirstOrDefault(), split.LastOrDefault());
                }
                else if (token.IsEmail())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Email", token);
                }
                else
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
            }

            Log.Info("Adding new HttpClient for " + acceptContentType);
            lock (_httpClients)
            {
                // If another thread stored a client for the same key while this one was being
                // built, the new client is disposed and the stored one is returned, so only one
                // client per key survives.
                if (_httpClients.TryGetValue(key, out var existing))
                {
                    httpClient.Dispose();
                    return existing;
                }
                _httpClients.Add(key, httpClient);
            }
            return httpClient;
        }

        /// <summary>
        /// Constructs a throwaway TResult only to check whether it implements IResponse. On failure
        /// it logs an error and nothing else, so the request proceeds either way.
        /// </summary>
        private void ClassCheck<TResult>(string uri, string method)
            where TResult : new()
        {
            TResult resp = new TResult();
            if (! (resp is IResponse))
            {
                Log.Error($"Request {uri} from {method} has a response that does not fit in the IResponse interface!!!");
            }
        }

        private async Task<ResponseString> ProcessResultStringAsync(HttpResponseMessage response, string uri, IProgressUpdate progressChanged = null)
        {
            // A null response maps to HttpCode -1.
            var httpCode = response?.GetStatusCodeInt() ?? -1;
            Log.Info($"{httpCode} {uri}");

            Stream stream = await response?.Content?.ReadAsStreamAsync();
            // A missing Content-Length becomes -1. StreamToStringAsync then reports an unknown
            // total.
            var contentLength = response?.Content?.Headers?.ContentLength ?? -1;
            var respData = await StreamToStringAsync(contentLength, stream, progressChanged);

            Log.Info(respData);
            var result = new ResponseString
            {
                Data = respData
            };
            result.HttpCode = httpCode;
            return result;
        }

        /// <summary>
        /// Reads the whole body as text, then builds TResult either through IResponseSelfParse or
        /// through JSON deserialization. HttpCode is set on every returned object.
        /// </summary>
        private async Task<TResult> ProcessResultObjectAsync<TResult>(HttpResponseMessage response, string uri, bool skipValidation, IProgressUpdate progressChanged = null)
            where TResult : IResponse, new()
        {
            var httpCode = response?.GetStatusCodeInt() ?? -1;
            Log.Info($"{httpCode} {uri}");

            Stream stream = await response?.Content?.ReadAsStreamAsync();
            var contentLength = response?.Content?.Headers?.ContentLength ?? -1;
            var respData = await StreamToStringAsync(contentLength, stream, progressChanged);

            Log.Info(respData);

            var result = new TResult();
            // A self-parsing type receives the status code and raw body and decides on its own
            // whether it succeeded. The JSON path below is skipped entirely for it.
            if (result is IResponseSelfParse selfParse)
            {
                if (selfParse.ParseResponse(httpCode, respData))
                    return result;
                else
                {
                    // The public caller's catch converts this exception into a fresh TResult
                    // carrying it as NetworkEx.
                    throw new SelfParseExceptionFailedToParse("Failed to parse " + result.GetType().Name);
                }
            }
            if (result != null)
            {
                // Deserialization happens only for 2xx responses with a non-blank body. A 404, or
                // a 204 with an empty body, returns the default-constructed TResult carrying only
                // the status code.
                if (response.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(respData))
                {
                    result = await System.Threading.Tasks.Task.Run(() => JsonSerializer.Deserialize<TResult>(respData));
                }

                // Applied after deserialization so the transport status overrides any HttpCode
                // value present in the JSON body.
                result.HttpCode = httpCode;
            }
            else
            {
                throw new ArgumentException(result.GetType().Name + " does not extend IResponse");
            }

            return result;
        }

        /// <summary>
        /// Builds a ResponseString with no Data, carrying the caught exception, so callers check
        /// NetworkEx instead of catching.
        /// </summary>
        private ResponseString ProcessResultStringException(Exception ex)
        {
            return new ResponseString
            {
                NetworkEx = ex
            };
        }

        /// <summary>
        /// Creates a fresh TResult and attaches the exception when the type implements IResponse.
        /// HttpCode is not set here.
        /// </summary>
        private TResult ProcessResultObjectException<TResult>(Exception ex)
            where TResult : new()
        {
            TResult resp = new TResult();
            if (resp is IResponse r)
            {
                r.NetworkEx = ex;
            }

            return resp;
        }

        /// <summary>
        /// Reads the stream in 4096-byte chunks until ReadAsync returns 0, appending decoded text.
        /// It reports StartedReading, then Reading after every chunk, then Completed.
        /// </summary>
        private async Task<string> StreamToStringAsync(long contentLength, Stream stream, IProgressUpdate progressChanged)
        {
            var sb = new StringBuilder();
            long totalRead = 0;
            byte[] buff = new byte[4096];
            // A stateful Decoder carries over a multi-byte UTF-8 character split across two
            // chunks, so it is decoded whole on the next call rather than turned into replacement
            // characters.
            var decoder = Encoding.UTF8.GetDecoder();
            // Sized by GetMaxCharCount, so one full buffer plus any carried-over bytes always
            // fits.
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buff.Length)];

            progressChanged?.UpdateProgressStatus(ProgressChangedStatus.StartedReading, contentLength, 0, 0);

            while (true)
            {
                int readBytes = await stream.ReadAsync(buff, 0, buff.Length);
                if (readBytes <= 0)
                    break;

                int charCount = decoder.GetChars(buff, 0, readBytes, chars, 0);
                sb.Append(chars, 0, charCount);
                totalRead += readBytes;
                // Example: 2048 bytes read of a Content-Length of 8192 gives 0.25. When the length
                // is unknown (-1), the ratio is negative and only totalRead is meaningful.
                var percent = ((double)totalRead) / ((double)contentLength);
                progressChanged?.UpdateProgressStatus(ProgressChangedStatus.Reading, contentLength, totalRead, percent);
            }

            // Completed is always reported with 1, even when the length was unknown.
            progressChanged?.UpdateProgressStatus(ProgressChangedStatus.Completed, contentLength, totalRead, 1);

            return sb.ToString();
        }

        /// <summary>
        /// Disposes and removes every cached client shared by all instances. The next request from
        /// any instance builds a new client.
        /// </summary>
        public void Dispose()
        {
            foreach (var client in _httpClients.Values)
            {
                client.Dispose();
            }
            _httpClients.Clear();
        }
    }

    /// An HttpContent type that lets you read data from a stream in chunks.
    /// Useful when uploading huge files or data without keeping all the file in memory as a byte array.
    public class UploadHttpContent : HttpContent
    {
        private const int DEFAULT_BUFFER_SIZE = 4096;
        /// <summary>
        /// Source of the upload bytes. Owned by this content and disposed at the end of the first
        /// serialization.
        /// </summary>
        private readonly Stream _stream;
        private readonly int _bufferSize;
        /// <summary>
        /// Set by the first serialization so that a resend can rewind the stream or fail.
        /// </summary>
        private bool _streamConsumed;
        /// <summary>
        /// Reads the source content as a stream and copies its headers, such as Content-Type and a
        /// multipart boundary, so the wrapper is sent exactly as the source would be.
        /// </summary>
        public static async Task<UploadHttpContent> CreateAsync(HttpContent source, IProgressUpdate progressChanged = null)
        {
            UploadHttpContent httpContent = new UploadHttpContent(await source.ReadAsStreamAsync());
            httpContent.ProgressChangedHandler = progressChanged;
            foreach (var header in source.Headers)
            {
                // Headers.Add appends to an existing header instead of replacing it, so a header
                // of the same name is removed first.
                if (httpContent.Headers.Contains(header.Key))
                    httpContent.Headers.Remove(header.Key);
                httpContent.Headers.Add(header.Key, header.Value);
            }
            return httpContent;
        }
        public IProgressUpdate ProgressChangedHandler { get; set; }

        public UploadHttpContent(Stream stream) : this(stream, DEFAULT_BUFFER_SIZE) { }

        /// <summary>
        /// Rejects a null stream and a buffer size of zero or less before any state is stored.
        /// </summary>
        public UploadHttpContent(Stream stream, int bufferSize)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("Unable to declare an empty or negative buffer size");
            _stream = stream;
            _bufferSize = bufferSize;
        }

        /// <summary>
        /// Copies _stream into the request stream one buffer at a time on a thread-pool thread,
        /// reporting progress after each write.
        /// </summary>
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // Runs synchronously before the copy task, so resending a non-seekable stream fails
            // immediately instead of inside the task.
            PrepareContent();

            return Task.Run( () => {

                var buffer = new Byte[_bufferSize];
                // Length requires a stream that supports it. A stream that cannot report its
                // length throws NotSupportedException here and in TryComputeLength.
                long length = _stream.Length;
                long uploaded = 0;
                this.ProgressChangedHandler?.UpdateProgressStatus(ProgressChangedStatus.StartedReading, length, 0, 0);

                // The using block disposes the source stream when the copy finishes or throws,
                // which includes a file opened by PostFileCacheRequestAsync.
                using (_stream)
                    while (true)
                    {
                        var read = _stream.Read(buffer, 0, buffer.Length);
                        if (read <= 0)
                            break;

                        stream.Write(buffer, 0, read);

                        uploaded += read;
                        // Example: 4096 bytes uploaded of 10000 gives 0.4096. A zero-length stream
                        // never reaches this line because the first Read returns 0.
                        var percent = ((double)uploaded / (double)length);
                        this.ProgressChangedHandler?.UpdateProgressStatus(ProgressChangedStatus.Reading, length, uploaded, percent);
                    }
                this.ProgressChangedHandler?.UpdateProgressStatus(ProgressChangedStatus.Completed, length, uploaded, 1);

            });
        }

        /// <summary>
        /// Always reports a known length, so the request is sent with a Content-Length header
        /// rather than chunked transfer encoding.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = _stream.Length;
            return true;
        }

        /// <summary>
        /// Rewinds a seekable stream to position 0 before a repeated send. A non-seekable stream
        /// can be sent only once.
        /// </summary>
        private void PrepareContent()
        {
            if (_streamConsumed)
            {
                if (_stream.CanSeek)
                {
                    _stream.Position = 0;
                }
                else
                {
                    throw new InvalidOperationException("_stream already read and cannot use seek.");
                }
            }

            _streamConsumed = true;
        }
    }
}
