/*
 * Wraps calls to several gRPC services behind a shared request and response model. Each public
 * call method follows the same path: it gets a client over a channel cached per URL, and builds
 * metadata from the auth token and gzip headers. It turns the request's timeout and the caller's
 * token into CallOptions, checks that the request's gRPC message has the expected type, awaits the
 * call and passes the response's text form to ProcessResult. RpcException and other exceptions are
 * turned into failed results instead of escaping, except from setup steps that run before each try
 * block. The channel cache is static, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using QuaviVio.MobileWeb.gRPCService;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using Grpc.Net.Compression;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Network.gRPC.Extensions;
using GarmeRia.NewtonSoft;
using Struct = Google.Protobuf.WellKnownTypes.Struct;

namespace GarmeRia.Network.gRPC.Service
{
    /// <summary>
    /// Implements IGrpcService; per-instance state is only the HTTP handler, while channels live in
    /// the static cache below.
    /// </summary>
    public class GrpcService : IGrpcService
    {
        /// <summary>
        /// Keyed by the exact URL string, so two spellings of one address get two channels; entries
        /// are added by GetGrpcChannel and are not removed anywhere in this class.
        /// </summary>
        static Dictionary<string, GrpcChannel> _grpcChannels = new Dictionary<string, GrpcChannel>();
        
        /// <summary>
        /// Fails fast with NullReferenceException when no handler is available, so a constructed
        /// instance always holds a non-null handler for the channels it creates.
        /// </summary>
        public GrpcService()
        {
            var msgHandlerProvider = new GrpcMessageHandlerXamarin();
            _grpcMsgHandler = msgHandlerProvider.GetGrpcMessageHandler() ??
                              throw new NullReferenceException(
                                  "GrpcMessageHandlerXamarin.GetGrpcMessageHandler returned null. gRPC will not work at this point in time.");   
        }
        /// <summary>
        /// Becomes the HttpHandler of each channel this instance creates; since the channel cache
        /// is static, a cached channel keeps the handler of whichever instance created it first.
        /// </summary>
        readonly System.Net.Http.HttpMessageHandler _grpcMsgHandler;

        /// <summary>
        /// Saves a CouchDB document: the request's message must be an AnyCouchDocument, and the
        /// text of the SaveAsync reply becomes the payload that ProcessResult parses into TResult.
        /// </summary>
        public async Task<TResult> StoreCouchDbDocument<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null)
            where TResult : IResponse, new()
        {
            var couchDbClient = GetCouchDbClient(url);
            // A missing provider or token becomes an empty string, so the Authorization header is
            // still sent, just empty.
            var metadata = GetMetadata(authProvider?.Token == null ? "" : authProvider?.Token);
            // Runs outside the try block, so an exception while building the options, such as a
            // null request, reaches the caller instead of becoming a failed result.
            var callOptions = SetCallOptions(request, cancellationToken, metadata);

            try
            {
                // Inside the try, so a message of the wrong type raises the ArgumentException
                // below, which the general catch turns into an Aborted result carrying its text.
                var message = request.GetGrpcMessage();
                if (message is AnyCouchDocument postData)
                {
                    Log.Info(url + " - " + message.GetType().Name);
                    var response = await couchDbClient.SaveAsync(postData, callOptions);
                    var respData = response.ToString();
                    Log.Info(respData);
                    // A SelfParseExceptionFailedToParse thrown by ProcessResult here is caught by
                    // the general catch below and becomes an Aborted result.
                    return ProcessResult<TResult>(StatusCode.OK, respData);
                }
                else
                {
                    throw new ArgumentException(
                        $"Data type is wrong {message.GetType()}. should be {typeof(AnyCouchDocument)} type ");
                }
            }
            catch (RpcException rpcEx)
            {
                // The server's status detail is passed as respData, but ProcessResult returns
                // before reading it whenever the mapped code is outside 200–299.
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                return ProcessResult<TResult>(code, detail);
            }
            catch (Exception ex)
            {
                // Any non-RPC failure, including the type check above, is reported as Aborted with
                // the exception message; NetworkEx is left unset on this path.
                return ProcessResult<TResult>(StatusCode.Aborted, ex.Message);
            }
        }
        
        
        /// <summary>
        /// Fetches a poll and reports progress in three steps: PreDownload before the call,
        /// Downloading after the reply arrives, then PostDownloadSuccess or PostDownloadError from
        /// ProcessResult.
        /// </summary>
        public async Task<TResult> GetPollAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, IProgressUpdate progressChanged = null,
            CancellationToken? cancellationToken = null) where TResult : IResponse, new()
        {
            var quaviVioClient = GetQuaviVioClient(url);
            var metadata = GetMetadata(authProvider?.Token == null ? "" : authProvider?.Token);
            var callOptions = SetCallOptions(request, cancellationToken, metadata);

            try
            {
                // Reported before the message type check, so a wrong type still produces
                // PreDownload followed by PostDownloadError from the failure path.
                progressChanged?.UpdateProgressStatus(ProgressChangedStatus.PreDownload, 100, 0, 0);
                
                var message = request.GetGrpcMessage();
                
                if (message is FetchPollRequest postData)
                {
                    Log.Info(url + " - " + message.GetType().Name);
                    
                    var response = await quaviVioClient.FetchPollAsync(postData, callOptions);
                    // The progress is fixed once the reply arrives: 80 out of a total of 100, so
                    // the fraction is 80 / 100 = 0.8 and the long value passed is 80.
                    double progressPct = 80;
                    double progress = progressPct / 100;

                    progressChanged?.UpdateProgressStatus(ProgressChangedStatus.Downloading, 100, (long) progressPct,
                        progress);
                    
                    // A protobuf message's ToString yields its JSON form, so wrapping it in
                    // brackets gives a one-element JSON array, for example "[{...}]", which is
                    // what TResult is parsed from.
                    var respData = "[" + response.ToString() + "]";
                    Log.Info(respData);
                    return ProcessResult<TResult>(StatusCode.OK, respData, progressChanged: progressChanged);
                }
                else
                {
                    throw new ArgumentException(
                        $"Data type is wrong {message.GetType()}. should be {typeof(FetchPollRequest)} type ");
                }
            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                return ProcessResult<TResult>(code, detail, progressChanged: progressChanged);
            }
            catch (Exception ex)
            {
                return ProcessResult<TResult>(StatusCode.Aborted, ex.Message, progressChanged: progressChanged);
            }
        }

        /// <summary>
        /// Streams a recording file to the server as a client-streaming call and returns the
        /// TransferId from the server's single reply, wrapped in a ResponseString.
        /// </summary>
        public async Task<ResponseString> UploadCallRecordingAsync(string url, string filePath, 
            Dictionary<string, string> otherData, 
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null, 
            bool hideResponse = false)
        {
            Log.Info("UploadCallRecordingAsync for "+filePath);
            // Only logs when called on the UI thread; the upload still proceeds.
            if(ThreadHelper.OnUiThread)
                Log.PerformanceError("UploadCallRecordingAsync for "+filePath+" is running on the UI Thread!");
            try
            {
                var enumeratorClient = GetEnumeratorClient(url);
                var metadata = GetMetadata(authProvider?.Token == null ? "" : authProvider?.Token);
                var callOptions = new CallOptions().WithHeaders(metadata);
                // Chunk size is 4 × 1024 = 4096 bytes, so a 10,000-byte file is sent as messages
                // of 4096, 4096 and 1808 bytes.
                var chunkSize = (4 * 1024);

                // The call is started before the file is opened, so a missing or unreadable file
                // fails inside the try and is returned as an Aborted result; the using disposes
                // the call on every exit.
                using (var requestStream = enumeratorClient.CallsUpload(metadata))
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        byte[] buffer = new byte[chunkSize];
                        int bytesRead;
                        // Read returns 0 only at end of file; an empty file sends no chunk
                        // messages but still completes the stream below.
                        while ((bytesRead = fileStream.Read(buffer, 0, chunkSize)) > 0)
                        {
                            // Every chunk repeats all descriptive fields. The dictionary indexer
                            // throws KeyNotFoundException for an absent key, so each of these keys
                            // must be present; the ?? only covers keys whose value is null.
                            var data = new CallsUploadRequest
                            {
                                CallFileName = otherData["CallFileName"] ?? "",
                                ChunkData = ByteString.CopyFrom(buffer, 0, bytesRead),
                                TransferId = otherData["TransferId"] ?? "",
                                EnumeratorId = otherData["EnumeratorId"] ?? "",
                                CreatedDateStr = otherData["CreatedDate"] ?? "",
                                DeviceModel = otherData["DeviceModel"] ?? "",
                                DeviceVersion = otherData["DeviceVersion"] ?? "",
                                DeviceMangufacturer = otherData["DeviceMangufacturer"] ?? "",
                                UserPollStateId = otherData["UserPollStateId"] ?? "",
                                CallStartUtcStr = otherData["CallStartUtc"] ?? "",
                            };
                            // ByteString.CopyFrom copies the filled part of the buffer, so reusing
                            // the same buffer for the next Read does not alter a message already
                            // built. Awaiting each write keeps one write in flight at a time.
                            await requestStream.RequestStream.WriteAsync(data);
                        }

                        // Completing the request stream tells the server no more chunks follow;
                        // awaiting the call afterwards yields its single reply.
                        await requestStream.RequestStream.CompleteAsync();
                        var response = await requestStream;
                        Log.Info("UploadCallRecordingAsync for "+filePath+" Completed");
                        // The success result is built directly rather than through ProcessResult,
                        // so no JSON parsing happens and Data holds only the TransferId.
                        return new ResponseString()
                        {
                            Data = response.TransferId,
                            HttpCode = StatusCode.OK.ToHttpCode()
                        };
                    }
                }
            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                // Failures still go through ProcessResult, so a failed upload yields a
                // ResponseString with the mapped error code and no Data.
                return ProcessResult<ResponseString>(code, detail);
            }
            catch (Exception ex)
            {
                return ProcessResult<ResponseString>(StatusCode.Aborted, ex.Message);
            }
        }
        
        /// <summary>
        /// Checks interview eligibility through the Enumerator client. It follows the same
        /// validate, call and ProcessResult path as the other unary methods, with
        /// EligibleForInterviewRequest as the required message type.
        /// </summary>
        public async Task<TResult> IsEligibleForInterviewAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null) where TResult : IResponse, new()
        {
            var enumeratorClient = GetEnumeratorClient(url);
            var metadata = GetMetadata(authProvider?.Token == null ? "" : authProvider?.Token);

            var callOptions = SetCallOptions(request, cancellationToken, metadata);

            try
            {

                var message = request.GetGrpcMessage();
                if (message is EligibleForInterviewRequest postData)
                {
                    Log.Info(url + " - " + message.GetType().Name);
                    var response = await enumeratorClient.IsEligibleAsync(postData, callOptions);
                    var respData = response.ToString();
                    Log.Info(respData);
                    return ProcessResult<TResult>(StatusCode.OK, respData);

                }
                else
                {
                    throw new ArgumentException(
                        $"Data type is wrong {message.GetType()}. should be {typeof(EligibleForInterviewRequest)} type ");
                }

            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                return ProcessResult<TResult>(code, detail);
            }
            catch (Exception ex)
            {
                return ProcessResult<TResult>(StatusCode.Aborted, ex.Message);
            }




        }

        /// <summary>
        /// Fetches projects through the Enumerator client; the request's message must be a
        /// GetProjectsRequest.
        /// </summary>
        public async Task<TResult> GetProjectsAsync<TResult>(string url, Request<TResult> request, IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null) where TResult : IResponse, new()
        {
            var enumeratorClient = GetEnumeratorClient(url);
            var metadata = GetMetadata(authProvider?.Token ==null ?"":authProvider?.Token );
            var callOptions = SetCallOptions(request, cancellationToken, metadata);

            try
            {

                var message = request.GetGrpcMessage();
                if (message is GetProjectsRequest postData)
                {
                    Log.Info(url + " - " + message.GetType().Name);
                    var response = await enumeratorClient.GetProjectsAsync(postData, callOptions);
                    var respData = response.ToString();
                    Log.Info(respData);
                    return ProcessResult<TResult>(StatusCode.OK, respData);

                }
                else
                {
                    throw new ArgumentException(
                        $"Data type is wrong {message.GetType()}. should be {typeof(GetProjectsRequest)} type ");
                }

            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                return ProcessResult<TResult>(code, detail);
            }
            catch (Exception ex)
            {
                return ProcessResult<TResult>(StatusCode.Aborted, ex.Message);
            }



        }

        /// <summary>
        /// Fetches a sample through the Enumerator client; the request's message must be a
        /// FetchFetchSampleRequest.
        /// </summary>
        public async Task<TResult> FetchSampleAsync<TResult>(string url, Request<TResult> request, IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null) where TResult : IResponse, new()
        {
            var enumeratorClient = GetEnumeratorClient(url);
            var metadata = GetMetadata(authProvider?.Token ==null ?"":authProvider?.Token );
            var callOptions = SetCallOptions(request, cancellationToken, metadata);

            try
            {

                var message = request.GetGrpcMessage();
                if (message is FetchFetchSampleRequest postData)
                {
                    Log.Info(url + " - " + message.GetType().Name);
                    var response = await enumeratorClient.FetchSampleAsync(postData, callOptions);
                    var respData = response.ToString();
                    Log.Info(respData);
                    return ProcessResult<TResult>(StatusCode.OK, respData);

                }
                else
                {
                    throw new ArgumentException(
                        $"Data type is wrong {message.GetType()}. should be {typeof(FetchFetchSampleRequest)} type ");
                }

            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                return ProcessResult<TResult>(code, detail);
            }
            catch (Exception ex)
            {
                return ProcessResult<TResult>(StatusCode.Aborted, ex.Message);
            }



        }
        /// <summary>
        /// Fetches enumerator surveys; unlike most methods here, an RPC failure attaches the
        /// RpcException to the result's NetworkEx so callers can inspect it.
        /// </summary>
        public async Task<TResult> GetEnumeratorSurveysAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null) where TResult : IResponse, new()
        {
            var enumeratorClient = GetEnumeratorClient(url);
            var metadata = GetMetadata(authProvider?.Token == null ? "" : authProvider?.Token);
            var callOptions = SetCallOptions(request, cancellationToken, metadata);

            try
            {
                var message = request.GetGrpcMessage();
                if (message is EnumeratorSurveysRequest postData)
                {
                    Log.Info(url + " - " + message.GetType().Name);
                    var response = await enumeratorClient.EnumeratorSurveysAsync(postData, callOptions);
                    var respData = response.ToString();
                    Log.Info(respData);
                    return ProcessResult<TResult>(StatusCode.OK, respData);

                }
                else
                {
                    throw new ArgumentException(
                        $"Data type is wrong {message.GetType()}. should be {typeof(EnumeratorSurveysRequest)} type ");
                }
            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                return ProcessResult<TResult>(code, detail, false, rpcEx);
            }
            catch (Exception ex)
            {
                return ProcessResult<TResult>(StatusCode.Aborted, ex.Message);
            }



        }
        /// <summary>
        /// Looks up a mobile number; both failure paths pass the caught exception as networkEx, so
        /// the result always carries it when the call fails.
        /// </summary>
        public async Task<TResult> LookupMobileNumberAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null) where TResult : IResponse, new()
        {
            var enumeratorClient = GetEnumeratorClient(url);
            var metadata = GetMetadata(authProvider?.Token ==null ?"":authProvider?.Token );
            var callOptions = SetCallOptions(request, cancellationToken, metadata);

            try
            {

                var message = request.GetGrpcMessage();
                if (message is EnumeratorLookupmobileRequest postData)
                {
                    Log.Info(url + " - " + message.GetType().Name);
                    var response =  await enumeratorClient.LookupmobileAsync(postData, callOptions);
                    var respData = response.ToString();
                    Log.Info(respData);
                    return ProcessResult<TResult>(StatusCode.OK, respData);

                }
                else
                {
                    throw new ArgumentException(
                        $"Data type is wrong {message.GetType()}. should be {typeof(EnumeratorLookupmobileRequest)} type ");
                }

            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                return ProcessResult<TResult>(code, detail, false, rpcEx);
            }
            catch (Exception ex)
            {
                return ProcessResult<TResult>(StatusCode.Aborted, ex.Message, false, ex);
            }



        }

        /// <summary>
        /// Returns the raw reply text instead of a typed result, and returns null on any failure
        /// after logging it, so callers must treat null as failure.
        /// </summary>
        public async Task<string> SaveCallsInfoAsync(string url, string postData, string token, CancellationToken? cancellationToken = null)
        {
            var enumeratorClient = GetEnumeratorClient(url);
            var metadata = GetMetadata(token);
            // With timeoutMilliseconds 0, SetCallOptions adds no timeout, so only the caller's
            // token, if given, can cancel this call.
            var fakeRequestObj = new Request<Response>(
                type: RequestType.POST,
                path: url,
                timeoutMilliseconds: 0
            );
            var callOptions = SetCallOptions(fakeRequestObj, cancellationToken, metadata);

            try
            {
                var request = new CallsInfoRequest();
                Log.Info(url + " - " + request.GetType().Name);
                // Struct parsing needs a JSON object at the top level; malformed JSON or a
                // non-object throws, and the general catch logs it and returns null.
                request.PostData = Struct.Parser.ParseJson(postData);
                var response = await enumeratorClient.SaveCallsInfoAsync(request, callOptions);
                var respData = response.ToString();
                Log.Info(respData);
                return respData;
            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                Log.Error($"Failed to save callsinfo {code}. {detail}");
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save callsinfo  " + ex.Message);
                return null;
            }
        }
        
        // Case Logs
        public async Task<TResult> GetCaseLogsAsync<TResult>(string url, Request<TResult> request, 
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null) where TResult : IResponse, new()
        {
            // Fetches case logs through the CaseLog client; the request's message must be a
            // CaseLogsRequest, and failures use the shared ProcessResult mapping.
            var caseLogClient = GetCaselogClient(url);
            var metadata = GetMetadata(authProvider?.Token == null ? "" : authProvider?.Token);
            var callOptions = SetCallOptions(request, cancellationToken, metadata);

            try
            {

                var message = request.GetGrpcMessage();
                if (message is CaseLogsRequest postData)
                {
                    Log.Info(url + " - " + message.GetType().Name);

                    var response = await caseLogClient.GetCaseLogsAsync(postData, callOptions);

                    var respData = response.ToString();
                    Log.Info(respData);
                    return ProcessResult<TResult>(StatusCode.OK, respData);
                }
                else
                {
                    throw new ArgumentException(
                        $"Data type is wrong {message.GetType()}. should be {typeof(CaseLogsRequest)} type ");
                }
            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                return ProcessResult<TResult>(code, detail);
            }
            catch (Exception ex)
            {
                return ProcessResult<TResult>(StatusCode.Aborted, ex.Message);
            }
        }

        /// <summary>
        /// Fetches quota results through the Quota client; the reply is not logged here, only
        /// passed to ProcessResult.
        /// </summary>
        public async Task<TResult> GetQuotaResults<TResult>(string url, Request<TResult> request, IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null) where TResult : IResponse, new()
        {
            var quotaClient = GetQuotaClient(url);
            var metadata = GetMetadata(authProvider?.Token == null ? "" : authProvider?.Token);
            var callOptions = SetCallOptions(request, cancellationToken, metadata);

            try
            {
                var message = request.GetGrpcMessage();
                if (message is GetQuotaResultsRequest postData)
                {
                    Log.Info(url + " - " + message.GetType().Name);

                    var response = await quotaClient.QuotaResultsAsync(postData, callOptions);

                    var respData = response.ToString();
                    return ProcessResult<TResult>(StatusCode.OK, respData);
                    
                }
                else
                {
                    throw new ArgumentException(
                        $"Data type is wrong {message.GetType()}. should be {typeof(GetQuotaResultsRequest)} type ");
                }
                
            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                return ProcessResult<TResult>(code, detail);
            }
            catch (Exception ex)
            {
                return ProcessResult<TResult>(StatusCode.Aborted, ex.Message);
            }
        }

        /// <summary>
        /// Fetches localizations through the Config client; the request's message must be a
        /// LocalizationsModelRequest.
        /// </summary>
        public async Task<TResult> GetFamilyLocalizationsAsync<TResult>(string url, Request<TResult> request,
            IAuthenticationProvider authProvider, CancellationToken? cancellationToken = null) where TResult : IResponse, new()
        {
            Log.Info(url);
            var quotaClient = GetConfigClient(url);
            var metadata = GetMetadata(authProvider?.Token == null ? "" : authProvider?.Token);
            var callOptions = SetCallOptions(request, cancellationToken, metadata);

            try
            {
                var message = request.GetGrpcMessage();
                if (message is LocalizationsModelRequest postData)
                {
                    Log.Info(url + " - " + message.GetType().Name);

                    var response = await quotaClient.GetFamilyLocalizationsAsync(postData, callOptions);
                    var respData = response.ToString();
                    return ProcessResult<TResult>(StatusCode.OK, respData);
                }
                else
                {
                    throw new ArgumentException(
                        $"Data type is wrong {message.GetType()}. should be {typeof(LocalizationsModelRequest)} type ");
                }
            }
            catch (RpcException rpcEx)
            {
                StatusCode code = rpcEx.StatusCode;
                string detail = rpcEx.Status.Detail;
                return ProcessResult<TResult>(code, detail);
            }
            catch (Exception ex)
            {
                return ProcessResult<TResult>(StatusCode.Aborted, ex.Message);
            }
        }

        /// <summary>
        /// Builds the headers used by every call. The token is sent unchanged as Authorization,
        /// with no scheme prefix added, and null becomes an empty string.
        /// </summary>
        public static Metadata GetMetadata(string token)
        {
            var metadata = new Metadata();
            metadata.Add("Authorization", token ?? "");
            metadata.Add("accept-encoding", "gzip, deflate");
            // Grpc.Net.Client reads this header to pick the request compression, which requires
            // the gzip provider that GetGrpcChannel registers on each channel.
            metadata.Add("grpc-internal-encoding-request", "gzip");
            return metadata;
        }

     
        /// <param name="statusCode">The statusCode, this is a RPC status code</param>
        /// <param name="respData">The respData, this should be a raw stringified json payload</param>
        public static TResult ProcessResult<TResult>(StatusCode statusCode, string respData, bool writeFile = false,
            Exception networkEx = null, IProgressUpdate progressChanged = null) where TResult : IResponse, new()
        {
            // The flag only logs a NotImplemented message; it does not change the result.
            if (writeFile) {
                Log.NotImplemented(@"The writeFile flag of GrpcService isn't doing anything right now, you'll need to implement this.");
            }

            // Only the mapped HTTP-style code decides success below: 200–299 counts as success,
            // and any other value is a failure.
            var httpCode = statusCode.ToHttpCode();
            
            // A failure result carries just the code and optional exception; respData, which holds
            // the error detail on failure paths, is not stored.
            if (httpCode < 200 || httpCode > 299)
            {
                var failedResp = new TResult
                {
                    HttpCode = httpCode,
                    NetworkEx = networkEx,
                };
                
                if (progressChanged != null) {
                    progressChanged.UpdateProgressStatus(ProgressChangedStatus.PostDownloadError);
                }
                return failedResp;
            }

            var resp = new TResult
            {
                HttpCode = httpCode,
                NetworkEx = networkEx,
            };

            // A self-parsing response takes priority over JSON deserialization and gets the raw
            // text; if it reports false, progress is set to error and an exception is thrown
            // instead of returning.
            if (resp is IResponseSelfParse respSelfParse)
            {
                if (respSelfParse.ParseResponse(httpCode, respData))
                {
                    if (progressChanged != null) {
                        progressChanged.UpdateProgressStatus(ProgressChangedStatus.PostDownloadSuccess);
                    }
                    return resp;
                }
                else
                {
                    if (progressChanged != null)
                    {
                        progressChanged.UpdateProgressStatus(ProgressChangedStatus.PostDownloadError);
                    }

                    throw new SelfParseExceptionFailedToParse($"Failed to parse {resp.GetType().Name}");
                }
            }

            if (resp is IResponse)
            {
                // A non-blank payload replaces the pre-built instance with one deserialized from
                // JSON. IsGrpc, HttpCode and NetworkEx are then set again, so values in the JSON
                // for those members are overwritten.
                if (!string.IsNullOrWhiteSpace(respData))
                {
                    resp = JsonSerializer.Deserialize<TResult>(respData);
                    resp.IsGrpc = true;
                    resp.HttpCode = httpCode;
                    resp.NetworkEx = networkEx;
                }
                else
                {
                    // A blank payload on a success status is downgraded to the code mapped from
                    // Unknown, yet progress below still reports PostDownloadSuccess.
                    resp.HttpCode = StatusCode.Unknown.ToHttpCode();
                }

                if (progressChanged != null) {
                    progressChanged.UpdateProgressStatus(ProgressChangedStatus.PostDownloadSuccess);
                }
                return resp;
            }

            if (progressChanged != null) {
                progressChanged.UpdateProgressStatus(ProgressChangedStatus.PostDownloadSuccess);
            }

            throw new ArgumentException($"{resp.GetType().Name} does not extend IResponse");
        }

        /// <summary>
        /// Builds a new client on each call; the underlying channel comes from the shared per-URL
        /// cache, so repeated calls to one URL reuse one connection setup.
        /// </summary>
        public QuaviVio.MobileWeb.gRPCService.Enumerator.EnumeratorClient GetEnumeratorClient(string url)
        {
            return new QuaviVio.MobileWeb.gRPCService.Enumerator.EnumeratorClient(GetGrpcChannel(url));
        }
        
        public QuaviVio.MobileWeb.gRPCService.CaseLog.CaseLogClient GetCaselogClient(string url)
        {
            return new QuaviVio.MobileWeb.gRPCService.CaseLog.CaseLogClient(GetGrpcChannel(url));
        }
        
        public QuaviVio.MobileWeb.gRPCService.Quota.QuotaClient GetQuotaClient(string url)
        {
            return new QuaviVio.MobileWeb.gRPCService.Quota.QuotaClient(GetGrpcChannel(url));
        }
        
        public QuaviVio.MobileWeb.gRPCService.Config.ConfigClient GetConfigClient(string url)
        {
            return new QuaviVio.MobileWeb.gRPCService.Config.ConfigClient(GetGrpcChannel(url));
        }

        public QuaviVio.MobileWeb.gRPCService.QuaviVio.QuaviVioClient GetQuaviVioClient(string url)
        {
            return new QuaviVio.MobileWeb.gRPCService.QuaviVio.QuaviVioClient(GetGrpcChannel(url));
        }

        public QuaviVio.MobileWeb.gRPCService.CouchDb.CouchDbClient GetCouchDbClient(string url)
        {
            return new QuaviVio.MobileWeb.gRPCService.CouchDb.CouchDbClient(GetGrpcChannel(url));
        }

        /// <summary>
        /// Returns the cached channel for the URL if present; otherwise it creates one with this
        /// instance's handler, stores it and returns it.
        /// </summary>
        public GrpcChannel GetGrpcChannel(string url)
        {
            if(_grpcChannels.ContainsKey(url))
                return _grpcChannels[url];
            
            // Int32.MaxValue for both limits lifts the message size caps, since large replies and
            // uploads pass through these channels; gzip at Optimal is the provider the gzip
            // request header refers to.
            var opt = new GrpcChannelOptions()
            {
                MaxReceiveMessageSize = Int32.MaxValue,
                MaxSendMessageSize = Int32.MaxValue,
                CompressionProviders = new List<ICompressionProvider>()
                {
                    new GzipCompressionProvider(System.IO.Compression.CompressionLevel.Optimal)
                },
                HttpHandler = _grpcMsgHandler,
            };
            var channel = GrpcChannel.ForAddress(url, opt);
            _grpcChannels[url] = channel;
            return channel;
        }

        /// <summary>
        /// Turns the request's timeout into cancellation rather than a gRPC deadline, so expiry
        /// surfaces as an RpcException with a Cancelled status and goes through the RPC catch
        /// blocks.
        /// </summary>
        public static CallOptions SetCallOptions<TResult>(Request<TResult> request, CancellationToken? cancellationToken, Metadata metadata) where TResult : IResponse, new()
        {
            CancellationToken? cancellationTokenToUse = null;
            // Zero or negative timeouts skip the timer and pass the caller's token through
            // unchanged, which may be null, meaning the call is not cancelled by this code.
            if (request.TimeoutMilliseconds > 0)
            {
                // The timer starts here, when the options are built, so it also counts any time
                // spent before the RPC is issued.
                var tSpan = TimeSpan.FromMilliseconds((double) request.TimeoutMilliseconds);

                // Can't use the providedToken without doing some work
                if (cancellationToken.HasValue)
                {
                    var tokenWithTimeout = new CancellationTokenSource(tSpan).Token;
                    // The linked token fires when either source does. For example, with a 5000 ms
                    // timeout and a caller token, the call is cancelled at 5 seconds or at the
                    // caller's cancel, whichever comes first.
                    var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken.Value, tokenWithTimeout);
                    cancellationTokenToUse = cts.Token;
                }
                else
                {
                    cancellationTokenToUse = new CancellationTokenSource(tSpan).Token;
                }
            }
            else
            {
                cancellationTokenToUse = cancellationToken;
            }

            var callOptions = new CallOptions().WithHeaders(metadata);
            
            // The cancellation token is only set when one exists, so calls without a timeout or
            // caller token carry only the headers.
            if (cancellationTokenToUse.HasValue)
            {
                callOptions = callOptions.WithCancellationToken(cancellationTokenToUse.Value);
            }

            return callOptions;
        }
    }
}
