// Stand-in for the Android platform services of Xamarin.Forms.Platform.Android: main-thread work goes onto Android's main looper, which the host runs.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// What Xamarin.Forms asks of the platform: threads, timers, assemblies, sizes, streams and storage.
    /// </summary>
    public class AndroidPlatformServices : IPlatformServices
    {
        /// <summary>Off the main looper's thread, work must be posted to it.</summary>
        public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

        /// <summary>"Android".</summary>
        public string RuntimePlatform => Device.Android;

        /// <summary>The light theme.</summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>Queues an action on the main looper.</summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            new Handler(Looper.MainLooper).Post(action);
        }

        /// <summary>A ticker for animations.</summary>
        public Ticker CreateTicker()
        {
            return new AndroidTicker();
        }

        /// <summary>The loaded assemblies.</summary>
        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        /// <summary>A hex hash of a string.</summary>
        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        /// <summary>The hex MD5 of a string.</summary>
        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        /// <summary>No named system colours.</summary>
        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>Android's font sizes for the named sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        /// <summary>No native measuring: an element asks for nothing.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }

        /// <summary>Downloads a stream.</summary>
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return response.IsSuccessStatusCode ? new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken)) : null;
            }
        }

        /// <summary>The app's private storage.</summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFolder(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), ".isolated-storage"));
        }

        /// <summary>Opens a URI in another app.</summary>
        public void OpenUriAction(Uri uri)
        {
            Forms.Context.StartActivity(new global::Android.Content.Intent("android.intent.action.VIEW", global::Android.Net.Uri.Parse(uri.ToString())));
        }

        /// <summary>Finishes the activity.</summary>
        public void QuitApplication()
        {
            (Forms.Context as global::Android.App.Activity)?.FinishAffinity();
        }

        /// <summary>Runs the callback on the main looper every interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var handler = new Handler(Looper.MainLooper);
            void Tick()
            {
                if (callback())
                {
                    handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
                }
            }

            handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }
    }
}
