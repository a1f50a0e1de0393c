// Stand-in for the Android.Media part of Mono.Android: the audio manager (phone mode, audio devices, active recordings, all set by the host).
using System.Collections.Generic;

namespace Android.Media
{
    /// <summary>
    /// The audio system's state.
    /// </summary>
    public class AudioManager : Java.Lang.Object
    {
        /// <summary>The phone's audio mode (set by the host when a call starts or ends).</summary>
        public Mode Mode { get; set; } = Mode.Normal;

        /// <summary>Recordings running now (set by the host).</summary>
        public IList<AudioRecordingConfiguration> ActiveRecordingConfigurations { get; set; } = new List<AudioRecordingConfiguration>();

        /// <summary>The audio devices present (set by the host): a built-in microphone and speaker.</summary>
        public List<AudioDeviceInfo> Devices { get; } = new List<AudioDeviceInfo>
        {
            new AudioDeviceInfo(1, AudioDeviceType.BuiltinMic, true, false),
            new AudioDeviceInfo(2, AudioDeviceType.BuiltinSpeaker, false, true),
        };

        /// <summary>The devices of the given kinds.</summary>
        public AudioDeviceInfo[] GetDevices(GetDevicesTargets targets)
        {
            return Devices.FindAll(d => (targets.HasFlag(GetDevicesTargets.Inputs) && d.IsSource) || (targets.HasFlag(GetDevicesTargets.Outputs) && d.IsSink)).ToArray();
        }
    }

    /// <summary>Which devices to list.</summary>
    [System.Flags]
    public enum GetDevicesTargets
    {
        /// <summary>Inputs.</summary>
        Inputs = 1,
        /// <summary>Outputs.</summary>
        Outputs = 2,
        /// <summary>All.</summary>
        All = 3,
    }

    /// <summary>Audio modes.</summary>
    public enum Mode
    {
        /// <summary>Invalid.</summary>
        Invalid = -2,
        /// <summary>Current.</summary>
        Current = -1,
        /// <summary>Normal.</summary>
        Normal = 0,
        /// <summary>Ringing.</summary>
        Ringtone = 1,
        /// <summary>In a call.</summary>
        InCall = 2,
        /// <summary>In a VoIP call.</summary>
        InCommunication = 3,
        /// <summary>Screening a call.</summary>
        CallScreening = 4,
    }

    /// <summary>
    /// A running recording.
    /// </summary>
    public class AudioRecordingConfiguration : Java.Lang.Object
    {
    }

    /// <summary>
    /// An audio device.
    /// </summary>
    public class AudioDeviceInfo : Java.Lang.Object
    {
        /// <summary>A device.</summary>
        public AudioDeviceInfo(int id, AudioDeviceType type, bool isSource, bool isSink)
        {
            Id = id;
            Type = type;
            IsSource = isSource;
            IsSink = isSink;
        }

        /// <summary>Id.</summary>
        public int Id { get; }
        /// <summary>Kind.</summary>
        public AudioDeviceType Type { get; }
        /// <summary>Whether it records.</summary>
        public bool IsSource { get; }
        /// <summary>Whether it plays.</summary>
        public bool IsSink { get; }
        /// <summary>Address.</summary>
        public string Address { get; set; } = "";
        /// <summary>Product name.</summary>
        public string ProductName { get; set; } = "Host";
        /// <summary>Product name as text.</summary>
        public Java.Lang.ICharSequence ProductNameFormatted => new Java.Lang.String(ProductName);
    }

    /// <summary>Kinds of audio device.</summary>
    public enum AudioDeviceType
    {
        /// <summary>Unknown.</summary>
        Unknown = 0,
        /// <summary>Earpiece.</summary>
        BuiltinEarpiece = 1,
        /// <summary>Speaker.</summary>
        BuiltinSpeaker = 2,
        /// <summary>Wired headset.</summary>
        WiredHeadset = 3,
        /// <summary>Wired headphones.</summary>
        WiredHeadphones = 4,
        /// <summary>Analog line.</summary>
        LineAnalog = 5,
        /// <summary>Digital line.</summary>
        LineDigital = 6,
        /// <summary>Bluetooth SCO.</summary>
        BluetoothSco = 7,
        /// <summary>Bluetooth A2DP.</summary>
        BluetoothA2dp = 8,
        /// <summary>HDMI.</summary>
        HdmiType = 9,
        /// <summary>HDMI ARC.</summary>
        HdmiArc = 10,
        /// <summary>USB device.</summary>
        UsbDevice = 11,
        /// <summary>USB accessory.</summary>
        UsbAccessory = 12,
        /// <summary>Dock.</summary>
        Dock = 13,
        /// <summary>FM.</summary>
        Fm = 14,
        /// <summary>Microphone.</summary>
        BuiltinMic = 15,
        /// <summary>FM tuner.</summary>
        FmTuner = 16,
        /// <summary>TV tuner.</summary>
        TvTuner = 17,
        /// <summary>Telephony.</summary>
        Telephony = 18,
        /// <summary>Aux line.</summary>
        AuxLine = 19,
        /// <summary>IP.</summary>
        Ip = 20,
        /// <summary>Bus.</summary>
        Bus = 21,
        /// <summary>USB headset.</summary>
        UsbHeadset = 22,
        /// <summary>Hearing aid.</summary>
        HearingAid = 23,
        /// <summary>Safe speaker.</summary>
        BuiltinSpeakerSafe = 24,
        /// <summary>Remote submix.</summary>
        RemoteSubmix = 25,
        /// <summary>BLE headset.</summary>
        BleHeadset = 26,
        /// <summary>BLE speaker.</summary>
        BleSpeaker = 27,
    }
}

namespace Android.Telephony
{
    /// <summary>
    /// The phone's telephony state.
    /// </summary>
    public class TelephonyManager : Java.Lang.Object
    {
    }
}

namespace Android.Locations
{
    /// <summary>
    /// The device's location providers.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
    }
}
