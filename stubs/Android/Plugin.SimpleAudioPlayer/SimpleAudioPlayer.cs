// Stand-in for Plugin.SimpleAudioPlayer's player: there is no speaker, so playback runs silently on the clock for the length of the loaded WAV file (other formats count as zero length).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.SimpleAudioPlayer
{
    /// <summary>
    /// Plays a loaded file silently, keeping position on a clock.
    /// </summary>
    public class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private double _offset;
        private CancellationTokenSource _end;

        /// <inheritdoc />
        public event EventHandler PlaybackEnded;

        /// <inheritdoc />
        public double Duration { get; private set; }

        /// <inheritdoc />
        public double CurrentPosition => Math.Min(Duration, _offset + _clock.Elapsed.TotalSeconds);

        /// <inheritdoc />
        public double Volume { get; set; } = 1;

        /// <inheritdoc />
        public double Balance { get; set; }

        /// <inheritdoc />
        public bool IsPlaying => _clock.IsRunning;

        /// <inheritdoc />
        public bool Loop { get; set; }

        /// <inheritdoc />
        public bool CanSeek => true;

        /// <inheritdoc />
        public bool Load(string fileName)
        {
            Stop();
            if (!File.Exists(fileName))
            {
                return false;
            }

            Duration = WavSeconds(File.ReadAllBytes(fileName));
            return true;
        }

        /// <inheritdoc />
        public bool Load(Stream audioStream)
        {
            Stop();
            if (audioStream == null)
            {
                return false;
            }

            var bytes = new MemoryStream();
            audioStream.CopyTo(bytes);
            Duration = WavSeconds(bytes.ToArray());
            return true;
        }

        /// <inheritdoc />
        public void Play()
        {
            if (IsPlaying)
            {
                return;
            }

            _clock.Start();
            _end = new CancellationTokenSource();
            var token = _end.Token;
            Task.Delay(TimeSpan.FromSeconds(Duration - _offset), token).ContinueWith(t => Ended(), token);
        }

        /// <inheritdoc />
        public void Pause()
        {
            _offset = CurrentPosition;
            _clock.Reset();
            _end?.Cancel();
        }

        /// <inheritdoc />
        public void Stop()
        {
            Pause();
            _offset = 0;
        }

        /// <inheritdoc />
        public void Seek(double position)
        {
            var playing = IsPlaying;
            Pause();
            _offset = Math.Clamp(position, 0, Duration);
            if (playing)
            {
                Play();
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Stop();
        }

        private void Ended()
        {
            Stop();
            if (Loop)
            {
                Play();
            }

            PlaybackEnded?.Invoke(this, EventArgs.Empty);
        }

        private static double WavSeconds(byte[] bytes)
        {
            if (bytes.Length < 44 || bytes[0] != 'R' || bytes[8] != 'W')
            {
                return 0;
            }

            // Length here is the bytes after a fixed 44-byte header divided by the byte rate read
            // at offset 28, so 88,244 bytes at 176,400 bytes a second give 0.5 s; the real player
            // gets the length from the platform's media decoder instead.
            var byteRate = BitConverter.ToInt32(bytes, 28);
            return byteRate <= 0 ? 0 : (bytes.Length - 44) / (double)byteRate;
        }
    }
}
