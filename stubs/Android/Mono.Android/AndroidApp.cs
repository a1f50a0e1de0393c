// Stand-in for the Android.App part of Mono.Android: activities, the application, services, notifications, alarms and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// The application; its context is set by the host when the process starts.
    /// </summary>
    public class Application : ContextWrapper
    {
        /// <summary>The application context.</summary>
        public static Context Context { get; set; } = new Application();
    }

    /// <summary>
    /// A screen of the app. The host calls its lifecycle methods.
    /// </summary>
    public class Activity : ContextWrapper
    {
        /// <summary>Whether the activity was finished.</summary>
        public bool IsFinishing { get; private set; }

        /// <summary>Permission requests made so far (the host may answer them through OnRequestPermissionsResult).</summary>
        public List<string[]> RequestedPermissions { get; } = new List<string[]>();

        /// <summary>Called when the activity is created.</summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>Called when the activity becomes visible.</summary>
        protected virtual void OnStart()
        {
        }

        /// <summary>Called when the activity is no longer visible.</summary>
        protected virtual void OnStop()
        {
        }

        /// <summary>Called with a new intent for a running activity.</summary>
        protected virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>Called when memory runs low.</summary>
        public virtual void OnLowMemory()
        {
        }

        /// <summary>Called with the answers to a permission request.</summary>
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        /// <summary>Asks for permissions: recorded, and answered as granted on this device (later, on the main looper when there is one).</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            RequestedPermissions.Add(permissions);
            var results = Array.ConvertAll(permissions, p => Android.Content.PM.Permission.Granted);
            if (Looper.MainLooper == null)
            {
                OnRequestPermissionsResult(requestCode, permissions, results);
                return;
            }

            new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>Called when the user presses back: finishes the activity.</summary>
        public virtual void OnBackPressed()
        {
            IsFinishing = true;
        }

        /// <summary>Finishes this activity and those below it in its task.</summary>
        public void FinishAffinity()
        {
            IsFinishing = true;
        }

        /// <summary>Calls <see cref="OnCreate"/> as Android does.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        /// <summary>Calls <see cref="OnStart"/> as Android does.</summary>
        public void PerformStart()
        {
            OnStart();
        }

        /// <summary>Calls <see cref="OnStop"/> as Android does.</summary>
        public void PerformStop()
        {
            OnStop();
        }
    }

    /// <summary>
    /// A component that runs without a screen.
    /// </summary>
    public class Service : ContextWrapper
    {
        /// <summary>Called when the service is created.</summary>
        public virtual void OnCreate()
        {
        }

        /// <summary>Called when the service is destroyed.</summary>
        public virtual void OnDestroy()
        {
        }

        /// <summary>Called with each start request.</summary>
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        /// <summary>Called when a client binds.</summary>
        public virtual IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>Stops the service.</summary>
        public void StopSelf()
        {
            StopService(new Intent(this, GetType()));
        }

        /// <summary>Stops the service for a start id.</summary>
        public bool StopSelfResult(int startId)
        {
            return StopService(new Intent(this, GetType()));
        }

        /// <summary>Shows the service's ongoing notification.</summary>
        public void StartForeground(int id, Notification notification)
        {
            NotificationManager.FromContext(this).Notify(id, notification);
        }
    }

    /// <summary>What the system does when a started service is killed.</summary>
    public enum StartCommandResult
    {
        /// <summary>Do not recreate.</summary>
        NotSticky = 2,
        /// <summary>Recreate.</summary>
        Sticky = 1,
    }

    /// <summary>Flags of a start request.</summary>
    [Flags]
    public enum StartCommandFlags
    {
        /// <summary>Redelivered intent.</summary>
        Redelivery = 1,
        /// <summary>Retried start.</summary>
        Retry = 2,
    }

    /// <summary>Flags of a pending intent.</summary>
    [Flags]
    public enum PendingIntentFlags
    {
        /// <summary>Usable once.</summary>
        OneShot = 0x40000000,
        /// <summary>Replaces the extras of an existing matching pending intent.</summary>
        UpdateCurrent = 0x08000000,
        /// <summary>Mutable.</summary>
        Mutable = 0x02000000,
    }

    /// <summary>
    /// An intent to run later on the app's behalf.
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, Intent intent, bool broadcast)
        {
            Context = context;
            Intent = intent;
            IsBroadcast = broadcast;
        }

        /// <summary>The context it was made with.</summary>
        public Context Context { get; }

        /// <summary>The intent.</summary>
        public Intent Intent { get; }

        /// <summary>Whether it sends a broadcast (else starts an activity).</summary>
        public bool IsBroadcast { get; }

        /// <summary>A pending intent that starts an activity.</summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent, false);
        }

        /// <summary>A pending intent that sends a broadcast.</summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent, true);
        }

        /// <summary>Performs the operation now.</summary>
        public void Send()
        {
            if (!IsBroadcast)
            {
                Context.StartActivity(Intent);
                return;
            }

            var receiver = (BroadcastReceiver)Activator.CreateInstance(Intent.ComponentType);
            receiver.OnReceive(Context, Intent);
        }
    }

    /// <summary>Importance of a notification channel.</summary>
    public enum NotificationImportance
    {
        /// <summary>Default.</summary>
        Default = 3,
    }

    /// <summary>
    /// A notification channel.
    /// </summary>
    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>A channel with id, name and importance.</summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        /// <summary>Id.</summary>
        public string Id { get; }
        /// <summary>Name.</summary>
        public string Name { get; }
        /// <summary>Importance.</summary>
        public NotificationImportance Importance { get; }
        /// <summary>Description.</summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// A notification.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        /// <summary>Channel id.</summary>
        public string ChannelId { get; private set; }
        /// <summary>Title.</summary>
        public string Title { get; private set; }
        /// <summary>Text.</summary>
        public string Text { get; private set; }
        /// <summary>Small icon resource.</summary>
        public int SmallIcon { get; private set; }
        /// <summary>Whether a tap dismisses it.</summary>
        public bool AutoCancel { get; private set; }
        /// <summary>What a tap runs.</summary>
        public PendingIntent ContentIntent { get; private set; }

        /// <summary>
        /// Builds a notification.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            /// <summary>A builder for a channel.</summary>
            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            /// <summary>Sets the small icon.</summary>
            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            /// <summary>Sets auto-cancel.</summary>
            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            /// <summary>Sets the title.</summary>
            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            /// <summary>Sets the text.</summary>
            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            /// <summary>Sets what a tap runs.</summary>
            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            /// <summary>The notification.</summary>
            public Notification Build()
            {
                return _notification;
            }
        }
    }

    /// <summary>
    /// Posts notifications; the host reads the posted ones.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>Channels by id.</summary>
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        /// <summary>Posted notifications by id (a later one with the same id replaces the earlier).</summary>
        public Dictionary<int, Notification> Posted { get; } = new Dictionary<int, Notification>();

        /// <summary>The notification manager of a context.</summary>
        public static NotificationManager FromContext(Context context)
        {
            return (NotificationManager)context.GetSystemService(Context.NotificationService);
        }

        /// <summary>Creates or updates a channel.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            Channels[channel.Id] = channel;
        }

        /// <summary>Posts a notification.</summary>
        public void Notify(int id, Notification notification)
        {
            Posted[id] = notification;
        }
    }

    /// <summary>Kinds of alarm.</summary>
    public enum AlarmType
    {
        /// <summary>Wall-clock time, wakes the device.</summary>
        RtcWakeup = 0,
    }

    /// <summary>
    /// Runs pending intents at a wall-clock time.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        /// <summary>Sends the pending intent at the given Unix time in milliseconds.</summary>
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var delay = Math.Max(0, triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis());
            Task.Delay(TimeSpan.FromMilliseconds(delay)).ContinueWith(_ => operation.Send());
        }
    }

    /// <summary>Declares an activity in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        /// <summary>Java name.</summary>
        public string Name { get; set; }
        /// <summary>Label.</summary>
        public string Label { get; set; }
        /// <summary>Icon.</summary>
        public string Icon { get; set; }
        /// <summary>Theme.</summary>
        public string Theme { get; set; }
        /// <summary>Launcher activity.</summary>
        public bool MainLauncher { get; set; }
        /// <summary>Changes handled by the activity.</summary>
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        /// <summary>Soft input mode.</summary>
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    /// <summary>Declares a service in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        /// <summary>Java name.</summary>
        public string Name { get; set; }
        /// <summary>Label.</summary>
        public string Label { get; set; }
        /// <summary>Permission required to bind.</summary>
        public string Permission { get; set; }
        /// <summary>Exported.</summary>
        public bool Exported { get; set; }
        /// <summary>Foreground service type.</summary>
        public Android.Content.PM.ForegroundService ForegroundServiceType { get; set; }
    }
}

namespace Android.App
{
    /// <summary>Declares the broadcasts a component receives.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        /// <summary>A filter for actions.</summary>
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        /// <summary>The actions.</summary>
        public string[] Actions { get; }
    }
}

namespace Android.Content
{
    /// <summary>Declares a broadcast receiver in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        /// <summary>Enabled.</summary>
        public bool Enabled { get; set; }
        /// <summary>Exported.</summary>
        public bool Exported { get; set; }
    }
}

namespace Android.Content.PM
{
    /// <summary>Foreground service types.</summary>
    [Flags]
    public enum ForegroundService
    {
        /// <summary>Data sync.</summary>
        TypeDataSync = 1,
        /// <summary>Location.</summary>
        TypeLocation = 8,
        /// <summary>Microphone.</summary>
        TypeMicrophone = 128,
    }
}
