using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading;
using CATI.Tests.Support;
using CATI.Tests.Tasks;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using Xamarin.Forms;
using Xunit;
using Font = CATI.Core.Resources.Fonts.CATI.Font;

namespace CATI.Tests.CaseLog
{
    /// <summary>
    /// The background data-transfer service: started with the app (MainActivity.OnStart), it sends
    /// what a finished interview queued, and the case log then shows the interview from the server.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class UploadServiceTests
    {
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public UploadServiceTests(ServerFixture server) => _server = server;

        private JsonNode ServerCaseLog(string userPollStateId)
        {
            using var http = new HttpClient { BaseAddress = new Uri(_server.RestUrl) };
            var login = http.PostAsJsonAsync("api/enumerator/login", new { email = "amina@example.org", password = "amina-pass-1" }).Result.Content.ReadFromJsonAsync<JsonObject>().Result;
            http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + (string)login["sessionToken"]);
            var reply = http.GetAsync("api/caselog/byid?userPollStateId=" + userPollStateId).Result;
            return reply.IsSuccessStatusCode ? JsonNode.Parse(reply.Content.ReadAsStringAsync().Result) : null;
        }

        [Fact]
        public void AFinishedInterviewsUploadIsSentAndShowsInTheCaseLog()
        {
            using var host = new DeviceHost(_server);
            SignIn.ToTasks(host);

            // What a finished interview queues (InterviewPageController.Answers): its poll state. A
            // refusal, so the shared server's completes, balances and respondents stay as seeded.
            var id = "ups-" + Guid.NewGuid().ToString("N");
            var finished = new DateTime(2026, 12, 1, 12, 0, 0, DateTimeKind.Utc);
            host.Device.Run(() => ((CATI.Core.CatiApp)Application.Current).Ioc.Get<SurveySyncController>()
                .QueueUpdate(new ContextUserPollState { Id = id, PollId = "101", PollVersion = 3, State = "Refusal", TaskType = "CATI", CreatedDate = finished, MobileNumber = "+254711000099" }));
            Assert.Null(ServerCaseLog(id));

            // The user leaves the app and comes back: the service starts again and sends the queue.
            host.Device.Run(() => host.Device.Activity.PerformStop());
            host.Device.Run(() => host.Device.Activity.PerformStart());
            for (var i = 0; i < 300 && ServerCaseLog(id) == null; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("Refusal", (string)ServerCaseLog(id)["pollState"]);

            host.Tap(Font.MenuItemCaselog);
            Assert.Contains("Refusal", host.WaitFor("2026/12/01", SignIn.Wait));
        }
    }
}
