/*
 * Read-only identity of the installed app: name, build, version, data and store listing.
 */
namespace GarmeRia.Device.Services
{
    public interface IPackageInfo
    {
        string App { get; }
        string AppBuild { get; }
        string AppData { get; }
        string AppVersion { get; }
        string StoreId { get; }        
        string StoreLink { get; }
    }
}
