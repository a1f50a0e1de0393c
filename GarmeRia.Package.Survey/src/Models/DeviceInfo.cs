/*
 * Nullable device width and height; null means no value was set.
 */
namespace GarmeRia.Package.Survey.Models
{
    public class DeviceInfo
    {
        public double? Width { get; set; }

        public double? Height { get; set; }
    }
}
