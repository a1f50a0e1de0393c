// Stand-in for the Android.Telephony part of Mono.Android: the call state is set by the host and passed to the registered listeners.
using System;
using System.Collections.Generic;

namespace Android.Telephony
{
    /// <summary>Call states.</summary>
    public enum CallState
    {
        /// <summary>No call.</summary>
        Idle = 0,
        /// <summary>Ringing.</summary>
        Ringing = 1,
        /// <summary>In a call.</summary>
        Offhook = 2,
    }

    /// <summary>What a phone state listener hears.</summary>
    [Flags]
    public enum PhoneStateListenerFlags
    {
        /// <summary>Nothing (stop listening).</summary>
        None = 0,
        /// <summary>Signal strength.</summary>
        SignalStrength = 0x100,
        /// <summary>Call state.</summary>
        CallState = 0x20,
    }

    /// <summary>
    /// A signal strength reading.
    /// </summary>
    public class SignalStrength : Java.Lang.Object
    {
        /// <summary>Level 0 to 4.</summary>
        public int Level { get; set; } = 4;
    }

    /// <summary>
    /// The old-style listener of phone state.
    /// </summary>
    [Obsolete("Deprecated in API 31; use TelephonyCallback.")]
    public class PhoneStateListener : Java.Lang.Object
    {
        /// <summary>Called when the call state changes.</summary>
        public virtual void OnCallStateChanged(CallState state, string phoneNumber)
        {
        }
    }

    /// <summary>
    /// Base of listeners registered with RegisterTelephonyCallback.
    /// </summary>
    public class TelephonyCallback : Java.Lang.Object
    {
        /// <summary>Hears call states.</summary>
        public interface ICallStateListener
        {
            /// <summary>Called when the call state changes.</summary>
            void OnCallStateChanged(int state);
        }

        /// <summary>Hears signal strengths.</summary>
        public interface ISignalStrengthsListener
        {
            /// <summary>Called when the signal strength changes.</summary>
            void OnSignalStrengthsChanged(SignalStrength signalStrength);
        }
    }

    /// <summary>
    /// The phone's telephony state; the host sets <see cref="CallState"/> and the listeners hear it.
    /// </summary>
    public class TelephonyManager : Java.Lang.Object
    {
        private readonly Dictionary<TelephonyCallback, Java.Util.Concurrent.IExecutorService> _callbacks = new Dictionary<TelephonyCallback, Java.Util.Concurrent.IExecutorService>();
#pragma warning disable CS0618
        private readonly List<PhoneStateListener> _listeners = new List<PhoneStateListener>();
#pragma warning restore CS0618
        private CallState _callState;

        /// <summary>The call state; setting it tells the listeners.</summary>
        public CallState CallState
        {
            get => _callState;
            set
            {
                _callState = value;
                foreach (var entry in _callbacks)
                {
                    if (entry.Key is TelephonyCallback.ICallStateListener listener)
                    {
                        entry.Value.Execute(() => listener.OnCallStateChanged((int)value));
                    }
                }

#pragma warning disable CS0618
                foreach (var listener in _listeners)
                {
                    listener.OnCallStateChanged(value, string.Empty);
                }
#pragma warning restore CS0618
            }
        }

        /// <summary>Registers a callback run on an executor.</summary>
        public void RegisterTelephonyCallback(Java.Util.Concurrent.IExecutorService executor, TelephonyCallback callback)
        {
            _callbacks[callback] = executor;
        }

        /// <summary>Unregisters a callback.</summary>
        public void UnregisterTelephonyCallback(TelephonyCallback callback)
        {
            _callbacks.Remove(callback);
        }

        /// <summary>Starts (or with None stops) an old-style listener.</summary>
#pragma warning disable CS0618
        public void Listen(PhoneStateListener listener, PhoneStateListenerFlags events)
#pragma warning restore CS0618
        {
            _listeners.Remove(listener);
            if (events.HasFlag(PhoneStateListenerFlags.CallState))
            {
                _listeners.Add(listener);
            }
        }
    }
}
