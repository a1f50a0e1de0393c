using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AndroidHost;

namespace CATI.Tests.Support
{
    /// <summary>
    /// Starts the app in this process as the device stand-in does (stubs/AndroidHost): its launcher
    /// activity created by name on a main-looper thread, its settings pointed at a server, online, with
    /// no location. Gives a test the screen as text and the user's taps, typing and back button.
    /// One at a time per process: Android's main looper and Xamarin.Forms' current application are
    /// process-wide, so tests that use it must not run in parallel with each other.
    /// </summary>
    public class DeviceHost : IDisposable
    {
        private readonly bool _temporary;

        /// <summary>
        /// Starts the app against the server, with its storage in the data folder (a new temporary
        /// folder, removed on dispose, when none is given).
        /// </summary>
        public DeviceHost(ServerFixture server, string dataFolder = null)
        {
            _temporary = dataFolder == null;
            ForgetEarlierRun();
            Device = new AndroidDevice(dataFolder ?? Path.Combine(Path.GetTempPath(), "devicehost-" + Guid.NewGuid().ToString("N")));
            Device.SetEndpoints(server.RestUrl, server.GrpcUrl);
            Device.SetOnline(true);
            Device.SetLocation(null, null);
            Device.Start();
        }

        /// <summary>
        /// Android starts the app in a new process, with none of an earlier run's static state. The app
        /// keeps its open databases (and the translator's folder) in static fields, which in this shared
        /// test process would still point at an earlier device's storage; they are emptied so that the app
        /// opens this device's own.
        /// </summary>
        internal static void ForgetEarlierRun()
        {
            var handles = new[] { "IDatabaseRelational", "KeyValueStorageSql", "FolderPaths" };
            var app = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("CATI.") || a.GetName().Name.StartsWith("GarmeRia."));
            foreach (var type in app.SelectMany(a => a.GetTypes()))
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.IsLiteral && !type.ContainsGenericParameters && handles.Contains(field.FieldType.Name))
                    {
                        field.SetValue(null, null);
                    }
                }
            }
        }

        /// <summary>The device: its storage, network, location and main thread.</summary>
        public AndroidDevice Device { get; }

        /// <summary>The current page as text.</summary>
        public string Screen()
        {
            return Device.ScreenText();
        }

        /// <summary>Taps what shows the text.</summary>
        public void Tap(string text)
        {
            Device.Run(() => AndroidHost.Screen.Tap(Device.Page, text));
        }

        /// <summary>Types the text into the field named by its placeholder, x:Name or AutomationId.</summary>
        public void Type(string field, string text)
        {
            Device.Run(() => AndroidHost.Screen.Type(Device.Page, field, text));
        }

        /// <summary>Presses the back button.</summary>
        public void Back()
        {
            Device.Back();
        }

        /// <summary>
        /// Waits until the screen shows the text and returns the screen; throws with the last screen
        /// when the time runs out.
        /// </summary>
        public string WaitFor(string text, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var screen = Screen();
                if (screen.Contains(text, StringComparison.OrdinalIgnoreCase))
                {
                    return screen;
                }

                if (watch.Elapsed > timeout)
                {
                    throw new TimeoutException($"The screen did not show \"{text}\" within {timeout}. It shows:{System.Environment.NewLine}{screen}");
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>Stops the app and removes a temporary data folder.</summary>
        public void Dispose()
        {
            Device.Stop();
            EndProcess();
            if (_temporary)
            {
                try
                {
                    Directory.Delete(Device.DataFolder, true);
                }
                catch (IOException)
                {
                    // The stopped app's last background write (a log line) can land while the
                    // folder goes; the temporary folder then stays behind.
                }
            }
        }

        /// <summary>
        /// Android ends the app's process with the app; here the process goes on to the next start, so the
        /// app's process-wide state goes instead: its static settings, connection pool and upload alarm (its
        /// static database handles go at the next start, in ForgetEarlierRun).
        /// </summary>
        private static void EndProcess()
        {
            // The app's upload alarm goes with it; its upload service's running mark too.
            var alarms = typeof(GarmeRia.DataTransfer.Android.Services.ForegroundServiceAlarmManagerImpl<CATI.Droid.DataTransferUploadService>);
            var runs = (System.Collections.Generic.Dictionary<int, int>)alarms.GetField("_runs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (runs)
            {
                runs.Clear();
            }

            typeof(GarmeRia.DataTransfer.Android.Services.UploadService).GetField("_running", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            SQLite.SQLiteAsyncConnection.ResetPool();
            CATI.Core.CatiApp.Config = CATI.Core.Services.InterviewerAppService.CreateDefaultConfigValue();
            CATI.Core.CatiApp.DebugWarningChecked = false;
        }
    }
}
