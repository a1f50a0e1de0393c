/*
 * Keeps, for each exact message type, a list of owner and handler pairs, all guarded by one lock
 * on the dictionary. Subscribe wraps each typed handler so it takes a MessageBase, and Unsubscribe
 * drops the pairs of an owner. Send finds the list by the message's runtime type, copies it under
 * the lock, then runs the copy outside the lock on the chosen thread. A subscriber to a base
 * message type does not receive derived messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GarmeRia.Core;
using GarmeRia.Messaging.Common;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;

using Xamarin.Forms;

namespace GarmeRia.Messaging.Xamarin
{
    /// <summary>
    /// The app's messaging service: keeps the subscribers of each message type with their owner,
    /// and reaches the UI thread through Xamarin.Forms' <see cref="Device"/>.
    /// </summary>
    public class MessagingServiceXamarin : IMessagingService
    {
        private readonly Dictionary<Type, List<KeyValuePair<object, Action<IMessagingService, MessageBase>>>> _subscribers =
            new Dictionary<Type, List<KeyValuePair<object, Action<IMessagingService, MessageBase>>>>();

        /// <inheritdoc/>
        public void Send<T>(T message, MessagingThread thread = MessagingThread.Auto) where T : MessageBase
        {
            List<KeyValuePair<object, Action<IMessagingService, MessageBase>>> handlers;
            lock (_subscribers)
            {
                if (!_subscribers.TryGetValue(message.GetType(), out var list))
                {
                    // With no subscribers the message is dropped at once, with no thread switch.
                    return;
                }
                // Handlers run on a copy, so a handler that subscribes or unsubscribes does not
                // change the list being walked, and the lock is not held while handlers run.
                handlers = list.ToList();
            }

            Action deliver = () =>
            {
                foreach (var handler in handlers)
                {
                    try
                    {
                        handler.Value(this, message);
                    }
                    catch (Exception ex)
                    {
                        // One failing subscriber does not keep the message from the others.
                        Log.Error($"Message handler for {message.GetType().Name} threw", ex);
                    }
                }
            };

            // Auto, Current and SAME are all 0, so they fall to the default case and deliver on
            // the caller's thread before Send returns.
            switch (thread)
            {
                case MessagingThread.MainThread:
                    Device.BeginInvokeOnMainThread(deliver);
                    break;
                case MessagingThread.Background:
                    Task.Run(deliver);
                    break;
                default:
                    deliver();
                    break;
            }
        }

        /// <inheritdoc/>
        public void Subscribe<T>(object owner, Action<IMessagingService, T> handler) where T : MessageBase
        {
            lock (_subscribers)
            {
                if (!_subscribers.TryGetValue(typeof(T), out var list))
                {
                    list = new List<KeyValuePair<object, Action<IMessagingService, MessageBase>>>();
                    _subscribers[typeof(T)] = list;
                }
                // The cast holds because Send only looks up the list whose key is the message's
                // runtime type. Each call adds a new entry, even for an owner already subscribed.
                list.Add(new KeyValuePair<object, Action<IMessagingService, MessageBase>>(owner, (s, m) => handler(s, (T)m)));
            }
        }

        /// <inheritdoc/>
        public void Unsubscribe<T>(object owner) where T : MessageBase
        {
            lock (_subscribers)
            {
                if (_subscribers.TryGetValue(typeof(T), out var list))
                {
                    // Every entry whose owner equals the given one is removed; the emptied list
                    // stays in the dictionary.
                    list.RemoveAll(s => Equals(s.Key, owner));
                }
            }
        }
    }
}
