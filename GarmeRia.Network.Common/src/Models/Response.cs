/*
 * Defines the shapes a response can take, all sharing the HTTP code, network exception and gRPC
 * flag from Response. Those three are JsonIgnore, so they never come from the body and are set in
 * code after deserializing. IsSuccess combines them: a code from 200 to 299 and no network
 * exception. Self-parsing responses receive the raw code and body and fill themselves in.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GarmeRia.Network.Common.Models
{
    public static class IResponseExtensions
    {
        public static bool IsSuccess(this IResponse response)
        {
            // Both checks are needed. A 200 with NetworkEx set fails, and so do the negative
            // NO_HTTP_STATUS and LOADED_FROM_HANDSET_CACHE codes.
            return response.HttpCode <= 299 && response.HttpCode >= 200 && response.NetworkEx == null;
        }
    }

    public class Response: IResponse
    {
        public const int NO_HTTP_STATUS = -1;
        public const int LOADED_FROM_HANDSET_CACHE = -2;

        [JsonIgnore]
        public int HttpCode { get; set; }

        [JsonIgnore]
        public Exception NetworkEx { get; set; }

        [JsonIgnore]
        public bool IsGrpc { get; set; }
    }

    public class ResponseBinary : Response
    {
        public byte[] Data { get; }

        public ResponseBinary(byte[] data)
        {
            Data = data;
        }
    }

    public class ResponseCount<T> :Response
    {
        public int TotalItems { get; set; }
        public List<T> Items { get; set; }
    }

    public class ResponseGeneric : Response
    {
        /// <summary>
        /// Failure codes are negative, counting down from -1, and success is 0.
        /// </summary>
        public const int CODE_FAILURE_LAST = -4;
        public const int CODE_FAILURE_EXCEPTION = -3;
        public const int CODE_FAILURE_INTERNET = -2;
        public const int CODE_FAILURE_UNKNOWN = -1;

        public const int CODE_SUCCESS = 0;

        public int Code { get; set; }
        public string Message { get; set; }
        public IList<NameValue> MetaData { get; set; }

    }

    public class NameValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ResponsePaged<T>:Response
    {
        public int CurrentPage { get; set; }
        public int TotalPages { get; set; }
        public int TotalItems { get; set; }
        public int ItemsPerPage { get; set; }
        public List<T> Items { get; set; }
    }

    public interface IResponseSelfParse : IResponse
    {
        bool ParseResponse(int httpCode, string body);
    }

    public abstract class ResponseSelfParse : Response, IResponseSelfParse
    {
        public abstract bool ParseResponse(int httpCode, string body);
    }

    public class SelfParseExceptionFailedToParse : Exception
    {
        public SelfParseExceptionFailedToParse() : base() { }

        public SelfParseExceptionFailedToParse(string msg) : base(msg) { }

        public SelfParseExceptionFailedToParse(string msg, Exception innerEx) : base(msg, innerEx) { }

        public SelfParseExceptionFailedToParse(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext streamingContext) : base(info, streamingContext) { }
        
    }

    public class ResponseString: Response
    {
        public string Data { get; set; }
    }
}
