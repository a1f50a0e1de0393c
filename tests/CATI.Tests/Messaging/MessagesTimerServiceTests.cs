/*
 * Runs a MessagesTimerService on a real MessagingServiceXamarin. A subscription records the Id of
 * each arriving message and releases a semaphore, so the test can wait for a firing and count
 * firings.
 */
using System.Threading;
using GarmeRia.Messaging.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Messaging.Xamarin;
using Xunit;

namespace CATI.Tests.Messaging
{
    /// <summary>
    /// The periodic checks rest on <see cref="MessagesTimerService"/>: a running timer sends its
    /// message once it runs out, a cancelled one never does.
    /// </summary>
    public class MessagesTimerServiceTests
    {
        /// <summary>
        /// The Id tells which timer's message arrived.
        /// </summary>
        private class Check : MessageBase { public string Id; }

        [Fact]
        public void TimerSendsItsMessageUnlessCancelled()
        {
            var messaging = new MessagingServiceXamarin();
            var timers = new MessagesTimerService(messaging);
            var fired = new SemaphoreSlim(0);
            string got = null;
            messaging.Subscribe<Check>(this, (s, m) => { got = m.Id; fired.Release(); });

            // Cancelled right after it starts, so its message must never arrive. The 400 ms check
            // at the end covers this.
            timers.StartTimer("cancelled", new Check { Id = "cancelled" }, 0.2, false);
            timers.CancelTimer("cancelled");
            Assert.False(timers.HasTimer("cancelled"));

            timers.StartTimer("upgrade", new Check { Id = "upgrade" }, 0.05, false);
            Assert.True(timers.HasTimer("upgrade"));
            Assert.True(fired.Wait(5000));
            Assert.Equal("upgrade", got);
            Assert.False(timers.HasTimer("upgrade"));
            // No second release within 400 ms: the fired timer does not fire again, and the
            // cancelled one stays silent.
            Assert.False(fired.Wait(400));
        }
    }
}
