// Stand-in for the Android.Content part of Mono.Android: contexts, intents, receivers, and the assets folder of the package.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
    /// <summary>
    /// Access to the app's environment: system services, activities, services and assets.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        /// <summary>Name of the notification service.</summary>
        public const string NotificationService = "notification";
        /// <summary>Name of the audio service.</summary>
        public const string AudioService = "audio";
        /// <summary>Name of the alarm service.</summary>
        public const string AlarmService = "alarm";
        /// <summary>Name of the location service.</summary>
        public const string LocationService = "location";
        /// <summary>Name of the telephony service.</summary>
        public const string TelephonyService = "phone";

        private static readonly Dictionary<string, object> _services = new Dictionary<string, object>();
        private static readonly Dictionary<Type, Android.App.Service> _running = new Dictionary<Type, Android.App.Service>();
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver Receiver, IntentFilter Filter)>();
        private static int _startId;

        /// <summary>
        /// Intents of the activities started so far (the host reads them: dialler, settings screens).
        /// </summary>
        public static List<Intent> StartedActivities { get; } = new List<Intent>();

        /// <summary>
        /// The folder the package's assets are read from (set by the host).
        /// </summary>
        public static string AssetsPath { get; set; } = AppContext.BaseDirectory;

        /// <summary>
        /// The app's package name (set by the host).
        /// </summary>
        public static string AppPackageName { get; set; }

        /// <summary>The application's context.</summary>
        public virtual Context ApplicationContext => Android.App.Application.Context;

        /// <summary>The app's package name.</summary>
        public string PackageName => AppPackageName;

        /// <summary>The package manager.</summary>
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        /// <summary>The content resolver.</summary>
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>The package's resources.</summary>
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        /// <summary>The package's assets.</summary>
        public Android.Content.Res.AssetManager Assets => new Android.Content.Res.AssetManager(AssetsPath);

        /// <summary>
        /// A system service by name (one shared instance each), or null when there is no such service.
        /// </summary>
        public object GetSystemService(string name)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        NotificationService => new Android.App.NotificationManager(),
                        AudioService => new Android.Media.AudioManager(),
                        AlarmService => new Android.App.AlarmManager(),
                        LocationService => new Android.Locations.LocationManager(),
                        TelephonyService => new Android.Telephony.TelephonyManager(),
                        _ => null,
                    };
                    _services[name] = service;
                }

                return service;
            }
        }

        /// <summary>
        /// Starts an activity: recorded for the host.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            lock (StartedActivities)
            {
                StartedActivities.Add(intent);
            }
        }

        /// <summary>
        /// Starts a service of this app: creates it on the first start, then calls OnStartCommand (on the main looper when there is one).
        /// </summary>
        public ComponentName StartService(Intent intent)
        {
            RunOnMain(() =>
            {
                Android.App.Service service;
                lock (_running)
                {
                    if (!_running.TryGetValue(intent.ComponentType, out service))
                    {
                        service = (Android.App.Service)Activator.CreateInstance(intent.ComponentType);
                        _running[intent.ComponentType] = service;
                        service.OnCreate();
                    }
                }

                service.OnStartCommand(intent, 0, ++_startId);
            });
            return new ComponentName(this, intent.ComponentType);
        }

        /// <summary>
        /// Stops a running service of this app (OnDestroy); false when it was not running.
        /// </summary>
        public bool StopService(Intent intent)
        {
            Android.App.Service service;
            lock (_running)
            {
                if (!_running.Remove(intent.ComponentType, out service))
                {
                    return false;
                }
            }

            RunOnMain(service.OnDestroy);
            return true;
        }

        /// <summary>
        /// Registers a receiver for the broadcasts its filter names.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
            {
                _receivers.Add((receiver, filter));
            }

            return null;
        }

        /// <summary>
        /// Unregisters a receiver.
        /// </summary>
        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                _receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        /// <summary>
        /// Sends a broadcast to the registered receivers whose filter names its action (on the main looper when there is one).
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter)> matching;
            lock (_receivers)
            {
                matching = _receivers.FindAll(r => r.Filter.Action == intent.Action);
            }

            foreach (var entry in matching)
            {
                RunOnMain(() => entry.Receiver.OnReceive(this, intent));
            }
        }

        private static void RunOnMain(Action action)
        {
            if (Android.OS.Looper.MainLooper == null)
            {
                action();
            }
            else
            {
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);
            }
        }

        /// <summary>
        /// Whether the app holds a permission: every permission is granted on this device.
        /// </summary>
        public Android.Content.PM.Permission CheckSelfPermission(string permission)
        {
            return Android.Content.PM.Permission.Granted;
        }
    }

    /// <summary>
    /// Access to content providers.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
    }

    /// <summary>
    /// A context that passes on to the application context.
    /// </summary>
    public class ContextWrapper : Context
    {
    }

    /// <summary>
    /// Flags for starting activities.
    /// </summary>
    [Flags]
    public enum ActivityFlags
    {
        /// <summary>Bring a running activity to the front.</summary>
        SingleTop = 0x20000000,
        /// <summary>Start in a new task.</summary>
        NewTask = 0x10000000,
        /// <summary>Allow several tasks.</summary>
        MultipleTask = 0x08000000,
    }

    /// <summary>
    /// A description of an operation to perform.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        /// <summary>Main entry action.</summary>
        public const string ActionMain = "android.intent.action.MAIN";
        /// <summary>Launcher category.</summary>
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        /// <summary>Place a call.</summary>
        public const string ActionCall = "android.intent.action.CALL";

        private readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        /// <summary>An empty intent.</summary>
        public Intent()
        {
        }

        /// <summary>An intent for an action.</summary>
        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>An intent for an action on data.</summary>
        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>An intent for a component class of this app.</summary>
        public Intent(Context context, Type type)
        {
            ComponentType = type;
        }

        /// <summary>The action.</summary>
        public string Action { get; set; }

        /// <summary>The data URI.</summary>
        public Android.Net.Uri Data { get; private set; }

        /// <summary>The component class, when one was named.</summary>
        public Type ComponentType { get; }

        /// <summary>The flags.</summary>
        public ActivityFlags Flags { get; private set; }

        /// <summary>The categories.</summary>
        public List<string> Categories { get; } = new List<string>();

        /// <summary>Adds flags.</summary>
        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>Sets the action.</summary>
        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>Adds a category.</summary>
        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        /// <summary>Sets the data URI.</summary>
        public Intent SetData(Android.Net.Uri uri)
        {
            Data = uri;
            return this;
        }

        /// <summary>Stores an extra value.</summary>
        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        /// <summary>Reads an extra value, or null.</summary>
        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value : null;
        }
    }

    /// <summary>
    /// Which broadcasts a receiver wants.
    /// </summary>
    public class IntentFilter : Java.Lang.Object
    {
        /// <summary>A filter for one action.</summary>
        public IntentFilter(string action)
        {
            Action = action;
        }

        /// <summary>The action.</summary>
        public string Action { get; }
    }

    /// <summary>
    /// Receives broadcast intents.
    /// </summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        /// <summary>Called with a broadcast intent.</summary>
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>
    /// The name of an app component.
    /// </summary>
    public class ComponentName : Java.Lang.Object
    {
        /// <summary>A component of this app by class.</summary>
        public ComponentName(Context context, Type type)
        {
            ClassName = type.FullName;
        }

        /// <summary>The class name.</summary>
        public string ClassName { get; }
    }

    /// <summary>
    /// No activity handles the intent.
    /// </summary>
    public class ActivityNotFoundException : Exception
    {
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The package's assets, read from a folder.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        private readonly string _root;

        /// <summary>Assets under a folder.</summary>
        public AssetManager(string root)
        {
            _root = root;
        }

        /// <summary>Opens an asset by its relative path.</summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(_root, fileName));
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The package's resource values; the strings are registered by the host (there is no compiled resource table).
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>String values by resource id.</summary>
        public static Dictionary<int, string> Strings { get; } = new Dictionary<int, string>();

        /// <summary>A string by id; throws <see cref="NotFoundException"/> when there is none.</summary>
        public string GetString(int id)
        {
            if (!Strings.TryGetValue(id, out var value))
            {
                throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            }

            return value;
        }

        /// <summary>
        /// A resource does not exist.
        /// </summary>
        public class NotFoundException : Exception
        {
            /// <summary>The exception with a message.</summary>
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// Facts about installed packages; the installer of this app is set by the host (none means side-loaded).
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The package that installed this app, or null.</summary>
        public static string Installer { get; set; }

        /// <summary>Where a package was installed from.</summary>
        public InstallSourceInfo GetInstallSourceInfo(string packageName)
        {
            return new InstallSourceInfo { InstallingPackageName = Installer };
        }

        /// <summary>The package that installed a package, or null.</summary>
        public string GetInstallerPackageName(string packageName)
        {
            return Installer;
        }
    }

    /// <summary>
    /// Where a package was installed from.
    /// </summary>
    public class InstallSourceInfo : Java.Lang.Object
    {
        /// <summary>The installing package, or null.</summary>
        public string InstallingPackageName { get; set; }
    }

    /// <summary>
    /// Result of a permission check.
    /// </summary>
    public enum Permission
    {
        /// <summary>Denied.</summary>
        Denied = -1,
        /// <summary>Granted.</summary>
        Granted = 0,
    }

    /// <summary>
    /// Configuration changes an activity handles itself.
    /// </summary>
    [Flags]
    public enum ConfigChanges
    {
        /// <summary>Touchscreen.</summary>
        Touchscreen = 0x0008,
        /// <summary>Keyboard.</summary>
        Keyboard = 0x0010,
        /// <summary>Keyboard hidden.</summary>
        KeyboardHidden = 0x0020,
        /// <summary>Orientation.</summary>
        Orientation = 0x0080,
        /// <summary>Screen layout.</summary>
        ScreenLayout = 0x0100,
        /// <summary>UI mode.</summary>
        UiMode = 0x0200,
        /// <summary>Screen size.</summary>
        ScreenSize = 0x0400,
        /// <summary>Smallest screen size.</summary>
        SmallestScreenSize = 0x0800,
    }
}

namespace Android.Net
{
    /// <summary>
    /// An Android URI.
    /// </summary>
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        /// <summary>Parses a URI string.</summary>
        public static Uri Parse(string text)
        {
            return new Uri(text);
        }

        /// <summary>The URI as text.</summary>
        public override string ToString()
        {
            return _text;
        }
    }
}
