// Stand-in for the app's own process: each start loads the app's assemblies (CATI.*, GarmeRia.*, and sqlite-net, which keeps table mappings by type name) afresh, so the app starts with fresh static state as in a new Android process; the platform (Android, Xamarin.Forms, Essentials, plugins and libraries) stays shared with the host.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace AndroidHost
{
    /// <summary>
    /// The load context of one run of the app. While a thread has entered it, the names the app's
    /// libraries load by name (XAML's assembly=…, type names) resolve to this run's assemblies.
    /// </summary>
    public class AppProcess : AssemblyLoadContext
    {
        /// <summary>A new process for the app.</summary>
        public AppProcess() : base("app")
        {
        }

        /// <inheritdoc/>
        protected override Assembly Load(AssemblyName assemblyName)
        {
            var name = assemblyName.Name;
            if (!name.StartsWith("CATI.") && !name.StartsWith("GarmeRia.") && name != "SQLite-net")
            {
                return null;
            }

            var path = Path.Combine(AppContext.BaseDirectory, name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }
}
