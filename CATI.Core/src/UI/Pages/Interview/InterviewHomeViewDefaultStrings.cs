/*
 * Holds fixed English message text for location and GPS error dialogs, with one read-only field
 * for each case: no location support, service switched off, timeout, unexpected error, and no data
 * returned.
 */
namespace CATI.Core.UI.Pages.Interview
{
    /// <summary>
    /// The fields are static readonly rather than const, so other assemblies read the text at run
    /// time instead of copying it in when they are compiled.
    /// </summary>
    public static class InterviewHomeViewDefaultStrings
    {
        public static readonly string Dialog_ErrorGpsUnsupported = "This device does not support location based services and will not work for Fieldnote Interviewer.";
        public static readonly string DIALOG_ErrorGpsOff = "Location Services are not turned on, please turn them on and try again.";
        /// <summary>
        /// The timeout and unexpected-error texts share the same four airplane-mode steps, and
        /// their embedded \n breaks split the paragraphs and numbered steps onto separate lines.
        /// </summary>
        public static readonly string Dialog_ErrorGpsTimeout = "We are detecting an issue with GPS on your mobile device itself (not with the Fieldnote Interviewer app).\n\nThe location service did not respond. It might not be running or you may be in an area with poor GPS signal. Please try the following to see if this resolves the issue.\n1) Go to Settings for your device.\n2) Enable Airplane Mode.\n3) Disable Airplane Mode.\n4) Go back to the app and try to resume the survey again.\n\n(If the above does not work, please reach out to your Supervisor for support)";
        public static readonly string DIALOG_ErrorGpsUnexpected = "We are detecting an issue with GPS on your mobile device itself (not with the Fieldnote Interviewer app).\n\nPlease try the following to see if this resolves the issue:\n1) Go to Settings for your device.\n2) Enable Airplane Mode.\n3) Disable Airplane Mode.\n4) Go back to the app and hit the survey tile again.\n(If the above does not work, please reach out to your Supervisor for support)";
        public static readonly string DIALOG_ErrorGpsNoData = "GPS Error! Location Services provided not data!";
    }
}
