/*
 * Read-only description of the device: hardware, operating system, language, time zone and
 * identifiers, plus an emulator flag. The interface fixes no format for any of these strings.
 */
namespace GarmeRia.Device.Services
{
    public interface IDeviceInfo
    {
        bool IsEmulator { get; }
        string DeviceData { get; }
        string Fingerprint { get; }
        string Language { get; }
        string Manufacturer { get; }
        string Model { get; }
        string Os { get; }
        string OsVersion { get; }
        string Platform { get; }
        string Product { get; }
        string Sdk { get; }
        string SdkId { get; }
        string Serial { get; }
        string TimeZoneId { get; }
        string Uuid { get; }
    }
}
