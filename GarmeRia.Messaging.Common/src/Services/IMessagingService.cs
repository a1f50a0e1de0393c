using System;

using GarmeRia.Messaging.Common.Model;

namespace GarmeRia.Messaging.Common.Services
{
    /// <summary>
    /// Publish/subscribe between parts of the app: a message reaches the subscribers of its own
    /// type only.
    /// </summary>
    public interface IMessagingService
    {
        /// <summary>
        /// Delivers <paramref name="message"/> to every subscriber of its type, on the given thread.
        /// </summary>
        void Send<T>(T message, MessagingThread thread = MessagingThread.Auto) where T : MessageBase;

        /// <summary>
        /// Calls <paramref name="handler"/> for each message of type <typeparamref name="T"/> until
        /// <paramref name="owner"/> unsubscribes.
        /// </summary>
        void Subscribe<T>(object owner, Action<IMessagingService, T> handler) where T : MessageBase;

        /// <summary>
        /// Removes every subscription of <paramref name="owner"/> to messages of type
        /// <typeparamref name="T"/>.
        /// </summary>
        void Unsubscribe<T>(object owner) where T : MessageBase;
    }
}
