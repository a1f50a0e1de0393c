using GarmeRia.Mobile.Web.Models;
using Xamarin.Forms;

namespace GarmeRia.Mobile.Web.Components
{
    /// <summary>
    /// A web view that loads Url and reports to the app: each link goes to ScanData, which may
    /// keep it from loading, and each page load goes to WebEventsBridge.
    /// </summary>
    public class WebViewHybrid : Xamarin.Forms.WebView
    {
        /// <summary>
        /// Backs Url.
        /// </summary>
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(
            nameof(Url), typeof(string), typeof(WebViewHybrid), null, propertyChanged: UrlChanged);

        /// <summary>
        /// Backs ScanData.
        /// </summary>
        public static readonly BindableProperty ScanDataProperty = BindableProperty.Create(
            nameof(ScanData), typeof(IScanData), typeof(WebViewHybrid));

        /// <summary>
        /// Backs WebEventsBridge.
        /// </summary>
        public static readonly BindableProperty WebEventsBridgeProperty = BindableProperty.Create(
            nameof(WebEventsBridge), typeof(IWebEventsBridge), typeof(WebViewHybrid));

        /// <summary>
        /// Hooks the navigation events.
        /// </summary>
        public WebViewHybrid()
        {
            Navigating += OnNavigating;
            Navigated += OnNavigated;
        }

        /// <summary>
        /// The address shown; setting it loads it.
        /// </summary>
        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        /// <summary>
        /// Told of each link; may keep it from loading.
        /// </summary>
        public IScanData ScanData
        {
            get => (IScanData)GetValue(ScanDataProperty);
            set => SetValue(ScanDataProperty, value);
        }

        /// <summary>
        /// Told of each page load.
        /// </summary>
        public IWebEventsBridge WebEventsBridge
        {
            get => (IWebEventsBridge)GetValue(WebEventsBridgeProperty);
            set => SetValue(WebEventsBridgeProperty, value);
        }

        private static void UrlChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((WebViewHybrid)bindable).Source = string.IsNullOrEmpty((string)newValue)
                ? null
                : new UrlWebViewSource { Url = (string)newValue };
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            ScanData?.UrlRequested(e.Url);
            if (ScanData?.OverrideUri(e.Url) == true)
            {
                e.Cancel = true;
                return;
            }
            WebEventsBridge?.PageLoadingStarted(e.Url);
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            var success = e.Result == WebNavigationResult.Success;
            if (!success)
                WebEventsBridge?.PageResourceError(e.Url, e.Result.ToString());
            WebEventsBridge?.PageLoadingFinished(success, e.Url, e.Result.ToString());
        }
    }
}
