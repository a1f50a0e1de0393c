using System;
using System.Net.Http;
using CATI.Tests.Support;
using Xunit;
using CatiFont = CATI.Core.Resources.Fonts.CATI.Font;

namespace CATI.Tests.CallBack
{
    /// <summary>
    /// Quality-check calls: a supervisor's Calls tab lists the quality-check polls; an interview
    /// still inside its check period is dialled and reviewed, and the review's note is stored on
    /// the server. One past its period is refused, a review needs notes, a different respondent is
    /// noted as such, and an interviewer who is no supervisor sees the plain callback list.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class QualityCheckTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public QualityCheckTests(ServerFixture server) => _server = server;

        /// <summary>Logs in from the app's start and opens the Calls tab.</summary>
        private static void OpenCalls(DeviceHost host, string email, string password)
        {
            AppSession.LogIn(host, email, password);
            host.Tap(CatiFont.MenuItemCallback);
        }

        /// <summary>Opens the performed interviews of the seeded poll and selects one by its id.</summary>
        private static void SelectInterview(DeviceHost host, string id)
        {
            host.WaitFor("Quality Check - Call Back", Wait);
            host.Tap("Quality Check - Call Back");
            host.Tap("Household Radio Listening");
            host.WaitFor("Please Select a Survey", Wait);
            // The search lists the interviews once they have loaded.
            host.Tap("Please Select a Survey");
            for (var i = 0; i < 60 && !host.Screen().Contains(id); i++)
            {
                host.Tap("Cancel");
                System.Threading.Thread.Sleep(500);
                host.Tap("Please Select a Survey");
            }

            host.Tap(id);
            host.Tap("Continue");
        }

        [Fact]
        public void SupervisorReviewsAnInterviewAndTheServerHoldsTheNote()
        {
            using (var host = new DeviceHost(_server))
            {
                OpenCalls(host, "brian@example.org", "brian-pass-2");
                SelectInterview(host, "70002");

                var interview = host.WaitFor("Start Review", Wait);
                Assert.Contains("Amina Otieno", interview);
                host.Tap("+254711000002");
                host.WaitFor("coppied to the clipboard", Wait);
                Assert.Equal("+254711000002", Xamarin.Essentials.Clipboard.Text);
                host.Tap("OK");

                host.Tap("Start Review");
                host.WaitFor("calling back about the radio survey", Wait);
                host.Tap("Continue");
                host.WaitFor("Notes:", Wait);
                host.Type("Add Note", "Respondent confirmed the interview.");
                host.Tap("Complete");
                host.WaitFor("Thank you for your time!", Wait);
            }

            var notes = AppSession.Ask(_server, "brian@example.org", "brian-pass-2", HttpMethod.Post, "api/qualitycheck/savenotes",
                new { UserPollStateId = "70002", Notes = "read back", ResponseType = 0 });
            Assert.Contains("Respondent confirmed the interview.", notes.ToString());
        }

        [Fact]
        public void ExpiredInterviewAndEmptyNotesAreRefusedADifferentRespondentIsNotedAndAnInterviewerSeesThePlainList()
        {
            using (var host = new DeviceHost(_server))
            {
                OpenCalls(host, "brian@example.org", "brian-pass-2");
                SelectInterview(host, "70001");
                host.WaitFor("Quality Check No Longer Possible", Wait);
                host.Tap("OK");

                host.Tap("70001");
                host.WaitFor("Clear", Wait);
                host.Tap("Clear");
                host.Tap("70002");
                host.Tap("Continue");
                host.WaitFor("Start Review", Wait);
                host.Tap("Start Review");
                host.WaitFor("calling back about the radio survey", Wait);
                host.Tap("Continue");
                host.WaitFor("Notes:", Wait);
                host.Tap("Complete");
                host.WaitFor("You must input notes to be able to continue.", Wait);
                host.Tap("OK");
                host.Tap("Different Respondent");
                host.WaitFor("Please Select a Survey", Wait);
            }

            var notes = AppSession.Ask(_server, "brian@example.org", "brian-pass-2", HttpMethod.Post, "api/qualitycheck/savenotes",
                new { UserPollStateId = "70002", Notes = "read back", ResponseType = 0 });
            Assert.Contains("\"DifferentRespondent\"", notes.ToString());

            using (var host = new DeviceHost(_server))
            {
                OpenCalls(host, "amina@example.org", "amina-pass-1");
                var screen = host.WaitFor("There are currently no call backs available for you.", Wait);
                Assert.DoesNotContain("Quality Check", screen);
            }
        }
    }
}
