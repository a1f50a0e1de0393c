/*
 * Holds what a request needs before it is sent: type, relative path, optional timeout and query
 * parameters. GetUri builds the full URI from them. Any query text already in the path is kept,
 * and each stored parameter is then appended URL-encoded. Repeated values for one key are packed
 * into one stored string that GetUri splits apart again.
 */
using Google.Protobuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace GarmeRia.Network.Common.Models
{
    public class Request<TResult>
    {
        string _path;

        public RequestType Type { get; }
        public int TimeoutMilliseconds { get; }

        /// <summary>
        /// Virtual so subclasses can compute the path; GetUri reads this property, so an override
        /// wins over the constructor's value.
        /// </summary>
        public virtual string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        Dictionary<string, object> _params = new Dictionary<string, object>();

        public Request(RequestType type, string path, int timeoutMilliseconds = 0)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new System.ArgumentException("Request constructor requires a value to be entered for path");
            }

            Type = type;

            Path = path;
            TimeoutMilliseconds = timeoutMilliseconds;
        }

        /// <summary>
        /// Uses Dictionary.Add, so a duplicate key in the array throws ArgumentException, unlike
        /// AddParameter.
        /// </summary>
        public Request(RequestType type, string path, Tuple<string, object>[] parameters, int timeoutMilliseconds = 0) : this(type, path, timeoutMilliseconds)
        {
            foreach (var item in parameters)
            {
                _params.Add(item.Item1, item.Item2);
            }
        }

        public void AddParameter(string key, object[] values)
        {
            foreach (var value in values)
            {
                AddParameter(key, value);
            }
        }

        /// <summary>
        /// A second value for an existing key is folded into the stored string. Adding "a" and then
        /// "b" under "tag" stores "a&amp;tag=b", which GetUri splits back into tag=a&amp;tag=b. A
        /// null or empty stored value is simply replaced.
        /// </summary>
        public void AddParameter(string key, object value)
        {
            if (_params.ContainsKey(key))
            {
                if (!string.IsNullOrEmpty(_params[key]?.ToString()))
                    _params[key] = _params[key]?.ToString() + $"&{key}={value}";
                else
                    _params[key] = value;
            }
            else
                _params[key] = value;
        }

        public object GetParameter(string key)
        {
            if (_params.ContainsKey(key))
                return _params[key];
            else
                return null;

        }

        protected Dictionary<string, object> GetParameters()
        {
            return _params;
        }

        public void RemoveParameter(string key)
        {
            if (_params.ContainsKey(key))
                _params.Remove(key);
        }

        public virtual string GetUri(string endpoint)
        {
            UriBuilder b = new UriBuilder(endpoint);

            // For a path of "items?sort=asc", "sort=asc" is kept and the stored parameters follow
            // it.
            var parameterStr = Path.Contains("?") ? Path.Split('?').LastOrDefault().Trim() : string.Empty;

            var pars = GetParameters();

            foreach (var key in pars.Keys)
            {
                // Each value joined by AddParameter is encoded on its own, keeping the separators. A
                // null value yields an empty value.
                var value = string.Join("&" + key + "=", (pars[key]?.ToString() ?? string.Empty).Split(new[] { "&" + key + "=" }, StringSplitOptions.None).Select(v => HttpUtility.UrlEncode(v)));
                if (string.IsNullOrEmpty(parameterStr))
                {
                    parameterStr += key + "=" + value;
                }
                else
                {
                    parameterStr += "&" + key + "=" + value;
                }
            }

            // Only the part before '?' is combined onto the endpoint's path. With no parameters
            // the trailing '?' is trimmed off.
            return (GarmeRia.Network.Services.NetworkExtensions.GetFullPath(b, Path.Split('?').FirstOrDefault()) + "?" + parameterStr).Trim(new char[] { '?', ' ' }).Trim();
        }

        public virtual IMessage GetGrpcMessage()
        {
            throw new NotSupportedException($"{GetType().Name} does not provide a gRPC message.");
        }
    }
}
