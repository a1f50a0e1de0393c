using System;
using System.Diagnostics;
using System.Text.Json.Nodes;
using System.Threading;
using CATI.Tests.Support;
using Xunit;

namespace CATI.Tests.Tasks
{
    /// <summary>
    /// The task list's reload: the list is asked of the server again, so a poll that has expired
    /// there since the login leaves the list.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class RefreshTests : IClassFixture<RefreshTests.ExpiringPollServer>
    {
        /// <summary>How long after the server's start its extra poll expires.</summary>
        private static readonly TimeSpan Expiry = TimeSpan.FromSeconds(30);

        /// <summary>The seeded server with one more poll for amina that expires soon after it starts.</summary>
        public class ExpiringPollServer : ServerFixture
        {
            /// <summary>Starts it.</summary>
            public ExpiringPollServer() : base(seed => seed["polls"].AsArray().Add(new JsonObject
            {
                ["pollId"] = 207,
                ["assignedTo"] = new JsonArray("U1001"),
                ["info"] = new JsonObject { ["pollVersion"] = 1, ["title"] = "Ends Soon", ["taskType"] = "CATI", ["expireDate"] = DateTime.UtcNow.Add(Expiry).ToString("o"), ["allowManualInput"] = true },
            }))
            {
            }

            /// <summary>Time since the start.</summary>
            public Stopwatch Age { get; } = Stopwatch.StartNew();
        }

        private readonly ExpiringPollServer _server;

        /// <summary>Uses the class's server.</summary>
        public RefreshTests(ExpiringPollServer server) => _server = server;

        [Fact]
        public void ReloadDropsAPollThatExpiredOnTheServer()
        {
            using var host = new DeviceHost(_server);
            Assert.Contains("Ends Soon", SignIn.ToTasks(host));

            Thread.Sleep(Expiry - _server.Age.Elapsed + TimeSpan.FromSeconds(1));
            Assert.Contains("Ends Soon", host.Screen());
            host.Tap("\u21BB");

            for (var i = 0; i < 100 && host.Screen().Contains("Ends Soon"); i++)
            {
                Thread.Sleep(100);
            }
            var screen = host.Screen();
            Assert.DoesNotContain("Ends Soon", screen);
            Assert.Contains("Household Radio Listening", screen);
        }
    }
}
