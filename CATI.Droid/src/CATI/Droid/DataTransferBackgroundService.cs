/*
 * Android job service, bound only through the job scheduler permission, that runs background
 * uploads through the UploadJobService base and wraps them with the shared helper's hooks.
 */
using Android.App;
using CATI.Core.Services;
using GarmeRia.DataTransfer.Android.Services;
using GarmeRia.DataTransfer.Models;
using GarmeRia.FileSystem.Common;
using GarmeRia.FileSystem.NetStandardAndroid;
using System.Threading.Tasks;

namespace CATI.Droid
{
    [Service(Name = "cati.droid.DataTransferBackgroundService", Label = "QuaviVio Interviewer Upload", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class DataTransferBackgroundService : UploadJobService
    {
        private DataTransferAndroidHelper Helper { get; }

        /// <summary>
        /// Fixed identifier handed to the helper; it is separate from the foreground service's
        /// identifier.
        /// </summary>
        public const int SERVICE_ID = 921560749;

        public DataTransferBackgroundService() :
            base()
        {
            IFileSystemMobile fileSystem = new FileSystemMobileAndroid();
            Helper = new DataTransferAndroidHelper(fileSystem, SERVICE_ID);
        }

        /// <summary>
        /// The helper hook runs before the base pre-upload step.
        /// </summary>
        public override async Task PreUpload()
        {
            await Helper.PreUpload();
            await base.PreUpload();
        }

        /// <summary>
        /// The order is reversed here, so the helper hooks enclose all of the base upload work.
        /// </summary>
        public override async Task PostUpload()
        {
            await base.PostUpload();
            await Helper.PostUpload();
        }
    }
}
