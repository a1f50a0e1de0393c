using System;
using System.IO;
using System.Threading;
using CATI.Core;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Services;
using GarmeRia.Database.RelationalSqLite;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Messaging.Xamarin;
using Xunit;

namespace CATI.Tests.App
{
    /// <summary>
    /// The hourly reminders of <see cref="AppPeriodicCheckService"/>: an hour after the last
    /// acknowledgement (kept in the app's key-value table) a running check asks for the poll refresh,
    /// and for the upgrade only when the version check found one (the upgrade dialog's test shows that
    /// one through the app); with none it only starts the next hour; paused checks stay quiet.
    /// </summary>
    public class AppPeriodicCheckServiceTests : IDisposable
    {
        private const string UpgradeKey = "UpgradeReminderAcknowledgedAt";
        private readonly string _folder = Directory.CreateTempSubdirectory("periodic-").FullName;
        private readonly AppUpdateType _updateType = CatiApp.Config.UpateType;

        /// <summary>Puts the app's update type back and removes the table's folder.</summary>
        public void Dispose()
        {
            CatiApp.Config.UpateType = _updateType;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TheRemindersFireOnlyWhileRunningAndTheUpgradeOneAsksOnlyForAKnownUpgrade()
        {
            var db = new DatabaseFactoryMobileSqLiteAsync().GetRelationalBuilder().Build(_folder, "Cati.db");
            db.CreateTable<KeyValueSql>();
            var storage = new KeyValueStorageSql(db.GetTable<KeyValueSql>(false));
            var messaging = new MessagingServiceXamarin();
            var service = new AppPeriodicCheckService(messaging, new MessagesTimerService(messaging), storage);
            var upgrade = new SemaphoreSlim(0);
            var refresh = new SemaphoreSlim(0);
            messaging.Subscribe<AppUpgradeNeeded>(this, (s, m) => upgrade.Release());
            messaging.Subscribe<AppPollRefreshNeeded>(this, (s, m) => refresh.Release());

            void AlmostAnHourAgo()
            {
                storage.PutDateTime(UpgradeKey, DateTime.UtcNow.AddHours(-1).AddSeconds(1));
                storage.PutDateTime("PollDataVerifiedAt", DateTime.UtcNow.AddHours(-1).AddSeconds(1));
            }

            // Paused before their hour is over, the checks stay quiet.
            CatiApp.Config.UpateType = AppUpdateType.None;
            AlmostAnHourAgo();
            service.ResumeChecks();
            service.PauseChecks();
            Assert.False(refresh.Wait(2000));

            // Running, both fire: the poll one asks for a refresh; with no upgrade known, the upgrade
            // one asks nothing and only starts the next hour.
            AlmostAnHourAgo();
            service.ResumeChecks();
            Assert.True(refresh.Wait(5000));
            Assert.False(upgrade.Wait(1000));
            Assert.False(service.HasUpgradeTimerExpired());
        }
    }
}
