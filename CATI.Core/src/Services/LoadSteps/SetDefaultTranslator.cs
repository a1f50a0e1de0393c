/*
 * Installs the container's ITranslator as the global translator and picks the startup language.
 * For a TranslatorFamilyLocalizations, it first points the translator at an embedded SQLite
 * database of default translations and loads it. If a culture is already loaded, that choice is
 * kept. Otherwise the device language is matched against the supported cultures: first the exact
 * culture, then the part before the hyphen, then English. Errors are logged, and the step still
 * returns true.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Translator;
using GarmeRia.Package.TranslatorFamilyLocalizations.Services;
using CATI.Core.UI.Components;

namespace CATI.Core.Services.LoadSteps
{
    public class SetDefaultTranslator : LoadStep
    {
        private readonly IInversionOfControl _ioc;

        public SetDefaultTranslator(CatiApp app, IInversionOfControl ioc) : base(app)
        {
            _ioc = ioc;
        }

        public override async Task<bool> LoadAsync()
        {
            try
            {
                var translator = _ioc.Get<ITranslator>();
                // Installed globally before any language is chosen, so the later culture check
                // queries this translator.
                Translate.SetTranslator(translator);


                //set the preloaded default information, which allows an app to load in a pre-tested state
                if (translator is TranslatorFamilyLocalizations)
                {
                    ((TranslatorFamilyLocalizations) translator)
                        .SetPreloadedDefault("CATI.Core.Resources.Embeded.DefaultTranslations.db",
                            TranslatorFamilyLocalizations.SourceFileType.BINARY_SQLITE);
                    //test that defaults are useable
                    var defaultUsable = await ((TranslatorFamilyLocalizations) translator).LoadAsync();
                    // A false result is only a warning; the language selection below still runs.
                    if (!defaultUsable)
                    {
                        Log.Warning($"Issue loading data for TranslatorFamilyLocalizations");
                    }
                }
                else
                {
                    Log.Error($"Tanslator of unknown type {translator.GetType()}");
                }

                // A language the user chose earlier (restored by LoadAsync) is kept; only when
                // none is stored does the device language decide.
                if (!string.IsNullOrEmpty(Translate.GetLoadedCulture()))
                {
                    return true;
                }

                //Set the language as the device setting if supported, if the device language is not
                //supported then make english the default
                IDeviceInfo deviceInfo = _ioc.Get<IDeviceInfo>();
                string deviceLang = deviceInfo.Language;
                string deviceLangStripped = null;
                // For example, "pt-BR" gives deviceLangStripped "pt". "de" has no hyphen, so the
                // stripped value stays null and only the exact match and the English fallback
                // apply.
                if (deviceLang.Contains("-"))
                {
                    deviceLangStripped = deviceLang.Substring(0, deviceLang.IndexOf("-")).Trim(); //only the base culture
                }

                Log.Info($"Device Lang: {deviceLang}");
                Log.Info($"Device Lang Stripped: {deviceLangStripped}");
                var supportedLangs = translator.GetSupportedLanguages();

                // string.Equals compares ordinally and case-sensitively, so "en-us" would not
                // match a supported culture of "en-US".
                if (supportedLangs.Any(l => l.Culture.Equals(deviceLang)))
                {
                    await translator.SetLanguageAsync(deviceLang);
                }
                else if (!string.IsNullOrEmpty(deviceLangStripped) &&
                         supportedLangs.Any(l => l.Culture.Equals(deviceLangStripped)))
                {
                    // Reached when the full culture is unsupported but its base language is;
                    // "fr-CA" falls back to "fr" if "fr" is listed.
                    await translator.SetLanguageAsync(deviceLangStripped);
                }
                else
                {
                    // Used when neither the full nor the base culture is listed, or when the
                    // device culture has no hyphen and is itself unsupported.
                    await translator.SetLanguageAsync("en");
                }
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step SetDefaultTranslator", e);
            }

            return true;
        }

        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingStarted;
            if (CatiApp.Config.Debug)
            {
                msg = msg + " (SetDefaultTranslator)";
            }

            return msg;
        }
    }
}
