/*
 * Scans the assemblies loaded in the current AppDomain for embedded manifest resources. One method
 * collects the resource names of all of them, and the other returns the first assembly whose list
 * holds an exact name. Each assembly is read inside its own try block, so one assembly that fails
 * to read does not stop the scan.
 */
using System.Collections.Generic;
using System;
using System.Reflection;

namespace GarmeRia.Core.Extensions
{
    public static class AssemblyHelpers
    {
        public static IEnumerable<string> GetAppResources()
        {
            List<string> app_resources = new List<string>();

            var appDomain = AppDomain.CurrentDomain;
            var assemblies = appDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                try
                {
                    var resources = assembly.GetManifestResourceNames();
                    foreach (var rsrc in resources)
                    {
                        app_resources.Add(rsrc);
                    }
                }
                catch (Exception ex)
                {
                    // A failing assembly adds a line of error text instead of names, so these
                    // strings appear in the result next to real resource names.
                    app_resources.Add(string.Format("Exception reading {0}. {1}", assembly.GetName(), ex.ToString()));
                }
            }

            return app_resources;
        }

        public static Assembly GetAssemblyForResource(string path)
        {
            Assembly return_assembly = null;
            var appDomain = AppDomain.CurrentDomain;
            var assemblies = appDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                try
                {
                    var resources = assembly.GetManifestResourceNames();
                    foreach (var rsrc in resources)
                    {
                        // string.Equals(string) is ordinal and case-sensitive. The first matching
                        // assembly in load order wins, and null is returned when none match.
                        if (rsrc.Equals(path))
                        {
                            return assembly;
                        }
                    }
                }
                catch (Exception) { }
            }
            return return_assembly;
        }
    }
}
