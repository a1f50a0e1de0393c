/*
 * Runs three independent network fetches at the same time as one load step. The first gets the
 * update type for the current app version, the second refreshes the enumerator's IP data, and the
 * third saves the audio recording configuration to disk. LoadAsync resolves the services from the
 * container, starts the three tasks and awaits them together with Task.WhenAll. Each task checks
 * connectivity itself and catches and logs its own exceptions, so one failing or offline fetch
 * does not fault the others. The shared state written is CatiApp.Config.UpateType and the
 * record.config file in the app directory.
 */
using System;
using System.Threading.Tasks;
using GarmeRia.AudioRecording.Network;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Network.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.NewtonSoft;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Translator;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;

namespace CATI.Core.Services.LoadSteps
{
    public class DownloadAppConfigurations : LoadStep
    {
        /// <summary>
        /// Container from which every service is resolved inside LoadAsync rather than in the
        /// constructor.
        /// </summary>
        private readonly IInversionOfControl _ioc;

        public DownloadAppConfigurations(CatiApp app, IInversionOfControl ioc) : base(app)
        {
            _ioc = ioc;
        }

        public override async Task<bool> LoadAsync()
        {
            var fileSystem = _ioc.Get<IFileSystemMobile>();
            var restService = _ioc.Get<IRestService>();
            var networkSettings = _ioc.Get<INetworkSettings>();
            var networkService = _ioc.Get<NetworkService>();
            var authenticationSettings = _ioc.Get<IAuthenticationSettings>();
            var deviceInfo = _ioc.Get<IDeviceInfo>();
            var enumeratorService = _ioc.Get<EnumeratorService>();

            // Each method runs synchronously up to its first await while the array is built, so
            // the three requests are already under way, and overlapping, before WhenAll is
            // reached.
            var tasks = new[] {RetrieveLastestAppVersionAsync(networkService, deviceInfo, restService, networkSettings, authenticationSettings),
                UpdateIpInformationAsync(networkService, enumeratorService),
                GetRecordingConfigAsync(networkService, deviceInfo, restService, networkSettings, fileSystem)};
            // Each task wraps its whole body in try/catch, so WhenAll completes normally and the
            // step reaches the true below even when every fetch fails.
            await Task.WhenAll(tasks);

            return true;
        }

        /// <summary>
        /// Progress text shown while the step runs; when Config.Debug is set the class name is
        /// appended so the active step can be told apart from others sharing LoadingAppData.
        /// </summary>
        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingAppData;
            if (CatiApp.Config.Debug)
            {
                msg = msg + " (DownloadAppConfigurations)";
            }

            return msg;
        }

        /// <summary>
        /// Sends the app name, CatiApp.Config.AppVersion, the loaded culture and the device
        /// platform, and stores the returned update type on CatiApp.Config; with no connection it
        /// returns without logging.
        /// </summary>
        private async Task RetrieveLastestAppVersionAsync(NetworkService networkService, IDeviceInfo deviceInfo,
            IRestService restService, INetworkSettings networkSettings,
            IAuthenticationSettings authenticationSettings)
        {
            try
            {
                if (networkService.HasInternet)
                {
                    //request the lastest update information
                    var request = new GarmeRia.Network.Common.Network.RequestVersionCheck("cati",
                            CatiApp.Config.AppVersion,
                            Translate.GetLoadedCulture(),
                            deviceInfo.Platform);
                    var response =
                        await restService
                            .DoRequestAsync<GarmeRia.Network.Common.Network.ResponseVersionCheck>(request,
                                networkSettings.ApiEndpoint, networkSettings.AuthProvider);
                    if (response.IsSuccess())
                    {
                        Log.Info($"Version Update {response.UpdateType}");
                        // The integer from the response is cast directly to AppUpdateType, so
                        // whatever number the server sends becomes the stored value.
                        CatiApp.Config.UpateType = (AppUpdateType)response.UpdateType;
                    }
                    else
                    {
                        // A non-success response leaves the previously configured update type
                        // unchanged and only logs the HTTP code and network exception.
                        Log.Warning($"{response.HttpCode}: {response.NetworkEx}");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step DownloadAppConfigurations:RetrieveLastestAppVersionAsync", e);
            }
        }
        /// <summary>
        /// Delegates to EnumeratorService.UpdateIpDataAsync; unlike the other two fetches, it logs
        /// a warning when there is no connection, and a false result is only logged.
        /// </summary>
        private async Task UpdateIpInformationAsync(NetworkService networkService, EnumeratorService enumeratorService)
        {
            try
            {
                
                if (networkService.HasInternet)
                {
                    var ipDataUpdate = await enumeratorService.UpdateIpDataAsync();
                    if (!ipDataUpdate)
                    {
                        Log.Warning("Updating the IpData failed");
                        return;
                    }
                }
                else
                {
                    Log.Warning("No Internet");
                }
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step DownloadAppConfigurations:UpdateIpInformationAsync", e);
            }
        }

        /// <summary>
        /// Requests the audio configuration for this device and, on success, writes it to the app
        /// directory as record.config.
        /// </summary>
        private async Task GetRecordingConfigAsync(NetworkService networkService, IDeviceInfo deviceInfo, 
            IRestService restService,
            INetworkSettings networkSettings,
            IFileSystemMobile fileSystem)
        {
            try
            {
                if (networkService.HasInternet)
                {
                    //request the lastest AudioConfig file
                    var request = new RequestAudioConfig(deviceInfo);
                    var response =
                        await restService
                            .DoRequestAsync<ResponseAudioConfig>(request,
                                networkSettings.ApiEndpoint, networkSettings.AuthProvider);

                    if (response.IsSuccess())
                    {
                        //write the file out
                        var fileDir = fileSystem.GetAppDirectory();
                        var fileName = "record.config";
                        // The entire response object is serialized rather than a single field, so
                        // the file holds every property ResponseAudioConfig serializes.
                        var json = JsonSerializer.SerializeToString(response);
                        var fullPath = await fileSystem.WriteFileAsync(fileDir, fileName, json);

                        // WriteFileAsync signals failure with a null or empty path; this is
                        // logged, and the step still completes without an error reaching
                        // LoadAsync.
                        if (string.IsNullOrEmpty(fullPath))
                        {
                            Log.Error($"Unable to write AudioConfig file to {fileDir} and {fileName}");
                            return;
                        }
                    }
                    else
                    {
                        Log.Warning($"Unable to get new AudioConfig file");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step DownloadAppConfigurations:GetRecordingConfigAsync", e);
            }
        }
    }
}
