/*
 * Supplies device, locale and time-zone details for IDeviceInfo, mostly from the
 * Xamarin.Essentials DeviceInfo, the current culture and the local time zone. Platform-specific
 * identifiers are left abstract for subclasses. A subclass that cannot supply a value can return
 * the result of Unimplemented, which logs a warning.
 */
using System;
using Xamarin.Essentials;

namespace GarmeRia.Device.Services
{
    public abstract class DeviceInfoBase : IDeviceInfo
    {
        public virtual bool IsEmulator => Xamarin.Essentials.DeviceInfo.DeviceType == Xamarin.Essentials.DeviceType.Virtual;

        /// <summary>
        /// Joins four values with single spaces: the upper-cased manufacturer, the model, the
        /// Essentials idiom and the device type.
        /// </summary>
        public virtual string DeviceData => $"{Manufacturer} {Model} {Xamarin.Essentials.DeviceInfo.Idiom} {Xamarin.Essentials.DeviceInfo.DeviceType}";

        public virtual string Language => System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

        /// <summary>
        /// ToUpper with no culture argument upper-cases by the current culture's rules.
        /// </summary>
        public virtual string Manufacturer => Xamarin.Essentials.DeviceInfo.Manufacturer.ToUpper();

        public virtual string Model => Xamarin.Essentials.DeviceInfo.Model;

        /// <summary>
        /// Os is the Xamarin.Forms RuntimePlatform string, the same one compared with
        /// GarmeRiaDevice.Android elsewhere, while Platform formats the Essentials DevicePlatform.
        /// </summary>
        public virtual string Os => Xamarin.Forms.Device.RuntimePlatform;

        public virtual string OsVersion => Xamarin.Essentials.DeviceInfo.Version.ToString();

        public virtual string Platform => $"{Xamarin.Essentials.DeviceInfo.Platform}";

        public virtual string TimeZoneId => System.TimeZoneInfo.Local.Id;

        public abstract string Fingerprint { get; }

        /// <summary>
        /// Where the app was installed from (the installing package, or how it came).
        /// </summary>
        public abstract string InstallSource { get; }

        public abstract string Product { get; }

        public abstract string Serial { get; }

        public abstract string Sdk { get; }

        public abstract string SdkId { get; }

        public abstract string Uuid { get; }

        /// <summary>
        /// Logs a warning that names the item and returns the fixed text "n/a", so an abstract
        /// string property still gets a value.
        /// </summary>
        protected string Unimplemented(string item)
        {
            Core.Log.Warning(item + " type not implemented");
            return "n/a";
        }
    }
}
