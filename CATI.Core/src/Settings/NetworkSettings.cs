/*
 * Supplies network settings whose endpoints default to the class constants but can be reassigned.
 * The token and user id come from an Authentication object fetched lazily from the
 * inversion-of-control container.
 */
using System;
using GarmeRia.Core;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Authentication;

namespace CATI.Core.Settings
{
    public class NetworkSettings : INetworkSettings
    {
        public const string APP_ENDPOINT = "https://api.survey-mobile.example";
        public const string GRPC_ENDPOINT = "https://grpc.survey-mobile.example";

        private readonly IInversionOfControl _ioc;

        public string ApiEndpoint { get; set; } = APP_ENDPOINT;
        public string gRPCEndpoint { get; set; } = GRPC_ENDPOINT;

        public NetworkSettings(IInversionOfControl ioc)
        {
            _ioc = ioc;
        }

        public IAuthenticationProvider AuthProvider => Authentication;

        private Authentication _authentication;
        private Authentication Authentication
        {
            get
            {
                if (_authentication == null)
                {
                    // The result is cached on the first non-null read. If the container is null or
                    // the lookup yields null, the field stays null and the next read tries again.
                    // An object that is not an Authentication makes the cast throw.
                    _authentication = (Authentication)_ioc?.TryGet(typeof(Authentication));
                }
                return _authentication;
            }
        }

        public string ApplicationKey => "mobilecati";

        private string DefaultToken => "BASIC <DEFAULT_TOKEN>";
        public string Token
        {
            get
            {
                try
                {
                    // Falls back to the default token when there is no Authentication or its Token
                    // is null. Any exception, including one raised while resolving, is logged and
                    // also returns the default token.
                    return Authentication?.Token ?? DefaultToken;
                }
                catch (Exception e)
                {
                    Log.Error("Massive error getting the Authentication Class", e);
                    return DefaultToken;
                }
            }
        }

        /// <summary>
        /// Null whenever no Authentication could be resolved.
        /// </summary>
        public string UserId => Authentication?.UserId;
    }
}
