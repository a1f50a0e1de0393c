// Stand-in for Xamarin.Essentials.DeviceIdiom.
namespace Xamarin.Essentials
{
    /// <summary>
    /// A kind of device.
    /// </summary>
    public readonly struct DeviceIdiom
    {
        private readonly string _name;

        private DeviceIdiom(string name)
        {
            _name = name;
        }

        /// <summary>Phone.</summary>
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        /// <summary>The name.</summary>
        public override string ToString() => _name;
    }
}
