/*
 * Applies runtime settings in a fixed order: the enumerator is loaded and CatiApp.Config is
 * replaced with saved debug settings. Then the API and gRPC endpoints are overridden from that
 * config, and translator data is loaded before the translator debug flags are set. The order
 * matters because the endpoint and flag checks read CatiApp.Config after LoadAppDebuggingValues
 * has replaced it. A missing translator or InterviewerAppService is logged and skipped. An
 * exception ends the remaining work early, but the step still returns true.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Translator;
using GarmeRia.Package.TranslatorFamilyLocalizations.Services;
using CATI.Core.UI.Components;

namespace CATI.Core.Services.LoadSteps
{
    /// <summary>
    /// Load step that loads the enumerator, applies saved debug settings, optional custom REST
    /// and gRPC endpoints and translator debug flags, then loads the translator data.
    /// </summary>
    public class SetAppDynamicVariables : LoadStep
    {
        private readonly IInversionOfControl _ioc;

        public SetAppDynamicVariables(CatiApp app, IInversionOfControl ioc) : base(app)
        {
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
        }

        public override async Task<bool> LoadAsync()
        {
            try
            {
                // initialize the preloaded objects after the whole app has been constructed
                EnumeratorService enumeratorService = (EnumeratorService) _ioc.TryGet(typeof(EnumeratorService));
                enumeratorService.Load();

                LoadAppDebuggingValues();

                // A null or empty CustomEndpoint keeps the registered endpoint; any other value
                // replaces ApiEndpoint, which the download steps then pass to every REST request.
                if (!string.IsNullOrEmpty(CatiApp.Config.CustomEndpoint))
                {
                    INetworkSettings networkSettings =
                        (INetworkSettings) _ioc.TryGet(typeof(INetworkSettings));
                    if (networkSettings != null)
                    {
                        networkSettings.ApiEndpoint = CatiApp.Config.CustomEndpoint;
                    }
                }

                // Checked separately from the REST endpoint, so either can be overridden on its
                // own.
                if (!string.IsNullOrEmpty(CatiApp.Config.CustomGrpcEndpoint))
                {
                    INetworkSettings networkSettings =
                        (INetworkSettings) _ioc.TryGet(typeof(INetworkSettings));
                    if (networkSettings != null)
                    {
                        networkSettings.gRPCEndpoint = CatiApp.Config.CustomGrpcEndpoint;
                    }
                }

                // Translator data is loaded before the debug flags are applied, and any failure
                // there is only logged inside the helper.
                await SetTranslatorDefaultsAsync();
                var flags = CatiApp.Config.TranslatorFlag?.ToArray();
                // A missing flag list becomes a one-element array holding the default
                // TranslateDebugFlag value, so SetDebuggingFlags never receives null.
                flags = flags ?? new TranslateDebugFlag[1];
                Translate.SetDebuggingFlags(flags);
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step SetAppDynamicVariables", e);
            }

            return true;
        }
        /// <summary>
        /// Replaces the whole CatiApp.Config object with the saved settings, so every later read of
        /// Config, in this step and in later steps, sees those values.
        /// </summary>
        private void LoadAppDebuggingValues()
        {
            InterviewerAppService httpsService = (InterviewerAppService)_ioc.TryGet(typeof(InterviewerAppService));
            if (httpsService == null)
            {
                Log.Error("Unable to load the saved debug settings because ioc is unable to get InterviewerAppService.");
                return;
            }

            CatiApp.Config = httpsService.GetCatiDebugSettings();
        }

        /// <summary>
        /// Loads data only for a TranslatorFamilyLocalizations; the bool that LoadAsync returns is
        /// not checked here, and any other translator type is only logged.
        /// </summary>
        private async Task SetTranslatorDefaultsAsync()
        {
            ITranslator translator = (ITranslator) _ioc.TryGet(typeof(ITranslator));
            if (translator == null)
            {
                Log.Error("Unable to get a translator object");
                return;
            }

            if (translator is TranslatorFamilyLocalizations)
            {
                await ((TranslatorFamilyLocalizations) translator)
                    .LoadAsync();
            }
            else
            {
                Log.Error("Epxected the ITranslator object to be of type TranslatorFamilyLocalizations");
            }
        }

        /// <summary>
        /// The debug suffix reads SetNonIocVariables rather than the class name, so that text is
        /// what appears when Config.Debug is set.
        /// </summary>
        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingStarted;
            if (CatiApp.Config.Debug)
            {
                msg = msg + " (SetNonIocVariables)";
            }

            return msg;
        }
    }
}
