using GarmeRia.Device.Models;

namespace GarmeRia.Device.Android.Services
{
    /// <summary>
    /// Receives device position updates as LocationMessage values, one call per update.
    /// </summary>
    public interface ILocationListener
    {
        void OnLocation(LocationMessage location);
    }
}
