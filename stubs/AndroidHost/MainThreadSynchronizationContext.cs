// Stand-in for the synchronization context Xamarin.Android puts on Android's main thread: work posted to it (e.g. the rest of an async method started on the main thread) runs on the main looper.
using System.Threading;
using Android.OS;

namespace AndroidHost
{
    /// <summary>
    /// Posts work to the main looper.
    /// </summary>
    public class MainThreadSynchronizationContext : SynchronizationContext
    {
        /// <summary>Queues the work on the main looper.</summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            new Handler(Looper.MainLooper).Post(() => d(state));
        }

        /// <summary>Runs the work on the main looper and waits for it.</summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                d(state);
                return;
            }

            var done = new ManualResetEventSlim();
            Post(_ =>
            {
                d(state);
                done.Set();
            }, null);
            done.Wait();
        }

        /// <summary>The same context.</summary>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
