/*
 * Drives the survey package's cacher, processor and sync controller against the real server
 * process, with one server for the test class through IClassFixture. Each test logs in over REST
 * for a session token and puts it in a Settings object. Each test also builds its own database in
 * a fresh TempFileSystem, so tests share only the server. Network failure is produced by pointing
 * the settable endpoints at DeadEndpoint and then back at the server. The sync controller keeps
 * the same Settings object, so it sees each change without being rebuilt.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using CATI.Tests.Support;
using GarmeRia.AudioRecording.Models;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Network.gRPC.Service;
using GarmeRia.Network.NetStandard;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Impl;
using Xunit;

namespace CATI.Tests.Survey
{
    /// <summary>
    /// The survey package against the server stand-in: the poll list and survey contexts are kept on the device and
    /// read back without the network; a queued interview upload stays queued until the server takes it.
    /// </summary>
    public class SurveyCacherSyncTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Loopback port 1, where nothing is expected to listen, so every call to it fails.
        /// </summary>
        private const string DeadEndpoint = "http://127.0.0.1:1";

        private readonly ServerFixture _server;

        /// <summary>Uses the class's server.</summary>
        public SurveyCacherSyncTests(ServerFixture server) => _server = server;

        /// <summary>
        /// One object serves as both the network settings and the authentication provider:
        /// AuthProvider returns itself, so the token stored here is the one requests carry. The
        /// endpoints have setters so a test can redirect them partway through.
        /// </summary>
        private class Settings : INetworkSettings, IAuthenticationProvider
        {
            public string ApiEndpoint { get; set; }
            public string gRPCEndpoint { get; set; }
            public IAuthenticationProvider AuthProvider => this;
            public string ApplicationKey => null;
            public string Token { get; set; }
            public string UserId => null;
        }

        /// <summary>
        /// The e-mail and password must belong to a user in the server's seed data; the reply's
        /// token goes into settings that point at both of the server's addresses.
        /// </summary>
        private async Task<Settings> LoginAsync()
        {
            using var http = new HttpClient { BaseAddress = new System.Uri(_server.RestUrl) };
            var reply = await http.PostAsJsonAsync("api/enumerator/login", new { Email = "amina@example.org", Password = "amina-pass-1" });
            // ReadFromJsonAsync uses the web defaults, which match property names
            // case-insensitively, so a camel-case "sessionToken" fills SessionToken.
            var login = await reply.Content.ReadFromJsonAsync<LoginReply>();
            return new Settings { ApiEndpoint = _server.RestUrl, gRPCEndpoint = _server.GrpcUrl, Token = login.SessionToken };
        }

        /// <summary>
        /// Keeps every reported percentage in order, so a test can compare the whole sequence.
        /// </summary>
        private class Progress : IProgressUpdate
        {
            public List<double> Done { get; } = new List<double>();

            public void UpdateProgressStatus(ProgressChangedStatus status, long totalSize, long transfered, double progressPercent) => Done.Add(progressPercent);
        }

        private class LoginReply
        {
            public string SessionToken { get; set; }
        }

        [Fact]
        public async Task PollListAndContextAreStoredAndReadBackOffline()
        {
            using var files = new TempFileSystem();
            var settings = await LoginAsync();
            var database = new SurveyDatabase(files);
            await database.CreateTablesAsync();
            var cacher = new SurveyCacher(settings, new GrpcService(), database, files, null);

            // The poll list must update first. Before the download, the context for poll 101,
            // version 3, is not on the device; the download is what stores it.
            Assert.True((await cacher.RequestPollUpdateAsync(null)).IsSuccess());
            Assert.False(cacher.IsPollContextDownloaded(101, 3));
            var downloaded = await cacher.DownloadAndSaveSurveyContextAsync(101, 3);
            Assert.Equal("Household Radio Listening", downloaded.Poll.PublicName);

            // Poll 101's male quota is full, its female one is not.
            await cacher.LoadQuotaData("101");
            // QuotaResults is keyed by the poll id as a string and is filled by LoadQuotaData.
            var quotas = cacher.QuotaResults["101"].Results;
            // A respondent who matches the full male quota counts as reached even with an extra
            // region key. A female respondent, or one with no demographics at all, does not.
            Assert.True(cacher.IsQuotaReached(new Dictionary<string, string> { { "gender", "M" }, { "region", "Kisumu" } }, quotas));
            Assert.False(cacher.IsQuotaReached(new Dictionary<string, string> { { "gender", "F" } }, quotas));
            Assert.False(cacher.IsQuotaReached(new Dictionary<string, string>(), quotas));

            // A new cacher whose server cannot be reached reads everything from the device.
            settings.gRPCEndpoint = DeadEndpoint;
            // A new database object over the same TempFileSystem reads the tables the first one
            // created and filled.
            var offline = new SurveyCacher(settings, new GrpcService(), new SurveyDatabase(files), files, null);
            // The failed update leaves the stored list in place: both polls still read back. Poll
            // 102's context was never downloaded, so it comes back null.
            Assert.False((await offline.RequestPollUpdateAsync(null)).IsSuccess());
            Assert.Equal(new long[] { 101, 102 }, (await offline.GetAllPolls()).Select(p => p.PollId).OrderBy(id => id));
            Assert.Equal("CAPI", offline.GetPoll(102).TaskType);
            Assert.True(offline.IsPollContextDownloaded(101, 3));
            Assert.Null(await offline.GetPollContext(102, 1, false));

            // The cached context runs: answering "No" to Q1 follows its skip rule to Q4, in Swahili too.
            var context = await offline.GetPollContext(101, 3, true);
            var processor = new SurveyProcessor(new QuavivioProcessorActionExecuter(), offline);
            // Started in Swahili ("sw"). Answer "2" is the category the comment above calls "No".
            var first = processor.StartSurvey(processor.CreateGenericPollUserPoll(context.Poll, "guid", "sw"), context, "254711000003", null, null);
            Assert.Equal("Q1", first.QuestionName);
            Assert.Equal("Q4", (await processor.ProcessSurveyAnswerAsync(context, first, "2")).QuestionName);

            // The interview is kept on the device and loaded back with its answers.
            await processor.SaveSurveyStateAsync(context);
            // Single also checks that saving left exactly one progress record.
            var progress = (await processor.GetAllProgressRecords()).Single();
            var resumed = await processor.LoadInProgressPoll(progress);
            Assert.Equal("2", resumed.UserPollState.Responses.Single().AnswerText);
            await processor.RemoveProgressRecord(progress);
            Assert.Empty(await processor.GetAllProgressRecords());
        }

        [Fact]
        public async Task QueuedUpdateStaysPendingUntilItsUploadSucceeds()
        {
            using var files = new TempFileSystem();
            var settings = await LoginAsync();
            var database = new SurveyDatabase(files);
            await database.CreateTablesAsync();
            var sync = new SurveySyncController(database, new GrpcService(), new RestServiceNetHttp(), settings);
            // This state gets three queued transfers: an update, a full backup and a media upload.
            var state = new ContextUserPollState { Id = "ups-test-1", PollId = "101", State = "Completed" };
            // The photo is written before it is queued, so the media transfer has a file to send.
            File.WriteAllText(Path.Combine(files.GetAppDirectory(), "photo.jpg"), "jpeg bytes");

            sync.QueueUpdate(state);
            sync.QueueFullBackup(state);
            await sync.QueueMediaUpdate(files.GetAppDirectory(), "photo.jpg", "image/jpeg", new QuavivioSurveyContext { UserPollState = state }, "Q5");
            Assert.Equal(3, await sync.GetPendingTransfersCountAsync("ups-test-1"));

            // With both addresses dead, every transfer fails, and all three stay queued under the
            // one state id.
            settings.gRPCEndpoint = DeadEndpoint;
            settings.ApiEndpoint = DeadEndpoint;
            await sync.TransferAllUnsyncedDataAsync(null);
            Assert.True(await sync.HasPendingTransfersAsync());
            Assert.Equal(new[] { "ups-test-1" }, await sync.GetUnsyncedUserPollStateIdsAsync());

            settings.gRPCEndpoint = _server.GrpcUrl;
            settings.ApiEndpoint = _server.RestUrl;
            // One record is sent on its own, so the count drops from 3 to 2 before the bulk
            // transfer sends the rest.
            var record = (await sync.GetUnfinishedTransferRecords("ups-test-1")).First();
            Assert.True((await sync.TransferDataAsync(record)).IsSuccess());
            Assert.Equal(2, await sync.GetPendingTransfersCountAsync("ups-test-1"));
            var progress = new Progress();
            await sync.TransferAllUnsyncedDataAsync(progress);
            Assert.False(await sync.HasPendingTransfersAsync());
            // For the two remaining transfers, the reports are 0 before the first, 0.5 after one
            // of two, 1 after both, and then a further 1.
            Assert.Equal(new[] { 0, 0.5, 1, 1 }, progress.Done);
        }

        [Fact]
        public async Task QueuedRecordingStaysPendingUntilTheServerHoldsIt()
        {
            using var files = new TempFileSystem();
            var settings = await LoginAsync();
            var database = new SurveyDatabase(files);
            await database.CreateTablesAsync();
            var sync = new SurveySyncController(database, new GrpcService(), new RestServiceNetHttp(), settings);
            var context = new QuavivioSurveyContext { UserPollState = new ContextUserPollState { Id = "ups-rec-1", EnumeratorId = "7" } };
            File.WriteAllText(Path.Combine(files.GetAppDirectory(), "call1.m4a.enc"), "encrypted call");

            // The recording and its call info make two transfers for ups-rec-1.
            await sync.QueueRecordingUpdateAsync(context, "call1", files.GetAppDirectory(), "call1.m4a.enc", "call1.m4a", "audio/mp4", System.DateTime.UtcNow, "Pixel", "14", "Google", System.DateTime.UtcNow);
            sync.QueueRecordingCallInfo(context, "call1", new CallInfo { inputId = 3, stopTrigger = "HangUp" }, null);
            Assert.Equal(2, await sync.GetPendingTransfersCountAsync("ups-rec-1"));

            // Only the REST address is cut, yet both recording transfers stay queued, so their
            // sending goes through REST.
            settings.ApiEndpoint = DeadEndpoint;
            await sync.TransferAllUnsyncedDataAsync(null);
            Assert.Equal(2, await sync.GetPendingTransfersCountAsync("ups-rec-1"));

            settings.ApiEndpoint = _server.RestUrl;
            var recording = (await sync.GetUnfinishedTransferRecords("ups-rec-1")).First();
            var sent = await sync.TransferDataAsync(recording);
            Assert.True(sent.IsSuccess());
            using var http = new HttpClient();
            // The successful result's Data is an address on the server; fetching it returns the
            // uploaded bytes, which shows the server holds the file.
            Assert.Equal("encrypted call", await http.GetStringAsync(sent.Data));
            // This overload takes the user-poll-state id, sends what is left for it and returns a
            // bool, which empties the queue.
            Assert.True(await sync.TransferDataAsync("ups-rec-1"));
            Assert.False(await sync.HasPendingTransfersAsync());
        }
    }
}
