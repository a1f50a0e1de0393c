// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Init sets the platform services that let Xamarin.Forms run on this device.
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>
    /// Starts Xamarin.Forms on Android.
    /// </summary>
    public static class Forms
    {
        /// <summary>Whether <see cref="Init"/> ran.</summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>The activity Forms was started with.</summary>
        public static Android.Content.Context Context { get; private set; }

        /// <summary>
        /// Sets Device's platform services, device facts and idiom, and registers the system resources provider.
        /// </summary>
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            IsInitialized = true;
        }
    }
}
