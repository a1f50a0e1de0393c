namespace GarmeRia.Mobile.Web.Models
{
    /// <summary>
    /// Receives what a hybrid web view reads from its page and decides about its links.
    /// </summary>
    public interface IScanData
    {
        /// <summary>
        /// Data the page sent.
        /// </summary>
        void DataReceived(string data);

        /// <summary>
        /// True when the app handles the URL itself, so the web view does not load it.
        /// </summary>
        bool OverrideUri(string url);

        /// <summary>
        /// A URL the page asked to load.
        /// </summary>
        void UrlRequested(string url);
    }
}
