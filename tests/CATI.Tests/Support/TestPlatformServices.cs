using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CATI.Tests.Support
{
    /// <summary>
    /// Just enough of a platform for Xamarin.Forms elements to take values in tests: everything
    /// runs on the calling thread.
    /// </summary>
    public class TestPlatformServices : IPlatformServices
    {
        /// <summary>
        /// Installs the test platform.
        /// </summary>
        public static void Init()
        {
            Device.PlatformServices = new TestPlatformServices();
        }

        /// <summary>
        /// Together with BeginInvokeOnMainThread running its action inline, this makes code that
        /// posts to the main thread run synchronously, before the call returns.
        /// </summary>
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => "Test";
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public void BeginInvokeOnMainThread(Action action) => action();
        /// <summary>
        /// Tickers and timers throw, so anything that animates or schedules fails the test instead
        /// of silently never firing.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Both hashes return their input unchanged, so keys derived from them stay distinct for
        /// distinct inputs and stay readable.
        /// </summary>
        public string GetHash(string input) => input;
        public string GetMD5Hash(string input) => input;
        /// <summary>
        /// Every named font size is 14, whatever the size or element type.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() { }
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
    }
}
