/*
 * Hosts the Xamarin.Forms app as the launcher activity and provides the Android side of
 * IAppCommunications, which covers immediate and scheduled local notifications. OnCreate publishes
 * the instance through the static Instance property, wires global exception logging, initialises
 * the libraries and Forms, creates two notification channels and loads CatiApp. OnStart and OnStop
 * start and stop the data transfer foreground service, tying it to the activity's visible
 * lifetime. Scheduled notifications go through AlarmManager to the nested NotificationReceiver,
 * which calls the same SendAndroidNotification that ShowNotification uses.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;

using Android.OS;

using AndroidX.Core.App;

using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.FileSystem.NetStandardAndroid;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CATI.Droid;
using CATI.Core;
using CATI.Core.Messages;
using GarmeRia.Device.Android;
using GarmeRia.Device.Extensions;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.UI.Common.Resources.Fonts;
using GarmeRia.UI.Common;

namespace com.garmeria.quaviviointerviewer
{
    /// <summary>
    /// Listing these configuration changes makes Android keep the activity on rotation, resizing
    /// and keyboard changes instead of recreating it, so OnCreate and LoadApplication do not run
    /// again for them.
    /// </summary>
    [Activity(Name = "com.garmeria.quaviviointerviewer.MainActivity", Label = "QuaviVio Interviewer", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Touchscreen, WindowSoftInputMode = Android.Views.SoftInput.AdjustResize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IAppCommunications
    {
        internal static readonly int DATA_ID = 1572666439;
        internal static readonly string NOTIFICATION_CHANNEL_ID = "quaviviointerviewer_notification_channel";
        /// <summary>
        /// NOTIFICATION_ID serves in SendAndroidNotification as both the notification id and the
        /// PendingIntent request code.
        /// </summary>
        internal static readonly int NOTIFICATION_ID = 62301;

        internal static readonly string LOCATION_CHANNEL_ID = "quaviviointerviewer_location_channel";
        internal static readonly int LOCATION_ID = 53349;
        /// <summary>
        /// Created on the first GetFileSystem call and reused for the rest of the process.
        /// </summary>
        private static IFileSystemMobile _fileSystem = null;
        /// <summary>
        /// Assigned in OnCreate and read by other classes such as
        /// AppAccessibilityServicePermissions, so it is null before the first OnCreate and refers
        /// to the newest activity afterwards.
        /// </summary>
        internal static MainActivity Instance { get; private set; }
        public static IFileSystemMobile GetFileSystem()
        {
            if (_fileSystem == null)
            {
                _fileSystem = new FileSystemMobileAndroid();
            }

            return _fileSystem;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            var instanceState = savedInstanceState == null ? "New Instance" : "Resumed Instance";
            Log.Info($"****** Android.MainActivity OnCreate {instanceState} ******");
            
            Instance = this;
            // FormsAppCompatActivity needs the tab and toolbar layouts set before base.OnCreate.
            TabLayoutResource = CATI.Droid.Resource.Layout.Tabbar;
            ToolbarResource = CATI.Droid.Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // Three handlers cover managed unhandled exceptions, unobserved task exceptions and
            // exceptions raised through the Android runtime; each one only logs.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentUnhandledException;
            CATI.Droid.LoadAndroid.InitAndroidLibraris(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Forms must be initialised before LoadApplication builds CatiApp below.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            
            CreateNotificationChannel();
            CreateLocationChannel();

            var loaders = new ILoad[]
           {
                new LoadAndroid(this),
           };

            LoadApplication(new CatiApp(loaders));
        }

        protected override void OnNewIntent(Android.Content.Intent newIntent)
        {
            Log.Info($"****** Android.MainActivity OnNewIntent ******");
            base.OnNewIntent(newIntent);
        }

        protected override void OnStart()
        {
            Log.Info($"****** Android.MainActivity OnStart ******");
            base.OnStart();
            
            Font.SetNestedPath("www/fonts");

            var fileSystem = GetFileSystem();
            var androidVersion = Build.VERSION.SdkInt;
            // Started here and stopped in OnStop; a new DataTransferForegroundService object is
            // created for each call.
            new DataTransferForegroundService().Start(this, 60000L, 5000L);
            // From API 33 posting notifications is a runtime permission, requested on every
            // OnStart while it is not granted. The answer arrives in OnRequestPermissionsResult
            // with request code 0.
            if ((int)Build.VERSION.SdkInt >= 33 && this.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                string[] requestedPermissions = { Android.Manifest.Permission.PostNotifications };
                RequestPermissions(requestedPermissions, 0);
            }
        }
        protected override void OnStop()
        {
            Log.Info($"****** Android.MainActivity OnStop ******");
            base.OnStop();

            var fileSystem = GetFileSystem();
            var androidVersion = Build.VERSION.SdkInt;
            new DataTransferForegroundService().Stop(this);
        }

        public override void OnLowMemory()
        {
            Log.Warning($"****** Andriod.MainActivity OnLowMemory ******");
            base.OnLowMemory();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Log.Info($"****** Android.MainActivity OnRequestPermissionsResult ******");
            // The result goes to both Xamarin.Essentials and GarmeRiaDeviceAndroid, so requests
            // started through either library get their answer.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            GarmeRiaDeviceAndroid.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void AndroidEnvironmentUnhandledException(object sender, RaiseThrowableEventArgs e)
        {
            // Logging sits inside an empty catch so a failure while logging in a crash handler
            // cannot raise a second exception.
            try
            {
                Log.Info($"****** Android.MainActivity AndroidEnvironmentUnhandledException ******");
                Log.Critical("AndroidEnvironmentUnhandledException", e?.Exception);
            }
            catch (Exception)
            {
            }
        }
        private void TaskSchedulerOnUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                Log.Info($"****** Android.MainActivity TaskSchedulerOnUnobservedTaskException ******");
                Log.Critical("TaskSchedulerOnUnobservedTaskException", e?.Exception);
            }
            catch (Exception)
            {
            }
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Log.Info($"****** Android.MainActivity CurrentDomainOnUnhandledException ******");
                // ExceptionObject need not be an Exception; anything else is logged as null.
                Log.Critical("CurrentDomainOnUnhandledException", e?.ExceptionObject as Exception);
            }
            catch (Exception)
            {
            }
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist from API 26, so below that no channel is created.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            var channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, "QuaviVio Interviewer Notifications", NotificationImportance.Default)
            {
                Description = "Messages for QuaviVio Interviewer appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
        private void CreateLocationChannel()
        {
            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            var channel = new NotificationChannel(LOCATION_CHANNEL_ID, "QuaviVio Interviewer Locations", NotificationImportance.Default)
            {
                Description = "Location service information QuaviVio Interviewer appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        public void ShowNotification(string title, string message, IDictionary<string, string> extraData = null)
        {
            try
            {
                var context = Android.App.Application.Context;
                SendAndroidNotification(context, title, message, extraData);
                // After posting, the Forms app is told through its message service, but only when
                // the current Application is a CatiApp.
                CatiApp app = Xamarin.Forms.Application.Current as CatiApp;
                if (app != null)
                {
                    app?.MsgService?.Send(new AppActionMessage(AppAction.NotificationReceived));
                }
            }
            catch (Exception ex)
            {
                Log.Critical("Error while trying to show an android notification", ex);
            }
        }

        internal static void SendAndroidNotification(Android.Content.Context context, string title, string messageBody, IDictionary<string, string> data = null)
        {
            try
            {
                // A null context, or one with no application context, posts nothing and raises no
                // error.
                var ctx = context?.ApplicationContext;
                if (ctx != null)
                {
                    // Tapping the notification relaunches MainActivity as a launcher intent;
                    // SingleTop makes an instance already on top receive OnNewIntent instead of a
                    // new copy being started.
                    var intent = new Android.Content.Intent(ctx, typeof(MainActivity)).AddFlags(Android.Content.ActivityFlags.SingleTop).SetAction(Android.Content.Intent.ActionMain).AddCategory(Android.Content.Intent.CategoryLauncher);

                    // Each entry of data becomes a string extra on the relaunch intent.
                    if (data != null)
                    {
                        foreach (var key in data.Keys)
                        {
                            intent.PutExtra(key, data[key]);
                        }
                    }

                    // From API 31 a PendingIntent must state its mutability, so Mutable is added
                    // there. OneShot lets the intent be used once, and UpdateCurrent replaces the
                    // extras of an earlier one with the same request code.
                    Android.App.PendingIntentFlags flags = (int)Android.OS.Build.VERSION.SdkInt >= 31 ? Android.App.PendingIntentFlags.OneShot | Android.App.PendingIntentFlags.UpdateCurrent | Android.App.PendingIntentFlags.Mutable : Android.App.PendingIntentFlags.OneShot | Android.App.PendingIntentFlags.UpdateCurrent;

                    var pendingIntent = Android.App.PendingIntent.GetActivity(ctx, MainActivity.NOTIFICATION_ID, intent, flags);

                    var notificationBuilder = new Android.App.Notification.Builder(ctx, MainActivity.NOTIFICATION_CHANNEL_ID)
                              .SetSmallIcon(CATI.Droid.Resource.Drawable.iconnotification)//Small icon must be solid color
                              .SetAutoCancel(true)
                              .SetContentTitle(title)
                              .SetContentText(messageBody)
                              .SetContentIntent(pendingIntent);

                    var notificationManager = Android.App.NotificationManager.FromContext(ctx);
                    // Reusing NOTIFICATION_ID makes a new notification replace one still shown
                    // instead of adding a second.
                    notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
                }
            }
            catch (Exception ex)
            {
                Log.Critical("Error while trying to Send Android Notification", ex);
            }
        }

        /// <summary>
        /// Returns an already completed task holding the alert identifier, or null when scheduling
        /// threw.
        /// </summary>
        public Task<string> ScheduleNotification(DateTime timeLocal, string title, string message, IDictionary<string, string> extraData = null)
        {
            string alertIdentifier = null;
            try
            {
                alertIdentifier = ScheduleNotificationViaBroadcaseReceiver(timeLocal, title, message, extraData);
            }
            catch (Exception ex)
            {
                alertIdentifier = null;
                Log.Error("Excessive  catch inside of ScheduleNotification", ex);
            }
            return Task.FromResult(alertIdentifier);
        }

        private string ScheduleNotificationViaBroadcaseReceiver(DateTime timeLocal, string title, string message, IDictionary<string, string> extraData = null)
        {
            Log.Info($"Schedule Notfication via ScheduleNotificationViaBroadcaseReceiver");
            // The random id serves both as the broadcast request code, giving each alarm its own
            // PendingIntent, and as the returned alert identifier.
            int timerId = Rand.Get(1, int.MaxValue);
            var alertIdentifier = timerId.ToString();
            try
            {
                // Only title and message travel with the alarm, and NotificationReceiver reads
                // them back under these keys.
                var intent = new Android.Content.Intent(this, typeof(NotificationReceiver));
                intent.PutExtra("title", title);
                intent.PutExtra("message", message);

                // The delay is worked out in UTC, truncated to whole seconds and added to the
                // device clock. For example, a time 90.7 seconds ahead gives seconds = 90 and a
                // trigger at CurrentTimeMillis() + 90000, while a time already past gives a
                // negative delay.
                var timeUtcNow = System.DateTime.UtcNow;
                var timeUtcAlarm = timeLocal.ToUniversalTime();
                TimeSpan difference = timeUtcAlarm - timeUtcNow;
                var seconds = (long)difference.TotalSeconds;

                var alarmManager = (Android.App.AlarmManager)GetSystemService(Android.Content.Context.AlarmService);

                Android.App.PendingIntentFlags flags = (int)Android.OS.Build.VERSION.SdkInt >= 31 ? Android.App.PendingIntentFlags.Mutable : 0;

                var alarmIntent = Android.App.PendingIntent.GetBroadcast(this, timerId, intent, flags);
                ThreadHelper.RunOnUiThread(() =>
                {
                    // RtcWakeup with SetExactAndAllowWhileIdle fires at the exact wall-clock time
                    // and wakes the device, even while it is idle.
                    alarmManager.SetExactAndAllowWhileIdle(Android.App.AlarmType.RtcWakeup, Java.Lang.JavaSystem.CurrentTimeMillis() + (seconds * 1000), alarmIntent);
                    var debugInfo = "Alarm set In: " + seconds.ToString() + " seconds";
                    Log.Info(debugInfo);
                });


            }
            catch (Exception ex)
            {
                // A failure before the alarm call is posted gives null, which ScheduleNotification
                // passes on.
                alertIdentifier = null;
                Log.Error("Issue scheduling a call back", ex);
            }
            return alertIdentifier;
        }

        /// <summary>
        /// The attribute registers the receiver in the manifest, so the alarm's explicit intent can
        /// reach it.
        /// </summary>
        [BroadcastReceiver]
        public class NotificationReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                try
                {
                    // Missing extras come back as null, and the notification is posted with them
                    // as they are.
                    var title = intent.GetStringExtra("title");
                    var message = intent.GetStringExtra("message");
                    Log.Info($"Show Alert: {title} - {message}");
                    // No data is attached, so tapping this notification opens MainActivity without
                    // extras.
                    MainActivity.SendAndroidNotification(context, title, message, null);
                }
                catch (Exception ex)
                {
                    Log.Error("Caught exception while trying to show an alert", ex);
                }
            }
        }
    }
}
