// Stand-in for Xamarin.Essentials.AppInfo: the package facts, set by the host (defaults from the entry assembly).
using System.Reflection;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Facts about the app package.
    /// </summary>
    public static class AppInfo
    {
        /// <summary>App name.</summary>
        public static string Name { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name;
        /// <summary>Package name.</summary>
        public static string PackageName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name;
        /// <summary>Version.</summary>
        public static string VersionString { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3);
        /// <summary>Build number.</summary>
        public static string BuildString { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version?.Revision.ToString();
    }
}
