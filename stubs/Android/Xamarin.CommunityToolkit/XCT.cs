// Stand-in for Xamarin.CommunityToolkit.Helpers.XCT: the toolkit's init call.
namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>
    /// The toolkit's entry point.
    /// </summary>
    public static class XCT
    {
        /// <summary>Whether <see cref="Init"/> ran.</summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>Makes the toolkit ready (nothing to load on this device).</summary>
        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
