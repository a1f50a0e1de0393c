// Stand-in for Android.Media.MediaRecorder and Android.AccessibilityServices.AccessibilityService of Mono.Android: the recorder has no microphone, it writes a silent WAV file (8 kHz, 16-bit mono) as long as the recording ran.
using System;
using System.Diagnostics;
using System.IO;

namespace Android.Media
{
    /// <summary>
    /// Records audio into a file.
    /// </summary>
    public class MediaRecorder : Java.Lang.Object
    {
        private const int ByteRate = 16000;
        private readonly Stopwatch _clock = new Stopwatch();
        private string _path;

        /// <summary>Sets the source.</summary>
        public void SetAudioSource(AudioSource source)
        {
        }

        /// <summary>Sets the container.</summary>
        public void SetOutputFormat(OutputFormat format)
        {
        }

        /// <summary>Sets the encoder.</summary>
        public void SetAudioEncoder(AudioEncoder encoder)
        {
        }

        /// <summary>Sets the bit rate.</summary>
        public void SetAudioEncodingBitRate(int bitRate)
        {
        }

        /// <summary>Sets the file to write.</summary>
        public void SetOutputFile(string path)
        {
            _path = path;
        }

        /// <summary>Opens the file; throws when there is none or its folder is missing.</summary>
        public void Prepare()
        {
            if (_path == null)
            {
                throw new InvalidOperationException("No output file set");
            }

            File.WriteAllBytes(_path, Array.Empty<byte>());
        }

        /// <summary>Starts recording.</summary>
        public void Start()
        {
            _clock.Start();
        }

        /// <summary>Stops and writes the file.</summary>
        public void Stop()
        {
            _clock.Stop();
            var dataLength = (int)(_clock.ElapsedMilliseconds * ByteRate / 1000) & ~1;
            using var writer = new BinaryWriter(File.Create(_path));
            writer.Write("RIFF"u8);
            writer.Write(36 + dataLength);
            writer.Write("WAVEfmt "u8);
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(ByteRate / 2);
            writer.Write(ByteRate);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data"u8);
            writer.Write(dataLength);
            writer.Write(new byte[dataLength]);
        }

        /// <summary>Frees the recorder.</summary>
        public void Release()
        {
            _clock.Reset();
        }
    }
}

namespace Android.AccessibilityServices
{
    /// <summary>
    /// A service the user turns on in the accessibility settings.
    /// </summary>
    public abstract class AccessibilityService : Android.App.Service
    {
    }
}
