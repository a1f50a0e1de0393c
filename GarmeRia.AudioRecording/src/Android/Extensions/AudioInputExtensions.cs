/*
 * Converts an Android audio device description into the library's AudioInputOutput model.
 * CreateAudioInputOutput copies the device's id, address and product names, then derives two
 * values through the helpers below. GetInputType turns the IsSource/IsSink flags into a direction.
 * GetAudioDeviceString turns the device type into a readable label. Device types without a label
 * are logged as errors and fall back to the enum's own text.
 */
using Android.Media;
using GarmeRia.AudioRecording.Models;

namespace GarmeRia.AudioRecording.Android.Extensions
{
    public static class AudioInputExtensions
    {
        /// <summary>
        /// Builds one model per device by reading each property once. A null receiver throws on the
        /// first access to Id, because extension methods do not guard against null.
        /// </summary>
        public static AudioInputOutput CreateAudioInputOutput(this AudioDeviceInfo audioDeviceInfo)
        {
            var audioInfoOutput = new AudioInputOutput
            {
                id = audioDeviceInfo.Id,
            };

            bool isSource = audioDeviceInfo.IsSource;
            bool isSink = audioDeviceInfo.IsSink;
            // The device's source/sink flags become the input/output arguments. For example,
            // IsSource true and IsSink false gives DirectionInput, and both true gives
            // DirectionBoth.
            audioInfoOutput.inputType = GetInputType(isSource, isSink);

            // The raw numeric value of the device type is stored alongside its label, so callers
            // can still tell types apart when the label is only a generic fallback.
            audioInfoOutput.sourceId = (int)audioDeviceInfo.Type;
            audioInfoOutput.sourceString = GetAudioDeviceString(audioDeviceInfo.Type);

            audioInfoOutput.address = audioDeviceInfo.Address;
            audioInfoOutput.product = audioDeviceInfo.ProductName;
            // ProductNameFormatted is a character sequence rather than a string. The
            // null-conditional call leaves productFormatted null when it is absent instead of
            // throwing.
            audioInfoOutput.productFormatted = audioDeviceInfo.ProductNameFormatted?.ToString();

            return audioInfoOutput;
        }

        /// <summary>
        ///   Combination of two bool values ie: isSource  = true, isSink = false
        ///   would return input type of InputType.DirectionInput
        /// </summary>
        /// <param name = "input">True indicates it is allowed to take input type.</param>
        /// <param name = "output">True indicates it is allowed to take output type.</param>
        /// <returns>InputType of recording.</returns>
        public static InputType GetInputType(bool input, bool output)
        {
            // The combined case must be checked first. Otherwise the input-only check below would
            // also match true/true and return DirectionInput instead of DirectionBoth.
            if (input && output)
            {
                return InputType.DirectionBoth;
            }

            if (input)
            {
                return InputType.DirectionInput;
            }

            if (output)
            {
                return InputType.DirectionOutput;
            }

            // None
            return InputType.DirectionUnknown;
        }

        /// <summary>
        ///   Returns string representation of type
        /// </summary>
        /// <param name = "type">Type.</param>
        /// <returns>String representation of Type</returns>
        public static string GetAudioDeviceString(this AudioDeviceType type)
        {
            // Each listed device type maps to a fixed display label. The last few entries return
            // compact names instead of the spaced, parenthesised style used above.
            switch (type)
            {
                case AudioDeviceType.Unknown:
                    return "Unknown";
                case AudioDeviceType.BuiltinEarpiece:
                    return "Earpiece (built in)";
                case AudioDeviceType.BuiltinSpeaker:
                    return "Speaker (built in)";
                case AudioDeviceType.WiredHeadset:
                    return "Headset (wired)";
                case AudioDeviceType.WiredHeadphones:
                    return "Headset (headphones)";
                case AudioDeviceType.LineAnalog:
                    return "Line (analog)";
                case AudioDeviceType.LineDigital:
                    return "Line (digital)";
                case AudioDeviceType.BluetoothSco:
                    return "Bluetooth (sco)";
                case AudioDeviceType.BluetoothA2dp:
                    return "Bluetooth (a2dp)";
                case AudioDeviceType.HdmiType:
                    return "HDMI";
                case AudioDeviceType.HdmiArc:
                    return "HDMI (arc)";
                case AudioDeviceType.UsbDevice:
                    return "USB Device";
                case AudioDeviceType.UsbAccessory:
                    return "USB Accessory";
                case AudioDeviceType.Dock:
                    return "Dock";
                case AudioDeviceType.Fm:
                    return "FM";
                case AudioDeviceType.BuiltinMic:
                    return "Mic (built in)";
                case AudioDeviceType.FmTuner:
                    return "FM Tuner";
                case AudioDeviceType.TvTuner:
                    return "TV Tuner";
                case AudioDeviceType.Telephony:
                    return "Telephony";
                case AudioDeviceType.AuxLine:
                    return "Aux Line";
                case AudioDeviceType.Ip:
                    return "IP";
                case AudioDeviceType.Bus:
                    return "Bus";
                case AudioDeviceType.UsbHeadset:
                    return "Headset (usb)";
                case AudioDeviceType.HearingAid:
                    return "Hearing Aid";
                case AudioDeviceType.BuiltinSpeakerSafe:
                    return "BuiltinSpeakerSafe";
                case AudioDeviceType.RemoteSubmix:
                    return "RemoteSubmix";
                case AudioDeviceType.BleHeadset:
                    return "BleHeadset";
                case AudioDeviceType.BleSpeaker:
                    return "BleSpeaker";
                // Any value without a case, including an integer with no named member, is logged
                // with its number and name. Its ToString result is returned, so the method never
                // returns null. An unnamed value such as 99 comes back as "99".
                default:
                    Core.Log.Error($"Unknown AudioDeviceType {(int) type} - {type.ToString()}");    
                    return type.ToString();
            }
        }
    }
}
