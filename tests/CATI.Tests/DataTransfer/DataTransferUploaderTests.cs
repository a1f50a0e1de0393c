/*
 * Runs the data-transfer uploader directly, outside the app, against the fixture server's REST
 * endpoint with a session token from a plain REST login. Transfers are queued into a SQLite table
 * in a fresh temporary folder, and UploadAsync sends the queue and returns how many went through.
 * The test then reads the stored records back to check status, HTTP code, answer, send time and
 * attempt count.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using CATI.Tests.Support;
using GarmeRia.Database.RelationalSqLite;
using GarmeRia.DataTransfer.Models;
using GarmeRia.DataTransfer.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.gRPC.Service;
using GarmeRia.Network.NetStandard;
using Xunit;

namespace CATI.Tests.DataTransfer
{
    /// <summary>
    /// The upload queue against the backend stand-in: what the server accepts is marked sent with
    /// its answer, what it refuses stays queued for the next run.
    /// </summary>
    public class DataTransferUploaderTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public DataTransferUploaderTests(ServerFixture server) => _server = server;

        /// <summary>
        /// One object serves as both the network settings and their authentication provider, giving
        /// the uploader the REST endpoint and the session token; the other members are null.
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

        [Fact]
        public async Task SentTransferIsRecordedAndAFailedOneStaysQueued()
        {
            using var http = new HttpClient { BaseAddress = new Uri(_server.RestUrl) };
            var login = await http.PostAsJsonAsync("api/enumerator/login", new { Email = "amina@example.org", Password = "amina-pass-1" });
            var token = (await login.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>()).GetProperty("sessionToken").GetString();

            var folder = Directory.CreateTempSubdirectory().FullName;
            var table = new DatabaseFactoryMobileSqLiteAsync().Build(folder, "DataTransfer.db").GetTable<DataTransferRecord>();
            var settings = new Settings { ApiEndpoint = _server.RestUrl, Token = token };
            var uploader = new DataTransferUploader(new DataTransferDal(table), null, new RestServiceNetHttp(), new GrpcService(), settings, null);

            // One route the server answers and one it does not know, so a single run meets both
            // outcomes.
            var goodId = await uploader.QueueAsync("api/enumerator/callsinfo", "{\"id\":\"call-7-001info\"}");
            var badId = await uploader.QueueAsync("api/enumerator/nosuchroute", "{}");

            // Only the accepted transfer counts as sent.
            Assert.Equal(1, await uploader.UploadAsync());

            var good = await table.GetAsync(goodId);
            Assert.Equal(DataTransferStatus.Sent, good.Status);
            Assert.Equal(200, good.HttpCode);
            // The server's reply is stored as the record's result; here it echoes the queued id.
            Assert.Contains("call-7-001info", good.Result);
            Assert.NotNull(good.SentUtc);

            // The second run retries the refused transfer and sends nothing; afterwards it is the
            // only queued record, counted as two attempts with the last 404 kept.
            Assert.Equal(0, await uploader.UploadAsync());
            var queued = (await new DataTransferDal(table).GetQueuedAsync()).Single();
            Assert.Equal(badId, queued.Id);
            Assert.Equal(DataTransferStatus.Queued, queued.Status);
            Assert.Equal(2, queued.Attempts);
            Assert.Equal(404, queued.HttpCode);
        }
    }
}
