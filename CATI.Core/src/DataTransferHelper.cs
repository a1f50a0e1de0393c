/*
 * Groups data-transfer helpers around a SurveySyncController: processing transfer results,
 * refreshing the call-back count through the InterviewerAppService held by the running CatiApp's
 * container, and deleting the transfer log from the app directory.
 */
using System;
using System.Threading.Tasks;
using GarmeRia.FileSystem.Common;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Core;
using CATI.Core.Services;

namespace CATI.Core
{
    public class DataTransferHelper
    {
        /// <summary>
        /// File name of the transfer log, looked up inside the app directory by DeleteTransferLog.
        /// </summary>
        private static string LOG_NAME = "transfer.log";

        private SurveySyncController SyncController { get; }

        public DataTransferHelper(SurveySyncController surveySyncController)
        {
            this.SyncController = surveySyncController;
        }

        /// <summary>
        /// Static, so the log can be removed without a sync controller instance.
        /// </summary>
        public static void DeleteTransferLog(IFileSystemMobile fileSystem)
        {
            fileSystem.FileDelete(fileSystem.GetAppDirectory(), DataTransferHelper.LOG_NAME);
        }

        public async Task UpdateSurveyStatusAsync()
        {
            await this.SyncController.ProcessDataTransferResults();
        }

        /// <summary>
        /// Checks Application.Current, its CatiApp type and its container in turn; the first
        /// missing link logs a warning and returns without throwing.
        /// </summary>
        public async Task CheckCallBackAvailabilityAsync()
        {
            if (Xamarin.Forms.Application.Current != null)
            {
                CatiApp? catiApp = Xamarin.Forms.Application.Current as CatiApp;
                if (catiApp != null)
                {
                    if (catiApp.Ioc != null)
                    {
                        await this.UpdateCallBackStatusAsync(catiApp.Ioc);
                    }
                    else
                    {
                        Log.Warning("catiApp has a NULL IOC, unable to proceed");
                    }
                }
                else
                {
                    Log.Warning("Application.Current is NOT CATI.Core.App; unable to proceed");
                }
            }
            else
            {
                Log.Warning("Application.Current is NULL, unable to proceed");
            }
        }

        private async Task UpdateCallBackStatusAsync(IInversionOfControl ioc)
        {
            // A null result from TryGet only logs a warning; otherwise the call-back count is
            // updated.
            InterviewerAppService? interviewerAppService = (InterviewerAppService?)(ioc?.TryGet(typeof(InterviewerAppService)));

            if (interviewerAppService == null)
            {
                Log.Warning("Could not proceed because one (or more) of the needed objects was null.\n" +
                            $"\t{nameof(InterviewerAppService)}:{interviewerAppService}");
            }
            else
            {
                await interviewerAppService.UpdateCallBackCountAsync();
            }
        }
    }
}
