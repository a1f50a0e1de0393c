/*
 * Holds platform name constants that other code compares with Xamarin.Forms RuntimePlatform.
 */
namespace GarmeRia.Device
{
    public static class GarmeRiaDevice
    {
        public const string Android = "Android";
        public const string iOS = "iOS";

        public static void Init()
        {
        }
    }
}
