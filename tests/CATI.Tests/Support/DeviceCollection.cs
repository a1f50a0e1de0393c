using Xunit;

// Xamarin.Forms' platform services and current application, the main looper and the Android
// stand-ins' system services are process-wide: a test that sets them (TestPlatformServices.Init,
// the location manager) must not run while the app runs on the device, so no tests run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CATI.Tests.Support
{
    /// <summary>
    /// The tests that start the app on the device stand-in: one collection, so they run one after
    /// another (the main looper and the current application are process-wide), sharing one server.
    /// </summary>
    [CollectionDefinition(Name)]
    public class DeviceCollection : ICollectionFixture<ServerFixture>
    {
        /// <summary>The collection's name.</summary>
        public const string Name = "Device";
    }
}
