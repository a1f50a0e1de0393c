using System;

namespace GarmeRia.Network.Services
{
    public static class NetworkExtensions
    {
        public static void AppendToPath(this UriBuilder builder, string pathToAdd)
        {
            // Appends the segment with Path.Combine; GetFullPath updates Path on the builder itself.
            GetFullPath(builder, pathToAdd);
        }

        public static string GetFullPath(this UriBuilder builder, string pathToAdd)
        {
            // Path.Combine with a rooted second argument such as "/api/x" discards the existing
            // path and keeps only the second.
            builder.Path = System.IO.Path.Combine(builder.Path, pathToAdd);
            return builder.ToString();
        }
    }
}
