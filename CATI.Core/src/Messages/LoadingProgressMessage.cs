/*
 * Immutable message reporting a loading state, a numeric progress value and a text message, all
 * set once by the constructor.
 */
using System;
using GarmeRia.Messaging.Common;

namespace CATI.Core.Messages
{
    public class LoadingProgressMessage : MessageBase
    {
        public LoadingProgressState State { get; }
        public double Progress { get; }
        public string Message { get; }

        public LoadingProgressMessage(LoadingProgressState state, double progress, string msg)
        {
            State = state;
            Progress = progress;
            Message = msg;
        }
    }
}
