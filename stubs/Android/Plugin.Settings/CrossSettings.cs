// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings.CrossSettings); only the members the app calls.
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// Gives the settings store of the device.
    /// </summary>
    public static class CrossSettings
    {
        private static readonly ISettings _current = new SettingsImplementation();

        /// <summary>The settings store.</summary>
        public static ISettings Current => _current;
    }
}
