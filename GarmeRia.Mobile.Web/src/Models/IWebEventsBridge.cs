namespace GarmeRia.Mobile.Web.Models
{
    /// <summary>
    /// Told of a hybrid web view's page loads.
    /// </summary>
    public interface IWebEventsBridge
    {
        /// <summary>
        /// A page started loading.
        /// </summary>
        void PageLoadingStarted(string uri);

        /// <summary>
        /// A resource of the page failed to load.
        /// </summary>
        void PageResourceError(string uri, string msg = null);

        /// <summary>
        /// A page finished loading, well or not.
        /// </summary>
        void PageLoadingFinished(bool success, string uri, string msg = null);
    }
}
