/*
 * Starts the upload service's alarm with a subclass that counts each run, waits for at least three
 * runs, then stops the alarm and checks that the count no longer grows.
 */
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.DataTransfer.Android.Services;
using Xunit;

namespace CATI.Tests.DataTransfer
{
    /// <summary>
    /// The alarms of the upload service: started, they run an upload every period; stopped, they
    /// run no more.
    /// </summary>
    public class UploadAlarmTests
    {
        public class CountingUpload : UploadService
        {
            /// <summary>
            /// Static, as the alarm is given the service type rather than an instance; it is
            /// incremented atomically because runs may come from other threads.
            /// </summary>
            public static int Runs;

            public override Task PreUpload()
            {
                Interlocked.Increment(ref Runs);
                return base.PreUpload();
            }
        }

        public class CountingAlarm : ForegroundServiceAlarmManagerImpl<CountingUpload>
        {
            public override int ServiceCode => 7001;
        }

        [Fact]
        public async Task AlarmsRunTheUploadEveryPeriodUntilStopped()
        {
            var context = Android.App.Application.Context;
            new CountingAlarm().Start(context, 100, 0);
            // Waits up to 400 times 50 ms, twenty seconds, for three runs.
            for (var i = 0; i < 400 && Volatile.Read(ref CountingUpload.Runs) < 3; i++)
            {
                await Task.Delay(50);
            }

            Assert.True(CountingUpload.Runs >= 3);

            new CountingAlarm().Stop(context);
            // A short pause lets a run already under way finish before the count is taken.
            await Task.Delay(150);
            var afterStop = CountingUpload.Runs;
            await Task.Delay(400);
            Assert.Equal(afterStop, CountingUpload.Runs);
        }
    }
}
