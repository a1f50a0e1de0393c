/*
 * Broadcast receiver that, through its generic base, manages DataTransferUploadService as a
 * foreground service.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using com.garmeria.quaviviointerviewer;
using CATI.Core.Services;
using GarmeRia.Core;
using GarmeRia.DataTransfer.Android.Services;
using GarmeRia.DataTransfer.Models;
using GarmeRia.FileSystem.Common;
using GarmeRia.FileSystem.NetStandardAndroid;
using GarmeRia.Package.Survey.Services;
using Xamarin.Forms;

namespace CATI.Droid
{
    [BroadcastReceiver]
    public class DataTransferForegroundService : ForegroundServiceAlarmManagerImpl<DataTransferUploadService>
    {
        /// <summary>
        /// DataTransferUploadService reads this value for its helper, so the receiver and the
        /// service share one identifier taken from MainActivity.DATA_ID.
        /// </summary>
        public static int SERVICE_ID = MainActivity.DATA_ID;

        public override int ServiceCode => SERVICE_ID;

        public DataTransferForegroundService()
        {
        }
    }
}
