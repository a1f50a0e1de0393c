using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeRia.Core.Extensions
{
    /// <summary>
    /// Debouncing of handlers: a burst of calls runs the handler once, after the calls pause.
    /// </summary>
    public static class DebounceExtensions
    {
        /// <summary>
        /// Returns a handler that runs <paramref name="action"/> with the arguments of the last
        /// call once <paramref name="milliseconds"/> have passed without another call.
        /// </summary>
        public static Action<T1, T2> Debounce<T1, T2>(this Action<T1, T2> action, int milliseconds)
        {
            CancellationTokenSource last = null;
            return (arg1, arg2) =>
            {
                last?.Cancel();
                var current = last = new CancellationTokenSource();
                Task.Delay(milliseconds, current.Token).ContinueWith(task =>
                {
                    if (!task.IsCanceled)
                    {
                        action(arg1, arg2);
                    }
                }, TaskScheduler.Default);
            };
        }
    }
}
