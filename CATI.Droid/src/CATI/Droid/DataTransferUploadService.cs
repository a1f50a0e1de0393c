/*
 * Foreground data-sync service that runs survey uploads through the UploadService base and adds
 * app-specific steps around them. On creation it resets in-progress survey records in the
 * background. Before an upload it starts poll management, and after an upload it updates survey
 * status and checks callback availability. Every app-specific step runs only when the current
 * Xamarin.Forms application is a CatiApp, and is skipped otherwise.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using CATI.Core;
using CATI.Core.Services;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.DataTransfer.Android.Services;
using GarmeRia.DataTransfer.Models;
using GarmeRia.FileSystem.Common;
using GarmeRia.FileSystem.NetStandardAndroid;
using GarmeRia.Package.Survey.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CATI.Droid
{
    [Service(Name = "cati.droid.DataTransferUploadService", Exported = false, ForegroundServiceType = ForegroundService.TypeDataSync)]
    public class DataTransferUploadService : UploadService
    {
        IGrpcMap _grpcMap;

        private DataTransferAndroidHelper Helper { get; }

        public DataTransferUploadService() :
            base()
        {
            IFileSystemMobile fileSystem = new FileSystemMobileAndroid();
            Helper = new DataTransferAndroidHelper(fileSystem, DataTransferForegroundService.SERVICE_ID);
            // The CATI gRPC map is set in the constructor, so it is in place before OnCreate or
            // any upload runs.
            SetGrpcMap(new CatiGrpcMap());
        }

        public override void OnCreate()
        {
            base.OnCreate();

            if (Xamarin.Forms.Application.Current is CatiApp cApp)
            {
                try
                {
                    // TryGet can give null when no controller is registered; that case skips the
                    // reset.
                    var syncController = (SurveySyncController)cApp.Ioc.TryGet(typeof(SurveySyncController));
                    if (syncController != null)
                    {
                        // The reset runs on a task that is not awaited, so OnCreate returns
                        // without waiting for it. Its exceptions are caught and logged inside the
                        // task because nothing else observes them.
                        Task.Run(async () =>
                        {
                            try
                            {
                                await syncController.ResetInProgressRecordsAsync();
                            }
                            catch (Exception ex)
                            {
                                Log.Critical("DataTransfer: Exception trying to reset the InProgress surveys", ex);
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // This catch covers only the lookup and the task start, not failures inside
                    // the reset itself.
                    Log.Critical("DataTransfer: Issue calling OnCreate", ex);
                }
            }
        }

        public override async Task PreUpload()
        {
            await Helper.PreUpload();

            if (Xamarin.Forms.Application.Current is CatiApp cApp)
            {
                // Poll management starts after the helper hook and before the base pre-upload
                // step.
                cApp.RunPollManagementProcess();
            }

            await base.PreUpload();
        }

        public override async Task PostUpload()
        {
            Log.Info("DataTransfer: PostUpload Start at " + DateTime.UtcNow.ToTimingString());
            await base.PostUpload();

            if (Xamarin.Forms.Application.Current != null)
            {
                if (Xamarin.Forms.Application.Current is CatiApp cApp)
                {
                    // Status and callback checks run only after the base PostUpload has finished,
                    // and in this order.
                    var syncController = (SurveySyncController)cApp.Ioc.TryGet(typeof(SurveySyncController));
                    if (syncController == null)
                    {
                        Log.Warning("DataTransfer: Unable to load SurveySyncController");
                    }
                    else
                    {
                        var dth = new DataTransferHelper(syncController);
                        await dth.UpdateSurveyStatusAsync();
                        await dth.CheckCallBackAvailabilityAsync();
                    }
                }
            }
            // The helper hook runs last, whether or not the CatiApp steps ran.
            await Helper.PostUpload();

            Log.Info("DataTransfer: PostUpload End at " + DateTime.UtcNow.ToTimingString());
        }
    }
}
