/*
 * Runs two device tests against one shared server seeded with four extra polls, so amina's list
 * shows six titles. Each test starts its own DeviceHost and signs in through SignIn.ToTasks. It
 * then drives the search through the Search helper, which types into the entry, waits and returns
 * the screen text that the assertions read. Because the server is a class fixture, both tests see
 * the same polls.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading;
using CATI.Tests.Support;
using Xunit;

namespace CATI.Tests.Tasks
{
    /// <summary>
    /// The task list after login: the interviewer's polls from the server, and the search that shows
    /// once there are more than five of them.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class TasksTests : IClassFixture<TasksTests.SixPollsServer>
    {
        /// <summary>The seeded server with four more polls for amina (203–206).</summary>
        public class SixPollsServer : ServerFixture
        {
            /// <summary>Starts it.</summary>
            public SixPollsServer() : base(seed =>
            {
                // The four ids share the prefix "20", which the second test searches for; "Water
                // Access" (203) and "Bus Fares" (206) are the titles it expects that search to
                // keep.
                foreach (var (id, title) in new[] { (203, "Water Access"), (204, "Mobile Money Use"), (205, "School Meals"), (206, "Bus Fares") })
                {
                    seed["polls"].AsArray().Add(new JsonObject
                    {
                        ["pollId"] = id,
                        ["assignedTo"] = new JsonArray("U1001"),
                        ["info"] = new JsonObject { ["pollVersion"] = 1, ["title"] = title, ["taskType"] = "CATI", ["expireDate"] = "2027-06-30T00:00:00Z", ["allowManualInput"] = true, ["minimumLoi"] = "4" },
                    });
                }
            })
            {
            }
        }

        private readonly ServerFixture _server;

        /// <summary>Uses the class's server.</summary>
        public TasksTests(SixPollsServer server) => _server = server;

        /// <summary>
        /// Waits up to SignIn.Wait for the entry's "{SearchEntry}" marker before typing. It then
        /// sleeps 1.5 s, well past the 800 ms pause, so the returned screen shows the filtered list
        /// and not the one from before the text changed.
        /// </summary>
        private static string Search(DeviceHost host, string text)
        {
            host.WaitFor("{SearchEntry}", SignIn.Wait);
            host.Type("SearchEntry", text);
            // The list is filtered once typing has paused for 800 ms.
            Thread.Sleep(1500);
            return host.Screen();
        }

        [Fact]
        public void AfterLoginTheListShowsThePollsAndASearchNarrowsItToOne()
        {
            using var host = new DeviceHost(_server);

            SignIn.ToTasks(host);
            // ToTasks returns once "Household Radio Listening" has shown quietly; waiting also for
            // "Bus Fares", one of the added polls, makes sure the extra polls are on screen before
            // all six titles are checked.
            var screen = host.WaitFor("Bus Fares", SignIn.Wait);
            foreach (var title in new[] { "Household Radio Listening", "Market Price Check", "Water Access", "Mobile Money Use", "School Meals", "Bus Fares" })
            {
                Assert.Contains(title, screen);
            }

            // Lowercase "market" still finds the capitalised "Market Price Check", and the other
            // polls leave the list.
            screen = Search(host, "market");
            Assert.Contains("Market Price Check", screen);
            Assert.DoesNotContain("Household Radio Listening", screen);
            Assert.DoesNotContain("Bus Fares", screen);
        }

        [Fact]
        public void SearchMatchesNameOrIdAndShowsTheEmptyStateWhenNothingMatches()
        {
            using var host = new DeviceHost(_server);
            SignIn.ToTasks(host);

            // "20" appears in none of the titles, so Water Access and Bus Fares stay by their ids,
            // while Market Price Check is expected to drop out.
            var screen = Search(host, "20");
            Assert.Contains("Water Access", screen);
            Assert.Contains("Bus Fares", screen);
            Assert.DoesNotContain("Market Price Check", screen);

            // All-caps text still finds "School Meals", so case is ignored.
            screen = Search(host, "SCHOOL");
            Assert.Contains("School Meals", screen);
            Assert.DoesNotContain("Water Access", screen);

            // With no match, the list gives way to the empty-state text.
            screen = Search(host, "zzz");
            Assert.Contains("No surveys available with that name", screen);
            Assert.DoesNotContain("School Meals", screen);

            // Clearing the text brings every poll back and removes the empty state.
            screen = Search(host, "");
            Assert.Contains("Household Radio Listening", screen);
            Assert.Contains("Bus Fares", screen);
            Assert.DoesNotContain("No surveys available with that name", screen);
        }
    }
}
