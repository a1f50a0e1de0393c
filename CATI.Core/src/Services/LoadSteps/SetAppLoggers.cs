/*
 * Prepares logging at startup: it collects app, install, session and device details into
 * CatiApp.LogData. It then installs the logger that Log writes to, and logs a start banner with
 * the install and session ids. SetBasicLogDataAsync must run before the banner, because it creates
 * the database and assigns the new SessionId that the banner prints. Any exception is logged, and
 * the step still returns true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Core.Reporting;
using GarmeRia.Core.Services;
using GarmeRia.Core.Storage;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.FileSystem.Common;
using CATI.Core.Models;
using CATI.Core.Reporting;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using DeviceInfo = GarmeRia.Core.Storage.DeviceInfo;

namespace CATI.Core.Services.LoadSteps
{
    public class SetAppLoggers : LoadStep
    {
        public CatiApp CatiApp { get; }
        public IInversionOfControl Ioc { get; }

        public SetAppLoggers(CatiApp app, IInversionOfControl ioc) : base(app)
        {
            CatiApp = app;
            Ioc = ioc;
        }

        public override async Task<bool> LoadAsync()
        {
            try
            {
                await SetBasicLogDataAsync();
                SetAllLoggers();

                var resources = (AppDatabase) Ioc.TryGet(typeof(AppDatabase));
                // InstallId and SessionId printed here are the values SetBasicLogDataAsync set on
                // the same AppDatabase instance just above.
                Log.Info(
                    $"***** App Start {DateTime.UtcNow} - {resources.InstallId} / {resources.SessionId} *****");
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step SetAppLoggers", e);
            }

            return true;
        }

        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingStarted;
            if (CatiApp.Config.Debug)
            {
                msg = msg + " (SetAppLoggers)";
            }

            return msg;
        }

        /// <summary>
        /// Builds the extra log data in order: the App, then InstallId, then SessionId, then
        /// Device, each added under its own key.
        /// </summary>
        private async Task SetBasicLogDataAsync()
        {
            IFileSystemMobile fileSystem = (IFileSystemMobile) Ioc.TryGet(typeof(IFileSystemMobile));
            if (fileSystem != null)
            {
                // The transfer log is cleared at each start whenever a file system is available.
                DataTransferHelper.DeleteTransferLog(fileSystem);
            }

            //setup the data used in NLog
            AppInfo appInfo = new AppInfo()
            {
                App = "GpCati",
                Debug = false,
                Store = StoreEnum.Weblink.ToString(),
                Version = 641.ToString()
            };
            // The App entry carries fixed literals for the name, store and version, and Debug
            // false, rather than values read from CatiApp.Config.
            CatiApp.LogData.AddExtraData("App", appInfo);

            AppDatabase appDatabase = (AppDatabase) Ioc.TryGet(typeof(AppDatabase));
            if (appDatabase != null)
            {
                // InstallId is read only after CreateDatabaseAsync completes.
                await appDatabase.CreateDatabaseAsync();

                CatiApp.LogData.AddExtraData("InstallId", appDatabase.InstallId);
            }
            else
            {
                Log.Error($"LoadStepSetAppLoggers: Unable to obtain an AppDatabase object from the IInversionOfControl");
            }

            // A new GUID on each start gives each launch its own SessionId, which is stored on the
            // database object and in the log data.
            appDatabase.SessionId = Guid.NewGuid().ToString();
            CatiApp.LogData.AddExtraData("SessionId", appDatabase.SessionId);

            var deviceInfo = (IDeviceInfo) Ioc.TryGet(typeof(IDeviceInfo));
            if (deviceInfo == null)
            {
                Log.Error($"LoadStepSetAppLoggers: Unable to obtain an IDeviceInfo object from the IInversionOfControl");
            }
            else
            {
                // Only the OS, OS version, manufacturer and model are copied into the log data.
                DeviceInfo myDeviceInfo = new DeviceInfo()
                {
                    OS = deviceInfo.Os,
                    Version = deviceInfo.OsVersion,
                    Manufacturer = deviceInfo.Manufacturer,
                    Model = deviceInfo.Model,
                };
                CatiApp.LogData.AddExtraData("Device", myDeviceInfo);
            }
        }

        /// <summary>
        /// Collects the available loggers and installs them on Log. A single logger is installed
        /// directly, several are wrapped in a LoggerMultiLog from the container, and with none Log
        /// keeps its current logger.
        /// </summary>
        private void SetAllLoggers()
        {
            List<ILogger> loggers = new List<ILogger>(); //hold onto all the loggers

            NLogCati cati = (NLogCati) Ioc.TryGet(typeof(NLogCati));
            if (cati != null)
            {
                loggers.Add(cati);
            }

            if (loggers.Count == 1)
            {
                // With exactly one logger no wrapper is needed, so it is installed directly.
                Log.SetLogger(loggers[0]);
            }
            else if (loggers.Count > 0)
            {
                var multiLog = Ioc.Get<LoggerMultiLog>();
                foreach (var singleLog in loggers)
                {
                    multiLog.Add(singleLog);
                }

                Log.SetLogger(multiLog);
            }
        }
    }
}
