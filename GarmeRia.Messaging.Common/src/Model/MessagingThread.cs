namespace GarmeRia.Messaging.Common.Model
{
    /// <summary>
    /// The thread on which a sent message reaches its subscribers.
    /// </summary>
    public enum MessagingThread
    {
        /// <summary>The sender's own thread (the default).</summary>
        Auto = 0,
        /// <summary>The sender's own thread.</summary>
        Current = Auto,
        /// <summary>The sender's own thread.</summary>
        SAME = Auto,
        /// <summary>The UI (main) thread.</summary>
        MainThread = 1,
        /// <summary>The UI (main) thread.</summary>
        UserInterface = MainThread,
        /// <summary>A thread-pool thread; the sender does not wait.</summary>
        Background = 2
    }
}
