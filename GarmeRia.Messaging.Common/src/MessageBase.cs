namespace GarmeRia.Messaging.Common
{
    /// <summary>
    /// Base of every message sent through an <see cref="Services.IMessagingService"/>; a message is
    /// delivered to the subscribers of its own type.
    /// </summary>
    public abstract class MessageBase
    {
    }
}
