using CATI.Core.Models;
using CATI.Core.UI.Components;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.Translator;
using System;
using System.Collections.Generic;

namespace CATI.Core
{
    public static class AppConsts
    {
        //App Constants
        public const string LOG_TAG = "GpCati";
        public const StoreEnum INSTALLED_STORE = StoreEnum.Weblink;

        /*
         * Remember to update:
         *  the iOS Info.plist
         *  the Android manifest
         */
        //Minor releases
        public static readonly string APP_VERSION_DISPLAY_CONST = "2.7.0.1";

        //Major releases, also need to update APP_VERSION when releasing
        //Never go back down, don't decrement on failure
        public const int APP_VERSION_CONST = 641;
        public const string APP_FRAMEWORK_STRING = "2.7"; //This is used to name the EOD file
        public const string APP_RELEASE_NUM = "0.1"; //This is a string since framework and release is appended to EOD file name (framework is needed since it includes inteviewer status)
        /// <summary>
        /// Holds the full display version string, not APP_RELEASE_NUM.
        /// </summary>
        public static readonly string APP_RELEASE_NUMBER = APP_VERSION_DISPLAY_CONST;
        public const string APP_RELEASE_NAME = "Fox";
        public const string APP_BRANCH_NAME = null;
        public const string APP_PATCH_NAME = "Apricot";

        /// <summary>
        /// AppConfig starts from this value and reports any other ReleaseDate as a debug override.
        /// </summary>
        public static DateTime? RELEASE_DATE_CONST = new DateTime(2024, 9, 17);
        /// <summary>
        /// As with RELEASE_DATE_CONST and APP_VERSION_CONST, AppConfig treats any other package
        /// name as a debug override, so changing this constant also changes what counts as
        /// overridden.
        /// </summary>
        public const string APP_PACKAGE_NAME = "com.example.interviewer";

        /*
         *
         * Flags
         *
         */
        public static readonly TranslateDebugFlag[] DEBUG_TRANSLATE_FLAGS_DEFAULT = { TranslateDebugFlag.None };
        public const bool DEBUG_MODE_DEFAULT = false;

        public const bool USE_ENUMERATOR_STATISTICS = false;
        public const bool DISABLE_EARNINGS = false;

        //Make main menu drop down so that there isn't a row at the bottom
        public const bool SCROLL_MAIN_NAV = false;

        public const string UPGRADE_APP_FROM_LINK = "https://www.survey-portal.example/about-us/frequently-asked-questions/#app";
        public const string SURVEY_NOT_SUPPORTED_LINK = "https://www.survey-portal.example/about-us/frequently-asked-questions/#app";

        /*
         *
         * Sync constants
         *
         */
        public const int FOREGROUND_UPLOAD_PERIOD_S = 60; //seconds
        /// <summary>
        /// 600 s is ten minutes between poll rechecks.
        /// </summary>
        public const int RECHECK_FOR_POLLS_PERIOD_S = 600; //seconds
        /// <summary>
        /// 3600 s is one hour between poll update reminders.
        /// </summary>
        public const int CHECK_POLL_UPDATE_REMINDER_PERIOD = 3600; //seconds
        public const int UPGRADE_REMINDER_PERIOD_S = 3600; //Needs to be an hour to stop the store from showing its update screen

        public const string DEFAULT_LANGUAGE = "en";
        public const string RECORDING_CONFIG_FILE_NAME = "record.config";
        //Repeat sync timer
        public const string KEY_NETWORK_SYNC_TIMER = "NetworkSyncTimer";

        /*
         * Sync Poll Settings
         *  These are the possible settings when sync is seleced.
         */
        public const bool SYNC_IN_BACKGROUND_DEFAULT = false;
        public const bool SYNC_IN_FOREGROUND_DEFAULT = true;
        public const bool SYNC_ON_POLL_COMPLETE_DEFAULT = false;

        public const string ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

        /*
         * LocalStorage encryption key used since WebView doesn't allow us to modify localstorage
         * for a particular web view (we want the privacy policy to have unencrypted local storage and not share those settings
         * with the app webview
         */
        public const string ENCRYPTION_LS = "ENCRYPTION_LS_PLACEHOLDER";

        /// <summary>
        /// Each option pairs the level's integer value with its enum name and a translated label,
        /// listed Beginner, Intermediate, Advanced.
        /// </summary>
        public static IList<KeyTranslation> ProficiencyOptions { get; } = new List<KeyTranslation>
        {
            new KeyTranslation((int)Proficiency.Beginner, Proficiency.Beginner.ToString(), QuickTranslate.SettingsLanguageProficiencyBeginner),
            new KeyTranslation((int)Proficiency.Intermediate, Proficiency.Intermediate.ToString(), QuickTranslate.SettingsLanguageProficiencyIntermediate),
            new KeyTranslation((int)Proficiency.Advanced, Proficiency.Advanced.ToString(), QuickTranslate.SettingsLanguageProficiencyAdvanced)
        };

        /// <summary>
        /// The web portal that serves the privacy policy and the NDA: the debug CustomEndpoint when it is
        /// set (a test server serves these pages beside its API), else the portal.
        /// </summary>
        private static string PortalEndpoint => string.IsNullOrEmpty(CatiApp.Config?.CustomEndpoint)
            ? "https://m.survey-portal.example"
            : CatiApp.Config.CustomEndpoint.TrimEnd('/');

        /// <summary>
        /// Generates the URL for the privacy policy
        /// </summary>
        /// <param name="inApp">True if loading the URL in the app, False if giving someone the URL to read</param>
        public static string GetPrivacyUrl(bool inApp)
        {
            // A culture such as "EN-GB" becomes "en-gb"; only a null culture falls back to
            // DEFAULT_LANGUAGE.
            var language = Translate.GetLoadedCulture()?.ToLower() ?? DEFAULT_LANGUAGE;
            // The internal query value is "1" for viewing inside the app and "0" for a link handed
            // to someone to read.
            var inAppString = inApp ? "1" : "0";

            return $"{PortalEndpoint}/privacypolicy/{language}/1?internal={inAppString}";
        }

        /// <summary>
        /// Generates the URL for the NDA
        /// </summary>
        public static string GetNdaUrl(EnumeratorInfo enumeratorInfo)
        {
            // enumeratorInfo must not be null, because UserId is read from it directly. The
            // internal flag is always 1 for this URL.
            var language = Translate.GetLoadedCulture()?.ToLower() ?? DEFAULT_LANGUAGE;
            var enumeratorId = enumeratorInfo.UserId;

            return $"{PortalEndpoint}/non-disclosure/acceptance/{language}/1?enumeratorID={enumeratorId}&internal=1";
        }
    }
}
