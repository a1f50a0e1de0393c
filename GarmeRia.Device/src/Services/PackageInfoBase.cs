/*
 * Supplies app identity from the Xamarin.Essentials AppInfo: name with version, build string,
 * package name and version string. The three store properties return null and log a critical
 * message on every read until a subclass overrides them.
 */
using Xamarin.Essentials;

namespace GarmeRia.Device.Services
{
    public abstract class PackageInfoBase : IPackageInfo
    {
        /// <summary>
        /// For example, name "Demo" with version "1.2" gives "Demo 1.2".
        /// </summary>
        public virtual string App => $"{Xamarin.Essentials.AppInfo.Name} {Xamarin.Essentials.AppInfo.VersionString}";

        public virtual string AppBuild => Xamarin.Essentials.AppInfo.BuildString;

        public virtual string AppData => Xamarin.Essentials.AppInfo.PackageName;

        public virtual string AppVersion => Xamarin.Essentials.AppInfo.VersionString;

        /// <summary>
        /// Logs at critical level on every read, not only the first.
        /// </summary>
        public virtual string StoreId
        {
            get
            {
                Core.Log.Critical("Store id needs to be customized per App/Os Deliverable");
                return null;
            }
        }

        /// <summary>
        /// The store the app was delivered through; like StoreId, null until a subclass overrides it.
        /// </summary>
        public virtual string Store
        {
            get
            {
                Core.Log.Critical("Store needs to be customized per App/Os Deliverable");
                return null;
            }
        }

        /// <summary>
        /// Like StoreId and Store, this returns null with a critical log until overridden.
        /// </summary>
        public virtual string StoreLink
        {
            get
            {
                Core.Log.Critical("StoreLink needs to be customized per App/Os Deliverable");
                return null;
            }
        }
    }
}
