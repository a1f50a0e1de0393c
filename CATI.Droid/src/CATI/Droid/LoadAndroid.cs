/*
 * Android implementation of ILoad that fills the inversion-of-control container with platform
 * services. The static InitAndroidLibraris starts the Android sides of the device, web, UI and
 * audio recording libraries from the activity. RegisterLibraries registers the container itself,
 * the app communications object, the loggers, the file system, and the device, media, data
 * transfer, package info, accessibility, context, location and audio recording services.
 * LoadComplete does nothing.
 */
using System;
using Android.OS;
using AndroidX.AppCompat.App;
using GarmeRia.Core;
using GarmeRia.Core.Services;
using GarmeRia.Device.Android;
using GarmeRia.Device.Android.Services;
using GarmeRia.Device.Services;
using GarmeRia.DataTransfer.Android.Services;
using GarmeRia.DataTransfer.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.FileSystem.NetStandardAndroid;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Mobile.Web.Android;
using GarmeRia.UI.Android;
using CATI.Core.Reporting;
using com.garmeria.quaviviointerviewer;
using Xamarin.Forms.Platform.Android;
using GarmeRia.AudioRecording.Services;
using GarmeRia.AudioRecording.Android;
using CATI.Droid.Services;
using GarmeRia.Mobile.Web;
using CATI.Core.Services;

namespace CATI.Droid
{
	public class LoadAndroid: ILoad
	{
        readonly IAppCommunications _appCommunications;

		public LoadAndroid(IAppCommunications appCommunications)
        {
            // A null communications object is rejected here, so the later registration never
            // stores null.
            _appCommunications = appCommunications ?? throw new ArgumentNullException(nameof(appCommunications));
        }

        public static void InitAndroidLibraris(FormsAppCompatActivity activity, Bundle savedInstaceState)
		{
            // The activity is cast to AppCompatActivity for the device library, and the saved
            // state is passed along with it.
            GarmeRiaDeviceAndroid.Init((AppCompatActivity)activity, savedInstaceState);
            GarmeRiaWebAndroid.Init(activity);
            GarmeRiaUiAndroid.Init();
            GarmeRiaAudioRecordingAndroid.Init();
        }

        public void RegisterLibraries(IInversionOfControl ioc)
        {
            // The container registers itself, so types it resolves can take it as a dependency.
            ioc.RegisterObject<IInversionOfControl>(ioc, true);
            ioc.RegisterObject<IAppCommunications>(_appCommunications, true);

            var logger = new LoggerConsoleAndroid();
            logger.SetLogKey("GpCati");
            // From here on, static Log calls go to the console logger under the key "GpCati".
            Log.SetLogger(logger);
            ioc.RegisterObject<LoggerConsole>(logger, false);

            var nLogCati = new NLogCati();
            // NLog is set up from the named config before registration, so the registered instance
            // is already configured.
            nLogCati.Initialize("CATI.Droid.Resources.nlog.config");
            ioc.RegisterObject<NLogCati>(nLogCati, true);

            ioc.RegisterInterface<IDeviceInfo, DeviceInfoAndroid>(false);
            ioc.RegisterInterface<IDeviceService, DeviceServiceAndroid>(true);

            // The file system is taken from MainActivity and registered as that existing instance.
            var fsm = MainActivity.GetFileSystem();
            IFileSystemMobile fsma = fsm;
            ioc.RegisterObject<IFileSystemMobile>(fsma, true);
            ioc.RegisterInterface<IMediaService, MediaServiceAndroid>(false);
            ioc.RegisterInterface<IDataTransferDalBuilder, DataTransferDalBuilderAndroid>(true);
            ioc.RegisterInterface<IPackageInfo, InterviewerPackageInfoAndroid>(true);
            // One implementation is registered under both the interface and its base type, so it
            // resolves through either.
            ioc.RegisterInterface<InterviewerPackageInfoBase, InterviewerPackageInfoAndroid>(true);
            ioc.RegisterInterface<IAccessibilityServicePermissions, AppAccessibilityServicePermissions>(true);
            // As above, the accessibility permissions type resolves through its interface and
            // through its own concrete type.
            ioc.RegisterInterface<AppAccessibilityServicePermissions, AppAccessibilityServicePermissions>(true);
            ioc.RegisterObject<Android.Content.Context>(Android.App.Application.Context, true);
            ioc.RegisterInterface<ILocationRetriever, LocationServiceAndroid>(true);
            ioc.RegisterInterface<IAudioRecordingService, AppRecordingServiceAbstraction>(true);
        }

        public void LoadComplete(IInversionOfControl ioc)
        {
        }
    }
}
