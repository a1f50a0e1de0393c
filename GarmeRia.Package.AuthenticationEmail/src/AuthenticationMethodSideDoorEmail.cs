using System.Collections.Generic;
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
    /// Side-door login: support staff log in with their own e-mail and password on behalf of the
    /// interviewer named by <see cref="BackdoorEmail"/>, and get that interviewer's session.
    /// </summary>
    public class AuthenticationMethodSideDoorEmail : AuthenticationMethodEmail
    {
        public const string BackdoorEmail = "backdoorEmail";

        public AuthenticationMethodSideDoorEmail(IRestService restService, INetworkSettings networkSettings)
            : base(restService, networkSettings)
        {
        }

        /// <summary>
        /// Needs <see cref="AuthenticationMethodEmail.EmailKey"/>, <see cref="AuthenticationMethodEmail.PasswordKey"/>
        /// and <see cref="BackdoorEmail"/>; a missing key gives MalFormed.
        /// </summary>
        public override Task<AuthenticationResponse> Authenticate(Dictionary<string, string> keys, CancellationToken? cancelToken = null)
        {
            if (!this.CheckForKey(keys, EmailKey) || !this.CheckForKey(keys, PasswordKey) || !this.CheckForKey(keys, BackdoorEmail))
            {
                return Task.FromResult(new AuthenticationResponse { ResponseCode = AuthenticationResponseCode.MalFormed });
            }

            return LoginAsync(new RequestLogin.RequestData
            {
                Email = keys[EmailKey],
                Password = keys[PasswordKey],
                BackdoorEmail = keys[BackdoorEmail]
            }, cancelToken);
        }

        public override IEnumerable<string> GetAllKeys()
        {
            return new[] { EmailKey, PasswordKey, BackdoorEmail };
        }
    }
}
