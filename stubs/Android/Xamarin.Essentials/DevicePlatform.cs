// Stand-in for Xamarin.Essentials.DevicePlatform.
namespace Xamarin.Essentials
{
    /// <summary>
    /// An operating system.
    /// </summary>
    public readonly struct DevicePlatform
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        /// <summary>Android.</summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        /// <summary>The name.</summary>
        public override string ToString() => _name;
    }
}
