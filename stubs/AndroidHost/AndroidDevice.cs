// Stand-in for the Android device and its system: the app's storage and settings, the launcher that starts the app's main activity by name, and the main thread that runs its looper.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json.Nodes;
using System.Threading;
using Android.App;
using Android.OS;
using Plugin.Settings;
using SQLite;

namespace AndroidHost
{
    /// <summary>
    /// One device running one app: storage under a data folder, the main looper on its own thread, and
    /// the app's launcher activity created and started on it.
    /// </summary>
    public class AndroidDevice
    {
        /// <summary>The app's assembly, as its package holds it.</summary>
        public const string AppAssembly = "CATI.Droid";

        /// <summary>The settings key of the app's saved debug settings (InterviewerAppService.KEY_DEBUG_SETTINGS).</summary>
        public const string DebugSettingsKey = "CatiDebugSettings";

        /// <summary>The app's database that holds its key-value settings (AppDatabase.DB_NAME).</summary>
        public const string AppDatabaseName = "Cati.db";

        private Xamarin.Forms.Page _shownPage;
        private Timer _locationTimer;

        /// <summary>
        /// A device whose storage is the data folder: app files in files/, settings in shared_prefs/,
        /// shared storage in sdcard/.
        /// </summary>
        public AndroidDevice(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            var files = Path.Combine(DataFolder, "files");
            Directory.CreateDirectory(files);
            // Android gives the app's files folder as both the personal and the local data folder.
            System.Environment.SetEnvironmentVariable("HOME", files);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", files);
            SettingsImplementation.Folder = Path.Combine(DataFolder, "shared_prefs");
            Android.OS.Environment.ExternalStorageDirectoryPath = Path.Combine(DataFolder, "sdcard");
        }

        /// <summary>The device's storage folder.</summary>
        public string DataFolder { get; }

        /// <summary>The started activity, or null.</summary>
        public Activity Activity { get; private set; }

        /// <summary>The page the app shows, or null.</summary>
        public Xamarin.Forms.Page Page => Xamarin.Forms.Application.Current?.MainPage;

        /// <summary>
        /// Points the app at its server: writes the REST and gRPC endpoints that are given into the app's saved debug
        /// settings (CustomEndpoint, CustomIpDataEndpoint on the same server, CustomGrpcEndpoint), keeping the other saved values. The app keeps them in the
        /// key-value table of its database files/Cati.db (AppDatabase), so they are written there.
        /// </summary>
        public void SetEndpoints(string rest, string grpc)
        {
            if (rest == null && grpc == null)
            {
                return;
            }

            using var database = new SQLiteConnection(Path.Combine(DataFolder, "files", AppDatabaseName));
            database.Execute("create table if not exists \"key_value\" (\"key\" varchar primary key not null, \"value\" varchar)");
            var saved = database.ExecuteScalar<string>("select \"value\" from \"key_value\" where \"key\" = ?", DebugSettingsKey);
            var config = string.IsNullOrEmpty(saved) ? new JsonObject() : JsonNode.Parse(saved).AsObject();
            if (rest != null)
            {
                config["CustomEndpoint"] = rest;
                config["CustomIpDataEndpoint"] = rest.TrimEnd('/') + "/api/ipdata";
            }

            if (grpc != null)
            {
                config["CustomGrpcEndpoint"] = grpc;
            }

            database.Execute("insert or replace into \"key_value\" (\"key\", \"value\") values (?, ?)", DebugSettingsKey, config.ToJsonString());
        }

        /// <summary>
        /// The device's route to the network: direct, or while offline to a closed port, so that the
        /// app's connections fail as with no network (HttpClient asks its default proxy on every request).
        /// </summary>
        private static readonly System.Net.WebProxy Route = new System.Net.WebProxy();

        /// <summary>
        /// Sets the network: Internet over Wi-Fi, or none.
        /// </summary>
        public void SetOnline(bool online)
        {
            System.Net.Http.HttpClient.DefaultProxy = Route;
            Route.Address = online ? null : new Uri("http://127.0.0.1:9");
            Xamarin.Essentials.Connectivity.ConnectionProfiles = online
                ? new[] { Xamarin.Essentials.ConnectionProfile.WiFi }
                : new Xamarin.Essentials.ConnectionProfile[0];
            Xamarin.Essentials.Connectivity.NetworkAccess = online
                ? Xamarin.Essentials.NetworkAccess.Internet
                : Xamarin.Essentials.NetworkAccess.None;
        }

        /// <summary>
        /// Turns location on at a position (Essentials' position, and a fix every few seconds to the
        /// location manager's listeners), or off when null.
        /// </summary>
        public void SetLocation(double? latitude, double? longitude)
        {
            var manager = (Android.Locations.LocationManager)Application.Context.GetSystemService(Android.Content.Context.LocationService);
            manager.IsLocationEnabled = latitude.HasValue;
            _locationTimer?.Dispose();
            if (!latitude.HasValue)
            {
                Xamarin.Essentials.Geolocation.Position = null;
                return;
            }

            Xamarin.Essentials.Geolocation.Position = new Xamarin.Essentials.Location { Latitude = latitude.Value, Longitude = longitude.Value, Accuracy = 10, Timestamp = DateTimeOffset.UtcNow };
            _locationTimer = new Timer(_ => manager.ReportLocation(new Android.Locations.Location(Android.Locations.LocationManager.GpsProvider)
            {
                Latitude = latitude.Value,
                Longitude = longitude.Value,
                Accuracy = 10,
                ElapsedRealtimeNanos = System.Environment.TickCount64 * 1000000,
            }), null, 1000, 5000);
        }

        /// <summary>
        /// Starts the app as Android's launcher does: reads the launcher activity from the app's
        /// declarations ([Activity(MainLauncher = true)], as the manifest is made), creates it by its
        /// name, prepares the main looper (with its synchronization context) on a new thread, and there
        /// calls OnCreate(null) and OnStart().
        /// </summary>
        public void Start(string appAssembly = AppAssembly)
        {
            var activityType = FindLauncherActivity(appAssembly);
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                Looper.PrepareMainLooper();
                SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext());
                ready.Set();
                Looper.Loop();
            }) { Name = "main", IsBackground = true };
            thread.Start();
            ready.Wait();
            Run(() =>
            {
                Activity = (Activity)Activator.CreateInstance(activityType);
                Activity.PerformCreate(null);
                Xamarin.Forms.Application.Current.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                    {
                        // As on Android, where the new page's renderer is attached to the window while
                        // MainPage is set, so that the page appears before work queued meanwhile runs.
                        ShowPage();
                    }
                };
                Activity.PerformStart();
                ShowPage();
            });
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it; its exception is thrown here.
        /// </summary>
        public void Run(Action action)
        {
            Run<object>(() =>
            {
                action();
                return null;
            });
        }

        /// <summary>
        /// Runs the function on the main thread and returns its result; its exception is thrown here.
        /// </summary>
        public T Run<T>(Func<T> function)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                return function();
            }

            var done = new ManualResetEventSlim();
            T result = default;
            ExceptionDispatchInfo error = null;
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }

                done.Set();
            });
            done.Wait();
            error?.Throw();
            return result;
        }

        /// <summary>
        /// The current page as text (see <see cref="Screen"/>), read on the main thread.
        /// </summary>
        public string ScreenText()
        {
            return Run(() => Screen.Text(Page));
        }

        /// <summary>
        /// Presses the back button: the activity's back handling, which asks the app's page first.
        /// </summary>
        public void Back()
        {
            Run(() => Activity.OnBackPressed());
        }

        /// <summary>
        /// Stops the activity (OnStop), the location fixes and the main looper.
        /// </summary>
        public void Stop()
        {
            _locationTimer?.Dispose();
            if (Activity != null)
            {
                Run(() => Activity.PerformStop());
            }

            Looper.MainLooper?.Quit();
        }

        private static Type FindLauncherActivity(string appAssembly)
        {
            Assembly assembly;
            try
            {
                assembly = Assembly.Load(appAssembly);
            }
            catch (FileNotFoundException)
            {
                throw new InvalidOperationException($"The app's assembly {appAssembly} is not installed beside the host.");
            }

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            var launcher = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                throw new InvalidOperationException($"No activity to start: {appAssembly} declares no launcher activity ([Activity(MainLauncher = true)]); its MainActivity is not in the build.");
            }

            var name = launcher.GetCustomAttribute<ActivityAttribute>().Name ?? launcher.FullName;
            return assembly.GetType(name) ?? throw new InvalidOperationException($"No activity to start: {appAssembly} has no class {name}.");
        }

        private void ShowPage()
        {
            var page = Page;
            if (page == _shownPage)
            {
                return;
            }

            ((Xamarin.Forms.IPageController)_shownPage)?.SendDisappearing();
            _shownPage = page;
            // As Android lays the shown page out on the screen: a phone's 411 x 731 device-independent units.
            page?.Layout(new Xamarin.Forms.Rectangle(0, 0, 411, 731));
            ((Xamarin.Forms.IPageController)page)?.SendAppearing();
        }
    }
}
