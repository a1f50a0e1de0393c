/*
 * Drives the app through the footer's case log against the collection's shared server and checks
 * what it shows and sends against the server's own REST answers. StoredNotes logs in over REST
 * apart from the device and reads the notes of the rejected entry, so a test can compare what the
 * app sent with what the server kept. OpenComments takes a device from login to the comment dialog
 * of that entry. Each test starts its own device host; the debug and restart tests use a folder
 * they delete afterwards.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading;
using CATI.Tests.Support;
using CATI.Tests.Tasks;
using Xunit;
using Font = CATI.Core.Resources.Fonts.CATI.Font;

namespace CATI.Tests.CaseLog
{
    /// <summary>
    /// The case log from the footer: the interviewer's history from the server, an entry's details,
    /// and comments sent from them to the server.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class CaseLogTests
    {
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public CaseLogTests(ServerFixture server) => _server = server;

        /// <summary>The notes the server holds on amina's case log 70002 (the rejected interview).</summary>
        private string StoredNotes()
        {
            // A new client per call, so the bearer header added below is set once on each client
            // and never piles up.
            using var http = new HttpClient { BaseAddress = new Uri(_server.RestUrl) };
            // Blocks on the async calls; the login answer's sessionToken authorises the case log
            // read that follows.
            var login = http.PostAsJsonAsync("api/enumerator/login", new { email = "amina@example.org", password = "amina-pass-1" }).Result.Content.ReadFromJsonAsync<JsonObject>().Result;
            http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + (string)login["sessionToken"]);
            // The notes field can be null when the entry holds none, which is why callers guard
            // with ?? before calling Contains.
            return (string)JsonNode.Parse(http.GetStringAsync("api/caselog/byid?userPollStateId=70002").Result)["notes"];
        }

        /// <summary>Logs in, opens the case log and the comments of its rejected entry; returns the list's screen.</summary>
        private static string OpenComments(DeviceHost host)
        {
            SignIn.ToTasks(host);
            host.Tap(Font.MenuItemCaselog);
            // The screen is captured as soon as the rejected entry shows, so the returned text is
            // the list and not the later dialogs.
            var list = host.WaitFor("Rejected", SignIn.Wait);
            host.Tap("Rejected");
            host.WaitFor("Case Log Details", SignIn.Wait);
            host.Tap("Send Comments");
            host.WaitFor("Add Comment/Report Issue", SignIn.Wait);
            return list;
        }

        [Fact]
        public void TheServersEntriesShowAndACommentSentFromTheDetailsIsStored()
        {
            using var host = new DeviceHost(_server);

            var list = OpenComments(host);
            Assert.Contains("2026/11/10", list);
            Assert.Contains("2026/11/02", list);
            Assert.Contains("Complete", list);

            // The random suffix makes the comment unique, so a note left earlier on the shared
            // server cannot satisfy the checks.
            var comment = "Please check the age again " + Guid.NewGuid().ToString("N");
            host.Type("Add Note", comment);
            host.Tap("Send");

            // Sending is asynchronous, so the server is polled up to 50 times at 100 ms, about
            // five seconds, before the final assertion.
            for (var i = 0; i < 50 && !(StoredNotes() ?? "").Contains(comment); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(comment, StoredNotes());
            // After a successful send the comment dialog is expected to be closed.
            Assert.DoesNotContain("Add Comment/Report Issue", host.Screen());
        }

        [Fact]
        public void AnEmptyCommentIsNotStoredAndTheErrorShows()
        {
            // Read before the device starts, so the comparison covers everything the empty send
            // could change.
            var before = StoredNotes();
            using var host = new DeviceHost(_server);
            OpenComments(host);

            host.Tap("Send");

            // An empty comment surfaces as this network error text, and the server's notes must
            // stay exactly as they were.
            host.WaitFor("There was a network error", SignIn.Wait);
            Assert.Equal(before, StoredNotes());
        }

        [Fact]
        public void InDebugModeTheDetailsCopyTheSurveyId()
        {
            // The device starts from a folder whose settings turn debug on; the finally block
            // removes it even when an assertion fails.
            var folder = SignIn.FolderWithDebugSettings("{\"Debug\":true}");
            try
            {
                using var host = new DeviceHost(_server, folder);
                SignIn.ToTasks(host);
                host.Tap(Font.MenuItemCaselog);
                host.WaitFor("Rejected", SignIn.Wait);
                host.Tap("Rejected");
                host.WaitFor("Case Log Details", SignIn.Wait);

                host.Tap("Copy Survey ID");

                // The clipboard may be written some time after the tap, so it is polled for up to
                // about five seconds.
                for (var i = 0; i < 50 && Xamarin.Essentials.Clipboard.Text != "70002"; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal("70002", Xamarin.Essentials.Clipboard.Text);
            }
            finally
            {
                System.IO.Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AfterARestartTheFilterListsThePastPollsAndOneNarrowsTheList()
        {
            // One folder for both hosts, so the second start finds what the first login stored.
            var folder = System.IO.Directory.CreateTempSubdirectory("device-").FullName;
            try
            {
                using (var host = new DeviceHost(_server, folder))
                {
                    SignIn.ToTasks(host);
                }

                // Right after a fresh login the filter is empty (the first sync's mark stands although its
                // past-polls fetch failed); started again with the stored token, the app's load fetches them.
                using (var host = new DeviceHost(_server, folder))
                {
                    // On a restart from the kept folder the app asks this first; answering No goes
                    // on to the tasks. The longer timeout allows for the app's startup.
                    host.WaitFor("reset the debug flags?", TimeSpan.FromSeconds(60));
                    host.Tap("No");
                    host.WaitFor("Household Radio Listening", SignIn.Wait);
                    host.Tap(Font.MenuItemCaselog);
                    host.WaitFor("2026/11/10", SignIn.Wait);
                    host.Tap("Filter Project");
                    // Carriage returns are removed so the two past polls compare as consecutive
                    // lines, in this order.
                    Assert.Contains("- Household Radio Listening\n- Market Price Check", host.WaitFor("[ Cancel ]", SignIn.Wait).Replace("\r", ""));

                    host.Tap("Household Radio Listening");

                    var list = host.Screen();
                    // Waits up to ten seconds for the narrowed list: the other poll's entry gone
                    // and an entry of the chosen poll present. If it never settles, the assertions
                    // below fail.
                    for (var i = 0; i < 100 && (list.Contains("2026/11/10") || !list.Contains("2026/11/02")); i++)
                    {
                        Thread.Sleep(100);
                        list = host.Screen();
                    }
                    Assert.Contains("2026/11/03", list);
                    Assert.Contains("2026/11/02", list);
                    Assert.DoesNotContain("2026/11/10", list);
                    // Choosing a poll is expected to close the filter dialog.
                    Assert.DoesNotContain("[ Cancel ]", list);
                }
            }
            finally
            {
                System.IO.Directory.Delete(folder, true);
            }
        }
    }
}
