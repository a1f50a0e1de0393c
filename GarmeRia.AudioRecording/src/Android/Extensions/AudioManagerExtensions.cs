using System;
using System.Collections.Generic;
using Android.Content;
using Android.Media;
using GarmeRia.Core;
using Xamarin.Essentials;

namespace GarmeRia.AudioRecording.Android.Extensions
{
    /// <summary>
    /// Each helper catches exceptions, logs a warning and returns null, so callers must check for
    /// null instead of catching.
    /// </summary>
    public static class AudioManagerExtensions
    {
        /// <summary>
        ///  Returns an instance of Androids Audio Manager class from the Context object passed in.
        /// </summary>
        /// <param name = "appContext">Application context</param>
        /// <returns><see cref = "global::Android.Media.AudioManager"/> or null if there is an error retrieving it.</returns>
        public static AudioManager? GetAudioManager(this Context appContext)
        {
            // Stays null if the service lookup throws, or if the cast result is null.
            AudioManager audioManager = null;

            try
            {
                // The explicit cast throws if the service is not an AudioManager; that exception
                // is caught below and also gives null.
                audioManager = (AudioManager)appContext.GetSystemService(Context.AudioService);
            }
            catch (Exception ex)
            {
                Log.Warning("Exception getting AudioManager for some reason.", ex);
                audioManager = null;
            }

            return audioManager;
        }

        /// <summary>
        ///   Returns Audio Manager GetActiveRecordingConfiguration from AudioManager instance
        ///   passed in
        /// </summary>
        /// <param name = "am">Audio Manager instance</param>
        /// <returns>
        ///   List of <see cref = "global::Android.Media.AudioRecordingConfiguration"/>
        ///   or Null if AudioManager is null or if exception has been raised
        /// </returns>
        /// <remarks>
        ///   Android OS 6 and below does not supply this information.  Therefore it
        ///   only works in Android 7.x and above.  User's of this class may want to
        ///   use their own custom way to generate information.
        /// </remarks>
        public static IList<AudioRecordingConfiguration>? GetAudioRecordingConfiguration(
            this AudioManager am)
        {
            // Null means the list is unavailable; an empty list means no sessions are recording.
            IList<AudioRecordingConfiguration> list = null;

            try
            {
                // Uses the major version from Xamarin.Essentials, so 7.0 and 7.1 both pass.
                if (DeviceInfo.Version.Major >= 7)
                {
                    list = am.ActiveRecordingConfigurations;
                }
                else
                {
                    // On older systems this returns null without a warning, the same as a failure,
                    // so callers cannot tell the two cases apart.
                    Log.Info("ActiveRecordingConfigurations is not supported in Android 6.x or lower");
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Exception getting list of AudioRecordingConfiguration for some reason.", ex);
                list = null;
            }

            return list;
        }

        /// <param name = "am">Audio Manager instance</param>
        /// <returns>
        ///   Array of <see cref = "global::Android.Media.AudioDeviceInfo"/>
        ///   or Null if AudioManager is null or if exception has been raised
        /// </returns>
        public static AudioDeviceInfo[]? GetAudioDeviceInfoArray(this AudioManager am)
        {
            AudioDeviceInfo[] devices = null;

            try
            {
                // All covers both inputs and outputs; use the direction from
                // CreateAudioInputOutput to filter them.
                devices = am.GetDevices(GetDevicesTargets.All);
            }
            catch (Exception ex)
            {
                // A null am throws here and is caught, which gives the documented null result.
                Log.Warning("Exception getting array of AudioDeviceInfo for some reason.", ex);
            }

            return devices;
        }
    }
}
