/*
 * Implements e-mail login for IAuthenticationMethod. Authenticate checks the key dictionary and
 * hands a RequestLogin.RequestData to LoginAsync. LoginAsync sends it through the IRestService,
 * using the endpoint and auth provider from INetworkSettings, and maps the reply onto an
 * AuthenticationResponseCode. IsRegistered runs a separate enumerator-id check on the e-mail
 * alone. The side-door subclass reuses LoginAsync with extra data by overriding Authenticate and
 * GetAllKeys.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.AuthenticationEmail.Network;

namespace GarmeRia.Package.AuthenticationEmail
{
    /// <summary>
    /// Logs an interviewer in with e-mail and password (<see cref="RequestLogin"/>); the caller
    /// stores the token and user id of a successful answer.
    /// </summary>
    public class AuthenticationMethodEmail : IAuthenticationMethod
    {
        /// <summary>
        /// Dictionary keys the caller must supply; GetAllKeys returns exactly these so callers know
        /// which values to collect.
        /// </summary>
        public const string EmailKey = "email";
        public const string PasswordKey = "password";

        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;

        public AuthenticationMethodEmail(IRestService restService, INetworkSettings networkSettings)
        {
            // Both dependencies are required at construction, so every later request can use them
            // without checking for null.
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
        }

        /// <summary>
        /// The token as the app stores and sends it: the server's session token with the Bearer
        /// scheme.
        /// </summary>
        public static string ConvertServerTokenToClientToken(string serverToken)
        {
            // For a server token abc123 the result is the AUTH_TOKEN_BEARER constant, a space,
            // then abc123. A null server token leaves just the constant and a trailing space.
            return GarmeRiaAuthHeaderValidator.AUTH_TOKEN_BEARER + " " + serverToken;
        }

        /// <summary>
        /// Needs <see cref="EmailKey"/> and <see cref="PasswordKey"/>; a missing key gives MalFormed.
        /// </summary>
        public virtual Task<AuthenticationResponse> Authenticate(Dictionary<string, string> keys, CancellationToken? cancelToken = null)
        {
            // Both keys are checked before any request is built, so a missing key returns at once
            // without a network call.
            if (!this.CheckForKey(keys, EmailKey) || !this.CheckForKey(keys, PasswordKey))
            {
                return Task.FromResult(new AuthenticationResponse { ResponseCode = AuthenticationResponseCode.MalFormed });
            }

            return LoginAsync(new RequestLogin.RequestData { Email = keys[EmailKey], Password = keys[PasswordKey] }, cancelToken);
        }

        /// <summary>
        /// Registered means the e-mail check finds the user.
        /// </summary>
        public async Task<RegisteredResponse> IsRegistered(Dictionary<string, string> keys)
        {
            if (!this.CheckForKey(keys, EmailKey))
            {
                // A missing e-mail gives Error_Unknown rather than a network code, so callers can
                // tell bad input apart from a failed request.
                return new RegisteredResponse { IsRegisteredResponse = IsRegisteredResponse.Error_Unknown };
            }

            var response = await new RequestEnumeratorIdCheck(keys[EmailKey])
                .DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
            // Any failed check, whether from a lost connection or from an error status, is
            // reported as Error_NoNetworkError.
            if (!response.IsSuccess())
            {
                return new RegisteredResponse { IsRegisteredResponse = IsRegisteredResponse.Error_NoNetworkError };
            }

            // A successful request alone does not mean registered: only a reply Code equal to
            // UserFound gives Registered, and any other code gives NotRegistered.
            return new RegisteredResponse
            {
                IsRegisteredResponse = response.Code == (int)RequestEnumeratorIdCodes.UserFound
                    ? IsRegisteredResponse.Registered
                    : IsRegisteredResponse.NotRegistered
            };
        }

        public virtual IEnumerable<string> GetAllKeys()
        {
            return new[] { EmailKey, PasswordKey };
        }

        /// <summary>
        /// Sends the login and turns the answer into a response code: 401 and 403 are AuthFailure,
        /// no answer is a network code, any other failure Unknown.
        /// </summary>
        protected async Task<AuthenticationResponse> LoginAsync(RequestLogin.RequestData data, CancellationToken? cancelToken)
        {
            // hideData is set for this call because its body carries the password.
            var response = await new RequestLogin().DoRequestAsync(data, _restService, _networkSettings.ApiEndpoint,
                _networkSettings.AuthProvider, cancelToken: cancelToken, hideData: true);
            // HttpCode and NetworkEx are copied in every branch, so callers can always inspect the
            // raw outcome.
            var result = new AuthenticationResponse { HttpCode = response.HttpCode, NetworkEx = response.NetworkEx };
            // The branches are tried in order, so an exception outranks the status: a response
            // carrying both a NetworkEx and a 401 reports the network code, not AuthFailure.
            if (response.IsSuccess())
            {
                result.ResponseCode = AuthenticationResponseCode.Success;
                result.Token = ConvertServerTokenToClientToken(response.SessionToken);
                result.UserId = response.UserId;
            }
            else if (response.NetworkEx is UriFormatException)
            {
                // A malformed endpoint address surfaces as UriFormatException, and its message is
                // kept for display.
                result.ResponseCode = AuthenticationResponseCode.AuthenticationUriError;
                result.ErrorMessage = response.NetworkEx.Message;
            }
            else if (response.NetworkEx is SocketException || response.NetworkEx?.InnerException is SocketException)
            {
                // A SocketException is matched directly or one wrapping level down as
                // InnerException. Deeper nesting falls through to NetworkNotAvailable.
                result.ResponseCode = AuthenticationResponseCode.SocketException;
            }
            else if (response.NetworkEx != null)
            {
                // Any other exception means no reply was read, so it is reported as
                // NetworkNotAvailable.
                result.ResponseCode = AuthenticationResponseCode.NetworkNotAvailable;
            }
            else if (response.HttpCode == 401 || response.HttpCode == 403)
            {
                // This branch is reached only when there is no exception, so a 401 or 403 here is
                // the server's own answer to the credentials.
                result.ResponseCode = AuthenticationResponseCode.AuthFailure;
            }
            else
            {
                // Every remaining failure, such as a 500 with no exception, ends up as Unknown.
                result.ResponseCode = AuthenticationResponseCode.Unknown;
            }

            return result;
        }
    }
}
