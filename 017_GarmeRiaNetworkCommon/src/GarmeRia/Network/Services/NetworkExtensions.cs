using System;

namespace GarmeRia.Network.Services
{
    public static class NetworkExtensions
    {
        public static void AppendToPath(this UriBuilder builder, string pathToAdd)
        {
            // Appends the segment with Path.Combine, then stores the whole rendered URI string
            // back into Path, so scheme and host end up inside the path.
            builder.Path = GetFullPath(builder, pathToAdd);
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
