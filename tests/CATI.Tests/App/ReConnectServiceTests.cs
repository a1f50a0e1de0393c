/*
 * Builds an AppDatabase in a temporary folder through a file-system proxy, feeds the
 * ReConnectService four records for two polls at hour offsets from a fixed start, and checks the
 * per-poll order, the totals, the window counts and the pending counts per poll. The constructor
 * clears the earlier run's database first, and Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CATI.Core.Services;
using CATI.Core.Storage;
using GarmeRia.FileSystem.Common;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Impl;
using Xunit;

namespace CATI.Tests.App
{
    /// <summary>
    /// The callback list and the footer badges read the reconnect table: per poll, ordered by
    /// return time, and counted by kind inside a time window.
    /// </summary>
    public class ReConnectServiceTests : IDisposable
    {
        /// <summary>
        /// A Guid makes the folder unique, so xUnit's new instance for each test gets its own
        /// database file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cati-reconnect-" + Guid.NewGuid().ToString("N"));

        /// <summary>A file system whose app directory is the test's folder.</summary>
        public class Folder : DispatchProxy
        {
            public string Path { get; set; }

            /// <summary>
            /// Only GetAppDirectory is answered. Any other file-system call throws with the
            /// member's name, so a path that needs more than the folder fails loudly instead of
            /// getting null.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IFileSystemMobile.GetAppDirectory) ? Path : throw new NotSupportedException(targetMethod.Name);
        }

        public ReConnectServiceTests()
        {
            // AppDatabase keeps its open database in a static field: an app run earlier in this process left its own there.
            CATI.Tests.Support.DeviceHost.ForgetEarlierRun();
            // The folder must exist before AppDatabase creates its database in it.
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task RecordsAreListedPerPollAndCountedByKindInsideTheWindow()
        {
            var fileSystem = DispatchProxy.Create<IFileSystemMobile, Folder>();
            ((Folder)(object)fileSystem).Path = _folder;
            var database = new AppDatabase(fileSystem);
            await database.CreateDatabaseAsync();
            var service = new ReConnectService(database, fileSystem, new SurveyProcessor(new QuavivioProcessorActionExecuter()));

            // A fixed start lets each retry time be checked exactly as an hour offset.
            var start = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            async Task Add(long pollId, EReContactType type, double hours) =>
                Assert.True(await service.AddAsync(new ReConnectRecord { PollId = pollId, ReContactType = type, RetryDateTimeUtc = start.AddHours(hours) }));
            // The records are added out of time order (5, 2, 0.5, 1 hours), so a sorted list
            // cannot come from insertion order. Poll 7 gets callbacks at 1 and 5 and an
            // appointment at 2; poll 8 gets a callback at 0.5.
            await Add(7, EReContactType.Callback, 5);
            await Add(7, EReContactType.Appointment, 2);
            await Add(8, EReContactType.Callback, 0.5);
            await Add(7, EReContactType.Callback, 1);

            var poll7 = await service.GetCallbackInterviewsAsync(7);
            // Poll 7's list includes its appointment at 2 hours, so kinds are not filtered here,
            // only ordered: 1, 2, 5.
            Assert.Equal(new[] { 1d, 2d, 5d }, poll7.Select(r => (r.RetryDateTimeUtc.Value - start).TotalHours));
            Assert.Equal(4, (await service.GetCallbackInterviewsAsync()).Count);

            // The window of 0 to 3 hours holds the callbacks at 0.5 and 1, so the count is 2; the
            // callback at 5 falls outside it.
            Assert.Equal(2, await service.GetCallBacksInbetweenAsync(start, start.AddHours(3)));
            Assert.Equal(1, await service.GetAppointmentsInbetweenAsync(start, start.AddHours(3)));
            Assert.Equal(0, await service.GetAppointmentsInbetweenAsync(start.AddHours(3), start.AddHours(6)));

            var pending = await service.GetPendingCallbackPollsAsync();
            // Poll 7 counts 3, its appointment included, and poll 8 counts 1, expected in that
            // order.
            Assert.Equal(new[] { (7L, 3), (8L, 1) }, pending.Select(p => (p.PollId, p.Count)));
        }
    }
}
