using System;

namespace GarmeRia.Device.Services.DeviceEvents
{
    public enum CallEvent
    {
        /// <summary>
        /// Only -1 to 2 have names; other integers still cast without error.
        /// </summary>
        Invalid = -1,   /// <summary>Unknown Value</summary>
        Idle = 0,       /// <summary>IDLE - No telephone call is in progress.</summary>
        Ringing = 1,    /// <summary>RINGING - A phone call is incoming.</summary>
        OffHook = 2     /// <summary>OFF_HOOK - GSM is in a call.</summary>
    }

    /// <summary>
    /// Container to track single instance of phone call states based off TelephonyManager android's values
    /// https://developer.android.com/reference/android/telephony/TelephonyManager.html#CALL_STATE_IDLE
    /// </summary>
    public class DeviceEventPhoneCallStatus: DeviceEventMessage
    {
        public DateTime TimeUtc { get; private set; }

        public CallEvent Status { get; private set; }

        /// <summary>
        /// Takes the raw platform integer; values outside the defined range are kept unnamed, e.g.
        /// 5 becomes (CallEvent)5 and not Invalid.
        /// </summary>
        public DeviceEventPhoneCallStatus(DateTime timeUtc, int status) : this(timeUtc, ( CallEvent )status)
        {
        }

        /// <summary>
        /// New device phone state event
        /// </summary>
        /// <param name="timeUtc">In coordinated universal time\UTC</param>
        /// <param name="status">Current phone state status</param>
        public DeviceEventPhoneCallStatus(DateTime timeUtc, CallEvent status)
        {
            TimeUtc = timeUtc;
            Status = status;
        }
    }
}
