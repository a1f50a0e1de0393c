/*
 * Checks the account status of the enumerator held by EnumeratorService against the server, and
 * records an inactive or blacklisted result on its EnumeratorInfo. LoadAsync resolves the services
 * and awaits RetrieveLastestAccountStatusAsync. That method returns early when there is no
 * enumerator or email, no connection, an unsuccessful response, or a code that
 * RequestEnumeratorIdCodes does not name. Only two codes change state, and no code sets either
 * flag back. Errors are logged, and the step returns true regardless.
 */
using System;
using System.Threading.Tasks;
using CATI.Core.Models;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Network.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.NewtonSoft;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.Package.Survey.Models;
using CATI.Core.UI.Components;

namespace CATI.Core.Services.LoadSteps
{
    public class DownloadUserConfiguration : LoadStep
    {
        private readonly IInversionOfControl _ioc;

        public DownloadUserConfiguration(CatiApp app, IInversionOfControl ioc) : base(app)
        {
            _ioc = ioc;
        }

        public override async Task<bool> LoadAsync()
        {
            try
            {
                var networkService = _ioc.Get<NetworkService>();
                var restService = _ioc.Get<IRestService>();
                var networkSettings = _ioc.Get<INetworkSettings>();
                var authenticationSettings = _ioc.Get<IAuthenticationSettings>();
                var enumeratorService = _ioc.Get<EnumeratorService>();
                var enumeratorProfileService = _ioc.Get<EnumeratorProfileConfigService>();

                // This line waits for the check to finish, so exceptions it throws are caught here.
                await RetrieveLastestAccountStatusAsync(networkService, enumeratorProfileService,
                        enumeratorService, restService, networkSettings, authenticationSettings);
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step DownloadUserConfiguration", e);
            }

            return true;
        }

        /// <summary>
        /// Mutates the EnumeratorInfo obtained from EnumeratorService; every early return leaves it
        /// exactly as it was.
        /// </summary>
        private async Task RetrieveLastestAccountStatusAsync(NetworkService networkService, EnumeratorProfileConfigService enumeratorProfileConfigService,
            EnumeratorService enumeratorService, IRestService restService, INetworkSettings networkSettings,
            IAuthenticationSettings authenticationSettings)
        {
            var enumeratorInfo = enumeratorService.EnumeratorInfo;
            // A null, empty or whitespace-only email counts as missing, so no request is sent.
            if (enumeratorInfo == null || string.IsNullOrWhiteSpace(enumeratorInfo.Email))
            {
                return;
            }

            // Logged only at Info level, since being offline is an expected state during loading.
            if (!networkService.HasInternet)
            {
                Log.Info($"There is no internet connection");
                return;
            }

            var request = new RequestEnumeratorIdCheck(enumeratorInfo.Email);
            var response =
                await restService.DoRequestAsync<ResponseEnumeratorIdCheck>(request, networkSettings.ApiEndpoint,
                    networkSettings.AuthProvider);
            // An unsuccessful response is logged at Info level and leaves the enumerator's flags
            // untouched.
            if (!response.IsSuccess())
            {
                Log.Info($"RequestEnumeratorIdCheck was not successful");
                return;
            }

            // Enum.IsDefined guards the cast below, so a numeric code the enum does not name is
            // logged with its value and skipped before the switch.
            if (!Enum.IsDefined(typeof(RequestEnumeratorIdCodes), response.Code))
            {
                Log.Info($"RequestEnumeratorIdCheck, RequestEnumeratorIdCodes not defined: {response.Code}");
                return;
            }

            switch ((RequestEnumeratorIdCodes)response.Code)
            {
                // These codes leave the enumerator untouched; in particular, a valid response does
                // not set IsActive back to true or clear IsBlacklisted.
                case RequestEnumeratorIdCodes.InSystemAndValid:
                case RequestEnumeratorIdCodes.InSystemAndCheckiFiltersAreValid:
                case RequestEnumeratorIdCodes.InSystemAndCheckIfEnumeratorTypeUpdated:
                case RequestEnumeratorIdCodes.Success:
                case RequestEnumeratorIdCodes.HasActiveSurvey:
                    break;
                case RequestEnumeratorIdCodes.InSystemAndInactive:
                    // For example, a response code of InSystemAndInactive turns IsActive false,
                    // while IsBlacklisted keeps its previous value.
                    enumeratorInfo.IsActive = false;
                    break;
                case RequestEnumeratorIdCodes.Blacklisted:
                    // Blacklisted sets only IsBlacklisted; IsActive is left as it was.
                    enumeratorInfo.IsBlacklisted = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shares LoadingAppData with other steps; the debug suffix identifies this one.
        /// </summary>
        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingAppData;
            if (CatiApp.Config.Debug)
            {
                msg = msg + " (DownloadUserConfiguration)";
            }

            return msg;
        }
    }
}
