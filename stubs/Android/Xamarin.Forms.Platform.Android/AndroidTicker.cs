// Stand-in for the animation ticker of Xamarin.Forms.Platform.Android: a 16 ms clock that signals on the main looper.
using System.Diagnostics;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Drives Xamarin.Forms animations.
    /// </summary>
    public class AndroidTicker : Ticker
    {
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private Timer _timer;

        /// <summary>Stops the clock.</summary>
        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }

        /// <summary>Starts the clock.</summary>
        protected override void EnableTimer()
        {
            _timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals(_clock.ElapsedMilliseconds)), null, 0, 16);
        }
    }
}
