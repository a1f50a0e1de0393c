using GarmeRia.Mobile.Web.Models;

namespace GarmeRia.Mobile.Web.WebView
{
    /// <summary>
    /// A question view model that shows the question in a web view and reports the page's
    /// loading events.
    /// </summary>
    public interface IWebViewQuestionBrowserViewModel
    {
        /// <summary>
        /// Receives the web view's loading events.
        /// </summary>
        IWebEventsBridge WebEvents { get; set; }
    }
}
