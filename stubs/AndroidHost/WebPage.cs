// Stand-in for Android's WebView (the renderer of Xamarin.Forms' WebView): loads the page of the web view's source, raises Navigating and Navigated as the renderer does, and shows the page as its text with its links tappable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace AndroidHost
{
    /// <summary>
    /// The page a web view shows.
    /// </summary>
    internal class WebPage
    {
        private static readonly ConditionalWeakTable<WebView, WebPage> _pages = new ConditionalWeakTable<WebView, WebPage>();

        private WebViewSource _source;
        private string _url;
        private string _html;

        /// <summary>
        /// Adds the web view's page as lines: its text, links shown as [text] and tappable. A new source
        /// is loaded first (a URL after Navigating, unless the app cancels it), then Navigated is raised.
        /// </summary>
        public static void Show(WebView web, string indent, List<Line> lines)
        {
            var page = _pages.GetOrCreateValue(web);
            if (page._source != web.Source)
            {
                page._source = web.Source;
                page._html = (web.Source as HtmlWebViewSource)?.Html;
                page._url = (web.Source as HtmlWebViewSource)?.BaseUrl;
                if (web.Source is UrlWebViewSource url)
                {
                    page.Navigate(web, url.Url);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, page._url ?? "", WebNavigationResult.Success)));
                }
            }

            var html = Regex.Replace(page._html ?? "", "<(script|style|head)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<br\\s*/?>|</(p|div|li|h\\d|tr|button)>", "\n", RegexOptions.IgnoreCase);
            foreach (var raw in html.Split('\n'))
            {
                var links = new List<Target>();
                var text = Regex.Replace(raw, "<a\\s[^>]*href\\s*=\\s*[\"']([^\"']*)[\"'][^>]*>(.*?)</a>", m =>
                {
                    var linkText = Plain(m.Groups[2].Value);
                    var href = m.Groups[1].Value;
                    links.Add(new Target(linkText, () => page.Navigate(web, Absolute(page._url, href))));
                    return $"[{linkText}]";
                }, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                text = Plain(text);
                if (text.Length > 0)
                {
                    var line = new Line(indent + text);
                    line.Targets.AddRange(links);
                    lines.Add(line);
                }
            }
        }

        private void Navigate(WebView web, string url)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            web.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                return;
            }

            var result = WebNavigationResult.Success;
            try
            {
                _html = Load(url);
            }
            catch (Exception e) when (e is IOException || e is HttpRequestException || e is UriFormatException || e is UnauthorizedAccessException)
            {
                _html = $"(page not loaded: {e.Message})";
                result = WebNavigationResult.Failure;
            }

            _url = url;
            Device.BeginInvokeOnMainThread(() => web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, result)));
        }

        private static string Load(string url)
        {
            var uri = new Uri(url);
            if (!uri.IsFile)
            {
                using (var client = new HttpClient())
                {
                    return client.GetStringAsync(uri).GetAwaiter().GetResult();
                }
            }

            // The app's bundled files are Android's assets.
            var path = uri.LocalPath;
            const string assets = "/android_asset/";
            if (path.StartsWith(assets))
            {
                path = Path.Combine(Android.Content.Context.AssetsPath, path.Substring(assets.Length));
            }

            return File.ReadAllText(path);
        }

        private static string Absolute(string baseUrl, string href)
        {
            return Uri.TryCreate(baseUrl, UriKind.Absolute, out var baseUri) && Uri.TryCreate(baseUri, href, out var uri) ? uri.ToString() : href;
        }

        /// <summary>
        /// The text of HTML: tags dropped, entities decoded, white space made single spaces.
        /// </summary>
        public static string Plain(string html)
        {
            return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", "")), "\\s+", " ").Trim();
        }
    }
}
