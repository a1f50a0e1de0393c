/*
 * Stands in for a network call: FakeRequest waits a set delay and then returns the response object
 * it was built with, without using the rest service, endpoint, token or data arguments. Which
 * overload completes depends on the request type given at construction. The overload without data
 * serves Get, the one with data serves Post, and every other type throws.
 */
using GarmeRia.Network.Common.Services;
using GarmeRia.Core;
using System;
using System.Threading.Tasks;

namespace GarmeRia.Network.Common.Models
{
    public class FakeRequest<TResult> : Request<TResult> where TResult : IResponse, new()
    {
        RequestType _type;
        int _delay;
        TResult _response;

        /// <summary>
        /// delayMs goes straight to Task.Delay, so 0 returns at once. The fixed path api/fake meets
        /// the base class's non-blank path check, and every construction writes an error to the
        /// log.
        /// </summary>
        public FakeRequest(RequestType type, TResult response, int delayMs = 1000) : base(type, "api/fake")
        {
            _type = type;
            _delay = delayMs;
            _response = response;
            Log.Error("Do not launch with a release version of FakeRequest");
        }

        public async Task<TResult> DoRequestAsync(IRestService restService, string endpoint, string token = "", bool skipValidation = false)
        {
            // Get is the only type this overload completes, and every call returns the same
            // response instance.
            switch (_type)
            {
                case RequestType.Get:
                    await Task.Delay(_delay);
                    return _response;
                case RequestType.Post:
                    throw new System.ArgumentException($"Type {RequestType.Post} not supported, request should include data.");
                case RequestType.PostRaw:
                    throw new System.ArgumentException($"Type {RequestType.PostRaw} not supported, not enought data.");
                default:
                    throw new System.NotSupportedException($"Type {_type} not implemented.");
            }
        }

        /// <summary>
        /// Mirror of the overload above: the data argument is ignored and only Post completes.
        /// </summary>
        async Task<TResult> DoRequestAsync<TData>(TData data, IRestService restService, string endpoint, string token = "", bool skipValidation = false)
        {
            switch (_type)
            {
                case RequestType.Post:
                    await Task.Delay(_delay);
                    return _response;
                case RequestType.Get:
                    throw new System.ArgumentException($"Type {RequestType.Get} not supported.  No location to put the data information.");
                case RequestType.PostRaw:
                    throw new System.ArgumentException($"Type {RequestType.PostRaw} not supported, not enought data.");
                default:
                    throw new System.NotSupportedException($"Type {_type} not implemented.");
            }
        }
    }
}
