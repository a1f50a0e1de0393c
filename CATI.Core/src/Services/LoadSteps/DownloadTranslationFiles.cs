/*
 * Refreshes translation data from the server when the active translator is a
 * TranslatorFamilyLocalizations and the device is online. A successful refresh clears
 * QuickTranslate's stored translations so the cached strings are not reused after new data
 * arrives. Any other translator type, no connection, a failed response or an exception leaves the
 * current translations in place. The step returns true in every case, so a translation refresh
 * never stops loading.
 */
using System;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Translator;
using GarmeRia.Package.TranslatorFamilyLocalizations.Services;
using CATI.Core.UI.Components;

namespace CATI.Core.Services.LoadSteps
{
    public class DownloadTranslationFiles : LoadStep
    {
        private readonly IInversionOfControl _ioc;

        public DownloadTranslationFiles(CatiApp app, IInversionOfControl ioc) : base(app)
        {
            // A null container fails here, at construction, rather than later during loading.
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
        }

        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingLanguages;
            if (CatiApp.Config.Debug)
            {
                msg = msg + " (DownloadTranslationFiles)";
            }

            return msg;
        }

        public override async Task<bool> LoadAsync()
        {
            try
            {
                //if the translator is of type  TranslatorFamilyLocalizations then attempt to retrieve updated information
                if (Translate.TranslateObject is TranslatorFamilyLocalizations translator)
                {
                    var networkService = _ioc.Get<NetworkService>();
                    if (networkService.HasInternet)
                    {
                        // The gRPC and REST services and the settings are resolved only once a
                        // connection is confirmed, since only the request needs them.
                        var grpcService = _ioc.Get<IGrpcService>();
                        var restService = _ioc.Get<IRestService>();
                        var networkSettings = _ioc.Get<INetworkSettings>();
                        var response = await translator.RequestUpdatedDataAsync(restService, grpcService, networkSettings);

                        if (response.IsSuccess())
                        {
                            QuickTranslate.ClearStoredTranslations();
                        }
                        else
                        {
                            // On failure the stored translations are kept, so existing strings
                            // stay in use.
                            Log.Warning("Unable to update translation information");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step DownloadTranslationFiles", e);
            }

            return true;
        }
    }
}
