using Xunit;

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
