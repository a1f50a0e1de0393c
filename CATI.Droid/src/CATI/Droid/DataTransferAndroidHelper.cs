/*
 * Holds the file system and service identifier used by the Android upload services, and provides
 * the pre- and post-upload hooks those services await around their base upload work. Both hooks
 * currently complete at once and do nothing.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using com.garmeria.quaviviointerviewer;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core.Services;
using GarmeRia.DataTransfer.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.FileSystem.NetStandardAndroid;
using GarmeRia.Package.Survey.Services;
using System;
using System.Threading.Tasks;
using static Android.Manifest;

namespace CATI.Droid
{
    public class DataTransferAndroidHelper
    {
        public IFileSystemMobile FileSystem { get; }

        public int ServiceId { get; }

        public DataTransferAndroidHelper(IFileSystemMobile fileSystem, int serviceId)
        {
            // A null file system fails here at construction rather than later, when a hook would
            // use it.
            FileSystem = fileSystem ?? throw new ArgumentNullException("fileSystem");
            ServiceId = serviceId;
        }

        public Task PreUpload()
        {
            return Task.CompletedTask;
        }

        public Task PostUpload()
        {
            return Task.CompletedTask;
        }
    }
}
