// Stand-in for Xamarin.Essentials.DeviceInfo: read from the Android build facts.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Facts about the device.
    /// </summary>
    public static class DeviceInfo
    {
        /// <summary>Model.</summary>
        public static string Model => Android.OS.Build.Model;
        /// <summary>Manufacturer.</summary>
        public static string Manufacturer => Android.OS.Build.Manufacturer;
        /// <summary>OS version.</summary>
        public static Version Version => System.Version.Parse(Android.OS.Build.VERSION.Release.Contains('.') ? Android.OS.Build.VERSION.Release : Android.OS.Build.VERSION.Release + ".0");
        /// <summary>Platform.</summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        /// <summary>Idiom.</summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        /// <summary>Physical or virtual (this stand-in device is virtual).</summary>
        public static DeviceType DeviceType => DeviceType.Virtual;
    }
}
