using System;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common;

namespace GarmeRia.Device.Models
{
    /// <summary>
    /// A failure to get a position, sent through messaging to the subscribers of location errors.
    /// </summary>
    public class LocationErrorMessage : MessageBase
    {
        /// <summary>
        /// Copy constructor.
        /// </summary>
        public LocationErrorMessage(LocationErrorMessage evt)
            : this(evt.Error, evt.Message, evt.Exception)
        { }

        /// <summary>
        /// An error with an optional text and the exception that caused it.
        /// </summary>
        public LocationErrorMessage(LocationError error, string message = null, Exception exception = null)
        {
            Error = error;
            Message = message;
            Exception = exception;
        }

        /// <summary>What went wrong.</summary>
        public LocationError Error { get; }

        /// <summary>A description of the failure, if any.</summary>
        public string Message { get; }

        /// <summary>The exception behind the failure, if any.</summary>
        public Exception Exception { get; }
    }
}
