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

namespace Android.Media
{
    /// <summary>Recording sources.</summary>
    public enum AudioSource
    {
        /// <summary>Default.</summary>
        Default = 0,
        /// <summary>Microphone.</summary>
        Mic = 1,
        /// <summary>Tuned for speech recognition.</summary>
        VoiceRecognition = 6,
    }

    /// <summary>Recording encoders.</summary>
    public enum AudioEncoder
    {
        /// <summary>Default.</summary>
        Default = 0,
        /// <summary>AAC.</summary>
        Aac = 3,
    }

    /// <summary>Recording containers.</summary>
    public enum OutputFormat
    {
        /// <summary>Default.</summary>
        Default = 0,
        /// <summary>3GPP.</summary>
        ThreeGpp = 1,
    }

    /// <summary>
    /// Plays one source. There is no speaker: playback runs silently on the clock for the length of the loaded WAV file (other sources count as zero length).
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private readonly System.Diagnostics.Stopwatch _clock = new System.Diagnostics.Stopwatch();
        private string _source;
        private int _offset;
        private System.Threading.CancellationTokenSource _end;

        /// <summary>Raised when the source is prepared.</summary>
        public event System.EventHandler Prepared;

        /// <summary>Raised when playback reaches the end.</summary>
        public event System.EventHandler Completion;

        /// <summary>Whether to loop.</summary>
        public bool Looping { get; set; }

        /// <summary>Length in milliseconds.</summary>
        public int Duration { get; private set; }

        /// <summary>Position in milliseconds.</summary>
        public int CurrentPosition => System.Math.Min(Duration, _offset + (int)_clock.ElapsedMilliseconds);

        /// <summary>Whether it is playing.</summary>
        public bool IsPlaying => _clock.IsRunning;

        /// <summary>Sets the source (a file path or URL).</summary>
        public void SetDataSource(string path)
        {
            _source = path;
        }

        /// <summary>Reads the source's length.</summary>
        public void Prepare()
        {
            Duration = 0;
            if (System.IO.File.Exists(_source))
            {
                var bytes = System.IO.File.ReadAllBytes(_source);
                var byteRate = bytes.Length >= 44 && bytes[0] == 'R' && bytes[8] == 'W' ? System.BitConverter.ToInt32(bytes, 28) : 0;
                Duration = byteRate <= 0 ? 0 : (int)((bytes.Length - 44) * 1000L / byteRate);
            }

            Prepared?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>Starts or resumes.</summary>
        public void Start()
        {
            if (IsPlaying)
            {
                return;
            }

            _clock.Start();
            _end = new System.Threading.CancellationTokenSource();
            var token = _end.Token;
            System.Threading.Tasks.Task.Delay(Duration - _offset, token).ContinueWith(t => Ended(), token);
        }

        /// <summary>Pauses.</summary>
        public void Pause()
        {
            _offset = CurrentPosition;
            _clock.Reset();
            _end?.Cancel();
        }

        /// <summary>Stops.</summary>
        public void Stop()
        {
            Pause();
        }

        /// <summary>Moves to a position in milliseconds.</summary>
        public void SeekTo(int msec)
        {
            var playing = IsPlaying;
            Pause();
            _offset = System.Math.Clamp(msec, 0, Duration);
            if (playing)
            {
                Start();
            }
        }

        /// <summary>Back to the idle state.</summary>
        public void Reset()
        {
            Stop();
            _offset = 0;
            _source = null;
            Duration = 0;
        }

        /// <summary>Frees the player.</summary>
        public void Release()
        {
            Reset();
        }

        private void Ended()
        {
            Pause();
            _offset = 0;
            if (Looping)
            {
                Start();
            }

            Completion?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
