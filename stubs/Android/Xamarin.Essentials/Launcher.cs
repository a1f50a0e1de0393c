// Stand-in for Xamarin.Essentials.Launcher: opened URIs are kept in a list the host reads; a URI opens when it is absolute.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Opens URIs in other apps.
    /// </summary>
    public static class Launcher
    {
        /// <summary>URIs opened so far.</summary>
        public static List<string> Launched { get; } = new List<string>();

        /// <summary>Whether some app can open the URI.</summary>
        public static Task<bool> CanOpenAsync(string uri)
        {
            return Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));
        }

        /// <summary>Opens the URI when it can be opened.</summary>
        public static async Task<bool> TryOpenAsync(string uri)
        {
            if (!await CanOpenAsync(uri))
            {
                return false;
            }

            lock (Launched)
            {
                Launched.Add(uri);
            }

            return true;
        }
    }
}
