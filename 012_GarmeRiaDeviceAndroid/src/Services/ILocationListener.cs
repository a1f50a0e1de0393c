using GarmeRia.Device.Services;

namespace GarmeRia.Device.Android.Services
{
    /// <summary>
    /// Receives device position updates as LocationEvent values, one call per update.
    /// </summary>
    public interface ILocationListener
    {
        void OnLocation(LocationEvent location);
    }
}
