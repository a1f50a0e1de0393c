// Stand-in for the Android.OS part of Mono.Android: bundles, build facts, storage, and the looper/handler message queues (the host runs the main looper).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Saved instance state: string keys to values.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Stores a string.
        /// </summary>
        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// Reads a string, or null.
        /// </summary>
        public string GetString(string key)
        {
            return _values.TryGetValue(key, out var value) ? value as string : null;
        }
    }

    /// <summary>
    /// Android API levels.
    /// </summary>
    public enum BuildVersionCodes
    {
        /// <summary>Android 6.</summary>
        M = 23,
        /// <summary>Android 9.</summary>
        P = 28,
        /// <summary>Android 12.</summary>
        S = 31,
        /// <summary>Android 13.</summary>
        Tiramisu = 33,
    }

    /// <summary>
    /// Facts about the device build; the host may set them.
    /// </summary>
    public static class Build
    {
        /// <summary>Build fingerprint.</summary>
        public static string Fingerprint { get; set; } = "generic/sdk/generic:13/host/1:user/release-keys";
        /// <summary>Product name.</summary>
        public static string Product { get; set; } = "sdk";
        /// <summary>Hardware serial (not readable by apps since API 26).</summary>
        public static string Serial { get; set; } = "unknown";
        /// <summary>Manufacturer.</summary>
        public static string Manufacturer { get; set; } = "Host";
        /// <summary>Model.</summary>
        public static string Model { get; set; } = "Host Device";

        /// <summary>
        /// The serial; apps without the privileged permission get a SecurityException.
        /// </summary>
        public static string GetSerial()
        {
            throw new Java.Lang.SecurityException("getSerial: The user does not meet the requirements to access device identifiers.");
        }

        /// <summary>
        /// Version facts.
        /// </summary>
        public static class VERSION
        {
            /// <summary>API level.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
            /// <summary>API level as text.</summary>
            public static string Sdk => ((int)SdkInt).ToString();
            /// <summary>Release name.</summary>
            public static string Release { get; set; } = "13";
        }
    }

    /// <summary>
    /// Shared storage; the folder is set by the host (none means not mounted).
    /// </summary>
    public static class Environment
    {
        /// <summary>State of mounted storage.</summary>
        public const string MediaMounted = "mounted";
        /// <summary>State when no storage is present.</summary>
        public const string MediaRemoved = "removed";
        /// <summary>Name of the downloads folder.</summary>
        public static string DirectoryDownloads = "Download";

        /// <summary>The shared storage root, or null when none.</summary>
        public static string ExternalStorageDirectoryPath { get; set; }

        /// <summary>Mounted when the host set a storage root.</summary>
        public static string ExternalStorageState => ExternalStorageDirectoryPath == null ? MediaRemoved : MediaMounted;

        /// <summary>
        /// A public folder of shared storage, created when missing.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = System.IO.Path.Combine(ExternalStorageDirectoryPath, type);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    /// <summary>
    /// A message queue run by one thread.
    /// </summary>
    public class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        private static Looper _current;

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        /// <summary>The looper of the main thread.</summary>
        public static Looper MainLooper { get; private set; }

        /// <summary>The thread that runs this looper.</summary>
        public Thread Thread { get; private set; }

        /// <summary>
        /// Makes a looper for the calling thread.
        /// </summary>
        public static void Prepare()
        {
            _current = new Looper { Thread = Thread.CurrentThread };
        }

        /// <summary>
        /// Makes the calling thread's looper the main looper.
        /// </summary>
        public static void PrepareMainLooper()
        {
            Prepare();
            MainLooper = _current;
        }

        /// <summary>
        /// The looper of the calling thread, or null.
        /// </summary>
        public static Looper MyLooper()
        {
            return _current;
        }

        /// <summary>
        /// Runs the calling thread's queue until <see cref="Quit"/>.
        /// </summary>
        public static void Loop()
        {
            foreach (var action in _current._queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        /// <summary>
        /// Stops the loop once the queued work has run.
        /// </summary>
        public void Quit()
        {
            _queue.CompleteAdding();
            // With the main loop ended there is no main thread any more (the device stopped): work
            // for it runs where it is posted, as before a device started.
            if (MainLooper == this)
            {
                MainLooper = null;
            }
        }

        internal void Enqueue(Action action)
        {
            _queue.Add(action);
        }
    }

    /// <summary>
    /// Posts work onto a looper's queue.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// A handler of the given looper.
        /// </summary>
        public Handler(Looper looper)
        {
            Looper = looper;
        }

        /// <summary>The looper this handler posts to.</summary>
        public Looper Looper { get; }

        /// <summary>
        /// Queues an action.
        /// </summary>
        public bool Post(Action action)
        {
            Looper.Enqueue(action);
            return true;
        }

        /// <summary>
        /// Queues an action after a delay in milliseconds.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => Looper.Enqueue(action));
            return true;
        }
    }

    /// <summary>
    /// A thread that runs its own looper.
    /// </summary>
    public class HandlerThread : Java.Lang.Object
    {
        private readonly Thread _thread;
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim();
        private Looper _looper;

        /// <summary>
        /// A named looper thread (not started).
        /// </summary>
        public HandlerThread(string name)
        {
            _thread = new Thread(Run) { Name = name, IsBackground = true };
        }

        /// <summary>
        /// The thread's looper; waits until the thread has made it.
        /// </summary>
        public Looper Looper
        {
            get
            {
                _ready.Wait();
                return _looper;
            }
        }

        /// <summary>
        /// Starts the thread.
        /// </summary>
        public void Start()
        {
            _thread.Start();
        }

        private void Run()
        {
            Looper.Prepare();
            _looper = Looper.MyLooper();
            _ready.Set();
            Looper.Loop();
        }
    }

    /// <summary>
    /// A connection to a bound service.
    /// </summary>
    public interface IBinder
    {
    }

    /// <summary>
    /// Base of local binders.
    /// </summary>
    public class Binder : Java.Lang.Object, IBinder
    {
    }
}

namespace Java.IO
{
    /// <summary>
    /// java.io.File.
    /// </summary>
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// A file at a path.
        /// </summary>
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        /// <summary>The full path.</summary>
        public string AbsolutePath { get; }
    }
}
