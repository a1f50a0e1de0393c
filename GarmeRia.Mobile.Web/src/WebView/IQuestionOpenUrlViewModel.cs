using GarmeRia.Mobile.Web.Models;

namespace GarmeRia.Mobile.Web.WebView
{
    /// <summary>
    /// A question view model that opens a web page and hands back the data the page sends.
    /// </summary>
    public interface IQuestionOpenUrlViewModel
    {
        /// <summary>
        /// Receives the web view's loading events.
        /// </summary>
        IWebEventsBridge WebEvents { get; set; }

        /// <summary>
        /// Receives the data and the url requests of the page.
        /// </summary>
        IScanData ScanData { get; set; }
    }
}
