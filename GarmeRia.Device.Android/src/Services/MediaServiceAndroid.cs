/*
 * Plays audio from a URL through one Android MediaPlayer that is created on first use and then
 * reused. PlayAudioFromUrl stores the loaded and finished callbacks, resets the player and
 * prepares it synchronously before starting. The player's Prepared and Completion events then
 * invoke those stored callbacks. Position, duration and seek convert between the player's
 * milliseconds and this service's seconds. Queries fall back to the base MediaService when no
 * player exists yet, and Dispose releases the native player and clears it.
 */
using Android.Media;
using Android.OS;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using System;
using System.Threading.Tasks;

namespace GarmeRia.Device.Android.Services
{
    using Device = GarmeRia.Device.Services;

    public class MediaServiceAndroid : Device.MediaService
    {
        private MediaPlayer player { get; set; }
        private Action OnStreamLoaded { get; set; }
        private Action OnPlaybackFinished { get; set; }

        public MediaServiceAndroid(IDeviceService service, IFileSystemMobile fileSystem) : base(service, fileSystem)
        {
        }

        public override async Task<bool> PlayAudioFromUrl(string url, Action playbackFinished, Action onStreamLoaded, Action<Exception> onStreamLoadFail)
        {
            var ret = false;
            // Task.Delay(0) returns an already completed task, so the await doesn't yield and the
            // work below runs on the calling thread.
            await Task.Delay(0);
            try
            {
                // Each call replaces the callbacks stored by the previous one.
                OnStreamLoaded = onStreamLoaded;
                OnPlaybackFinished = playbackFinished;

                if (player == null)
                {
                    player = new MediaPlayer();
                    //nothing increases battery life like not looping. ;)
                    player.Looping = false;
                    player.Prepared += Player_Prepared;
                    player.Completion += Player_Completion;
                }

                // Reset returns a reused player to its idle state so a new data source can be set.
                player.Reset();

                try
                {
                    player.SetDataSource(url);
                    // Prepare blocks until the stream is ready. A failure here, in SetDataSource
                    // or in Start goes to onStreamLoadFail and leaves the result false.
                    player.Prepare();
                    player.Start();
                    ret = true;
                }
                catch (Exception ex)
                {
                    if (onStreamLoadFail != null)
                    {
                        onStreamLoadFail.Invoke(ex);
                    }
                }
            }
            catch (Exception e)
            {
                if (onStreamLoadFail != null)
                {
                    onStreamLoadFail.Invoke(e);
                }
            }
            return ret;
        }

        public override double Duration()
        {
            // For example, a duration of 90500 ms gives 90.5 seconds.
            if (player != null)
            {
                //convert from milliseconds
                return player.Duration / 1000.0;
            }
            return base.Duration();
        }

        public override double CurrentPosition()
        {
            if (player != null)
            {
                //convert from milliseconds
                return player.CurrentPosition / 1000.0;
            }
            return base.CurrentPosition();
        }

        public override double Volume()
        {
            return base.Volume();
        }

        public override double Balance()
        {
            return base.Balance();
        }

        public override bool IsPlaying()
        {
            if (player != null)
            {
                return player.IsPlaying;
            }
            return base.IsPlaying();
        }

        public override bool Loop()
        {
            if (player != null)
            {
                return player.Looping;
            }
            return base.Loop();
        }

        public override bool CanSeek()
        {
            // Any existing player counts as seekable, even before a source has been set.
            if (player != null)
            {
                return true;
            }
            return false;
        }

        public override void Seek(double position)
        {
            // Seconds are truncated to whole milliseconds, so 12.3456 seeks to 12345 ms.
            if (player != null)
            {
                //convert to milliseconds. 
                player.SeekTo((int)(position * 1000));
            }
            else
            {
                base.Seek(position);
            }
        }

        public override bool PauseAudio()
        {
            // Returns true even when there is no player to pause.
            player?.Pause();
            return true;
        }

        public override bool PlayAudio()
        {
            if (player != null)
            {
                // This acts as a toggle: a playing player is paused and rewound to the start,
                // otherwise it starts or resumes. Either way the result is true.
                if (IsPlaying())
                {
                    PauseAudio();
                    Seek(0.0);
                }
                else
                {
                    player.Start();
                }

                return true;
            }

            return base.PlayAudio();
        }

        public override bool StopAudio()
        {
            if (player != null)
            {
                // The result is true only when playback was running and got paused and rewound. A
                // paused or idle player, or no player at all, yields false.
                if (player.IsPlaying)
                {
                    PauseAudio();
                    Seek(0.0);
                    return true;
                }
            }
            else
            {
                base.StopAudio();
            }
            return false;
        }

        private void Player_Prepared(object sender, EventArgs e)
        {
            if (OnStreamLoaded != null)
            {
                // Runs the loaded callback on the thread pool via Task.Run.
                Task.Run(OnStreamLoaded);
            }
        }

        private void Player_Completion(object sender, EventArgs e)
        {
            // Nothing happens on completion unless a finished callback was supplied, and that
            // includes the reset below.
            if (OnPlaybackFinished != null)
            {
                //AudioTrack bug seems to cause this on Android 6 and less. Lets make sure the play and position get back to default.
                if (player != null && Build.VERSION.SdkInt < BuildVersionCodes.M)//v6 and less.
                {
                    // Below API level 23 the player is rewound, stopped and prepared again, so it
                    // can be started from the beginning.
                    player.SeekTo(0);
                    player.Stop();
                    player.Prepare();
                }

                OnPlaybackFinished.Invoke();
            }
        }

        public override void Dispose()
        {
            if (player != null)
            {
                // Stops playback, detaches the completion handler and releases native resources
                // before dropping the wrapper. The base Dispose runs only when there was no
                // player.
                StopAudio();
                player.Completion -= Player_Completion;
                player.Release();
                player.Dispose();
                player = null;
            }
            else
            {
                base.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        ~MediaServiceAndroid()
        {
            // The finalizer reuses Dispose only when no player exists, since the player wrapper
            // may already be finalized on this thread.
            if (player == null)
            {
                Dispose();
            }
        }
    }
}
