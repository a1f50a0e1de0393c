using System;
using System.Collections.Generic;
using System.Threading;

using GarmeRia.Messaging.Common.Model;

namespace GarmeRia.Messaging.Common.Services
{
    /// <summary>
    /// Named timers that send a message through the messaging service when they run out.
    /// </summary>
    public class MessagesTimerService
    {
        private readonly IMessagingService _msgService;
        private readonly Dictionary<string, Timer> _timers = new Dictionary<string, Timer>();

        /// <summary>
        /// Creates the service; expired timers send their message through <paramref name="msgService"/>.
        /// </summary>
        public MessagesTimerService(IMessagingService msgService)
        {
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
        }

        /// <summary>
        /// Starts (or restarts) the timer <paramref name="name"/>: after <paramref name="seconds"/> it
        /// sends <paramref name="message"/> on a background thread, and again every period when
        /// <paramref name="repeat"/> is set.
        /// </summary>
        public void StartTimer(string name, MessageBase message, double seconds, bool repeat)
        {
            var due = TimeSpan.FromSeconds(Math.Max(0, seconds));
            lock (_timers)
            {
                CancelTimer(name);
                var timer = new Timer(_ =>
                {
                    if (!repeat)
                    {
                        lock (_timers)
                        {
                            _timers.Remove(name);
                        }
                    }
                    _msgService.Send(message, MessagingThread.Background);
                });
                _timers[name] = timer;
                timer.Change(due, repeat ? due : Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Stops the timer <paramref name="name"/> if it runs.
        /// </summary>
        public void CancelTimer(string name)
        {
            lock (_timers)
            {
                if (_timers.TryGetValue(name, out var timer))
                {
                    timer.Dispose();
                    _timers.Remove(name);
                }
            }
        }

        /// <summary>
        /// Whether the timer <paramref name="name"/> is running.
        /// </summary>
        public bool HasTimer(string name)
        {
            lock (_timers)
            {
                return _timers.ContainsKey(name);
            }
        }
    }
}
