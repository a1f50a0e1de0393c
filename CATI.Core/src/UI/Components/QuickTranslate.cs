/*
 * Supplies fixed interface texts (month names, dialog buttons and messages, loading notices,
 * survey outcome labels, earnings headers and settings labels) through static read-only
 * properties, each of which hands a key and default text to GetResource. GetResource checks one
 * shared dictionary and, on a miss, asks Translate.GetTranslation once and stores the answer, so
 * later reads of that key skip the translator. The dictionary is the only state and every property
 * shares it. ClearStoredTranslations and LanguageChanged empty it, after which the next read of
 * each property looks its text up again.
 */
using System.Collections.Generic;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.Components
{
    /// <summary>
    /// Translated interface texts, cached by key after first use. Each property returns the cached
    /// text or looks it up once. The second argument is the default text passed to the translator
    /// with the key.
    /// </summary>
    public static class QuickTranslate
    {
        /// <summary>
        /// Stores whatever the first lookup returned, including any default fallback, until it is
        /// cleared.
        /// </summary>
        private static Dictionary<string, string> _resources = new Dictionary<string, string>();

        /// <summary>
        /// These are expression-bodied, so every read runs GetResource rather than reading a field.
        /// For example, the first read of CommonMonthJanuary misses, calls the translator with
        /// "common.month_january" and "January" and stores the result; a second read finds the key
        /// and returns that stored string.
        /// </summary>
        public static string CommonMonthJanuary => GetResource("common.month_january", "January");
        public static string CommonMonthFebruary => GetResource("common.month_february", "February");
        public static string CommonMonthMarch => GetResource("common.month_march", "March");
        public static string CommonMonthApril => GetResource("common.month_april", "April");
        public static string CommonMonthMay => GetResource("common.month_may", "May");
        public static string CommonMonthJune => GetResource("common.month_june", "June");
        public static string CommonMonthJuly => GetResource("common.month_july", "July");
        public static string CommonMonthAugust => GetResource("common.month_august", "August");
        public static string CommonMonthSeptember => GetResource("common.month_september", "September");
        public static string CommonMonthOctober => GetResource("common.month_october", "October");
        public static string CommonMonthNovember => GetResource("common.month_november", "November");
        public static string CommonMonthDecember => GetResource("common.month_december", "December");
        /// <summary>
        /// CommonNetworkError and DialogNetworkErrorGeneric use different keys, so they are cached
        /// and translated independently even though both concern network errors.
        /// </summary>
        public static string CommonNetworkError => GetResource("common.network_error", "Network Error");
        /// <summary>
        /// CommonSelect and DialogSelect share the default "Select" but not a key, so each gets its
        /// own cache entry and may translate differently.
        /// </summary>
        public static string CommonSelect => GetResource("common.select", "Select");
        public static string CommonUnknown => GetResource("common.unknown", "Unknown");
        public static string DialogAcknowledge => GetResource("dialog.acknowledge", "Acknowledge");
        public static string DialogAccept => GetResource("dialog.accept", "Accept");
        public static string DialogAllow => GetResource("dialog.allow", "Allow");
        public static string DialogBack => GetResource("dialog.back", "Back");
        public static string DialogCancel => GetResource("dialog.cancel", "Cancel");
        public static string DialogClose => GetResource("dialog.close", "Close");
        public static string DialogDeny => GetResource("dialog.deny", "Deny");
        public static string DialogDone => GetResource("dialog.done", "Done");
        /// <summary>
        /// The key here is "dialog.confirm_edit", not a key built from the property name; renaming
        /// the property leaves the looked-up entry unchanged, while editing the key string points
        /// it at a different translation.
        /// </summary>
        public static string DialogEdit => GetResource("dialog.confirm_edit", "Edit");
        public static string DialogError => GetResource("dialog.error", "Error");
        public static string DialogGo => GetResource("dialog.go", "Go");
        public static string DialogLogout => GetResource("dialog.logout", "Logout");

        /// <summary>
        /// These long messages pass stripHtml false, so any markup in the translation is kept. The
        /// short labels use the default of true.
        /// </summary>
        public static string DialogNetworkErrorGeneric =>
            GetResource("dialog.error_network_generic", "There was a network error. Please try again later.", false);

        /// <summary>
        /// Like the generic network message, this passes false so any markup in the translated text
        /// is kept.
        /// </summary>
        public static string DialogNetworkErrorNoNetwork => GetResource("dialog.error_nonetwork",
            "No network connection available.Please connect to a stable network connection and try again.", false);

        public static string DialogNo => GetResource("dialog.no", "No");
        public static string DialogNoThanks => GetResource("dialog.no_thanks", "No Thanks");
        public static string DialogOk => GetResource("dialog.ok", "OK");
        public static string DialogProceed => GetResource("dialog.proceed", "Proceed");
        public static string DialogRemove => GetResource("dialog.remove", "Remove");
        public static string DialogRetrieve => GetResource("dialog.retrieve", "Retrieve");
        public static string DialogRetry => GetResource("dialog.retry", "Retry");
        public static string DialogSelect => GetResource("dialog.select", "Select");
        public static string DialogSchedule => GetResource("dialog.schedule", "Schedule");
        /// <summary>
        /// This property uses the "label." key group even though it sits among the dialog texts;
        /// the prefix only affects which translation entry is read.
        /// </summary>
        public static string LableSelectPhysicalAddressConfirm => GetResource("label.select_physical_address_confirm", "Confirm the physical address");
        public static string DialogSyncNow => GetResource("dialog.sync_now", "Sync Now");

        /// <summary>
        /// Passes false for the same reason as the other long dialog messages, keeping markup in
        /// the returned text.
        /// </summary>
        public static string DialogUnexpectedError =>
            GetResource("dialog.error_unexpected", "An unexpected error has occurred, please try again later.", false);

        public static string DialogWarning => GetResource("dialog.warning", "Warning");
        public static string DialogYes => GetResource("dialog.yes", "Yes");
        /// <summary>
        /// The four loading notices use "dialog." keys, so their texts sit with the dialog group in
        /// the translation source.
        /// </summary>
        public static string LoadingStarted => GetResource("dialog.loading_started", "Loading Started");
        public static string LoadingLanguages => GetResource("dialog.loading_lang", "Updating Languages");
        public static string LoadingAppData => GetResource("dialog.geopoll_loading_appdata", "Updating Surveyco Data");
        public static string LoadingFinished => GetResource("dialog.loading_finished", "Loading Finished");
        public static string SurveyStateAnsweringMachine => GetResource("survey.state_answering_machine", "Answering Machine");
        /// <summary>
        /// This key and the call-dropped key below have no "state_" part, unlike most survey
        /// outcome keys, so a search by that pattern would miss them.
        /// </summary>
        public static string SurveyStateAppointment => GetResource("survey.appointment", "Appointment");
        public static string SurveyStateCallBack => GetResource("survey.state_call_back", "Call Back");
        public static string SurveyStateCompleted => GetResource("survey.state_completed", "Completed");
        /// <summary>
        /// The key has mixed case. The dictionary uses the default string comparer, which is
        /// case-sensitive, so a lowercase spelling of this key would be a separate cache entry.
        /// </summary>
        public static string SurveyStateNonWorkingNumber => GetResource("survey.state_NonWorkingNumber", "NonWorkingNumber");
        public static string SurveyStateCallDropped => GetResource("survey.call_dropped", "Call Dropped");
        public static string SurveyStateExpired => GetResource("survey.state_expired", "Expired");
        public static string SurveyStateIneligible => GetResource("survey.state_ineligible", "Ineligible");
        /// <summary>
        /// This has its own key, although its default text matches SurveyStateIneligible.
        /// </summary>
        public static string SurveyStateIneligibleTopUp => GetResource("survey.state_ineligible_top_up", "Ineligible");

        /// <summary>
        /// This uses the same key as SurveyStateRejected, so both properties read one cache entry.
        /// </summary>
        public static string SurveyStateMinExceedRejected =>
            GetResource("survey.state_rejected", "Rejected");

        public static string SurveyStateNoAnswer => GetResource("survey.state_no_answer", "No Answer");
        /// <summary>
        /// The key ends in "_title", so it names a different entry from any plain
        /// "survey.state_no_contact" key.
        /// </summary>
        public static string SurveyStateNoContact => GetResource("survey.state_no_contact_title", "No Contact");

        public static string SurveyStateDeclined => GetResource("survey.state_declined", "Declined");
        public static string SurveyStateQuotaReached => GetResource("survey.state_quotareached", "Quota Reached");
        public static string SurveyStateParitalComplete => GetResource("survey.state_partial_complete", "Partially Completed");
        public static string SurveyStateRefusal => GetResource("survey.state_refusal", "Refused");
        /// <summary>
        /// Whichever of this property and SurveyStateMinExceedRejected is read first after a clear
        /// fills the shared entry. Both pass the same default and the default stripHtml, so the
        /// stored text does not depend on which one came first.
        /// </summary>
        public static string SurveyStateRejected => GetResource("survey.state_rejected", "Rejected");
        public static string SurveyStateRunning => GetResource("survey.state_running", "Running");
        public static string SurveyStateUnderReview => GetResource("survey.state_underreview", "Under Review");
        public static string SurveyStateDisconnected => GetResource("survey.state_disconnected", "Disconnected");
        public static string SurveyStateLanguageProblem => GetResource("survey.state_language_problem", "Language Problem");
        /// <summary>
        /// These long outcome descriptions keep the default stripHtml of true, unlike the long
        /// dialog messages, so markup is stripped from their translations.
        /// </summary>
        public static string SurveyStateRefusedHouseholds => GetResource("survey.state_refusedhouseholds", "Information refused about number of DUs/households at address");
        public static string SurveyStateRefusedToTakePart => GetResource("survey.state_refusedtotakepart", "Refused to take part or give any informatio");
        public static string SurveyStateRefusalProxyRespondentSelection => GetResource("survey.state_refusalproxyrespondentselection", "Refusal by proxy (other household member) after respondent selection");
        public static string SurveyStateRefusalProxy => GetResource("survey.state_refusalproxy", "Refusal by proxy (other household member)");
        public static string SurveyStateRefusalInterview => GetResource("survey.state_refusalinterview", "Refusal during the interview");
        public static string SurveyStateConsentRefused => GetResource("survey.state_consentrefused", "Personal information consent refused (eligible)");
        public static string SurveyStateOtherNonResponse => GetResource("survey.state_othernonresponse", "Other non-response (give details)");
        public static string SurveyStateLostInterview => GetResource("survey.state_lostinterview", "Lost interview");
        public static string SurveyStateFullInterviewDeleted => GetResource("survey.state_fullinterviewdeleted", "Full interview achieved but respondent requested data be deleted");
        public static string SurveyStatePartialInterviewDeleted => GetResource("survey.state_partialinterviewdeleted", "Partial interview achieved but respondent requested data be deleted");
        public static string SurveyStateFullInterviewQuality => GetResource("survey.state_fullinterviewquality", "Full interview achieved but deleted due to failed quality control");
        public static string SurveyStateFailedQualityControl => GetResource("survey.state_failedqualitycontrol", "Partial interview achieved but deleted due to failed quality control");
        public static string SurveyStateAddressDeletedQualityControl => GetResource("survey.state_addressdeletedqualitycontrol", "Address/case deleted due to failed quality control");
        public static string SurveyStateOtherUnknownEligibility => GetResource("survey.state_otherunknowneligibility", "Other unknown eligibility (give details)");
        public static string SurveyStateUnknownEligibility => GetResource("survey.state_unknowneligibility", "Personal information consent refused (unknown eligibility)");
        public static string SurveyStateSuspendedInterview => GetResource("survey.state_suspendedinterview", "Suspended interview");
        public static string SurveyStateOtherSpecify => GetResource("survey.state_otherspecify", "Other (specify)");
        /// <summary>
        /// The earnings headers follow the same pattern under the "earnings." key group, each with
        /// its own cache entry.
        /// </summary>
        public static string EarningsHeader_History => GetResource("earnings.header_history", "Earning History");
        public static string EarningsHeader_Transactions => GetResource("earnings.header_transaction", "Transaction (Activity)");
        public static string EarningsHeader_PendingTransactions => GetResource("earnings.header_pending_transactions", "Pending Transactions");

        /// <summary>
        /// The settings texts use the "settings." key group and the default stripHtml of true.
        /// </summary>
        public static string Settings => GetResource("settings.settings", "Settings");
        public static string SettingsLanguageProficiencyBeginner => GetResource("settings.language_proficiency_beginner", "Beginner");
        public static string SettingsLanguageProficiencyIntermediate => GetResource("settings.language_proficiency_intermediate", "Intermediate");
        public static string SettingsLanguageProficiencyAdvanced => GetResource("settings.language_proficiency_advanced", "Advanced");

        /// <summary>
        /// Empties the cache so that each text is looked up again on next use.
        /// </summary>
        public static void ClearStoredTranslations()
        {
            // Clear keeps the same dictionary instance, so later lookups store their results into
            // the same object that the properties already read from.
            _resources.Clear();
        }

        /// <summary>
        /// A language switch must clear the cache, or earlier-language texts would keep being
        /// returned.
        /// </summary>
        public static void LanguageChanged()
        {
            // This only delegates, so calling either method has the same effect: every cached text
            // is dropped and fetched again on its next read.
            ClearStoredTranslations();
        }

        /// <summary>
        /// Helper method to get the translated string and store it in memory
        /// </summary>
        private static string GetResource(string key, string defValue, bool stripHtml = true)
        {
            // stripHtml is not part of the cache key. Whichever call first loads a key decides
            // whether HTML was stripped from the stored text.
            var storedTranslation = _resources.ContainsKey(key);
            // A hit returns the stored string without calling the translator, so a text fetched
            // once is not refreshed until the cache is cleared.
            if (storedTranslation) return _resources[key];
            // No substitution values are passed for these cached texts.
            var newTranslation = Translate.GetTranslation(key, defValue, null, stripHtml);
            // Indexer assignment replaces an existing entry for the key instead of throwing, as
            // Add would on a duplicate key.
            _resources[key] = newTranslation;
            // The caller gets the same string that was just stored, so the first read and every
            // later read agree until the next clear.
            return newTranslation;
        }
    }
}
