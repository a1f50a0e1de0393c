// Stand-in for Plugin.SimpleAudioPlayer.ISimpleAudioPlayer.
using System;

namespace Plugin.SimpleAudioPlayer
{
    /// <summary>
    /// Plays one audio file.
    /// </summary>
    public interface ISimpleAudioPlayer : IDisposable
    {
        /// <summary>Raised when playback reaches the end.</summary>
        event EventHandler PlaybackEnded;

        /// <summary>Length in seconds.</summary>
        double Duration { get; }
        /// <summary>Position in seconds.</summary>
        double CurrentPosition { get; }
        /// <summary>Volume.</summary>
        double Volume { get; set; }
        /// <summary>Balance.</summary>
        double Balance { get; set; }
        /// <summary>Whether it is playing.</summary>
        bool IsPlaying { get; }
        /// <summary>Whether it loops.</summary>
        bool Loop { get; set; }
        /// <summary>Whether it can seek.</summary>
        bool CanSeek { get; }

        /// <summary>Loads a file; false when it cannot be read.</summary>
        bool Load(string fileName);
        /// <summary>Loads audio from a stream; false when it cannot be read.</summary>
        bool Load(System.IO.Stream audioStream);
        /// <summary>Starts or resumes.</summary>
        void Play();
        /// <summary>Pauses.</summary>
        void Pause();
        /// <summary>Stops and rewinds.</summary>
        void Stop();
        /// <summary>Moves to a position in seconds.</summary>
        void Seek(double position);
    }
}
