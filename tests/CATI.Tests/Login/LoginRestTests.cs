using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using CATI.Tests.Support;
using Xunit;

namespace CATI.Tests.Login
{
    /// <summary>
    /// The login job rests on the backend's rule: a seeded interviewer's password gives a session token that opens
    /// later calls; a wrong password, and a token the server never issued, are refused.
    /// </summary>
    public class LoginRestTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        /// <summary>Uses the class's server.</summary>
        public LoginRestTests(ServerFixture server) => _server = server;

        [Fact]
        public async Task PasswordGivesATokenAndAWrongOneIsRefused()
        {
            using var http = new HttpClient { BaseAddress = new System.Uri(_server.RestUrl) };

            var wrong = await http.PostAsJsonAsync("api/enumerator/login", new { Email = "amina@example.org", Password = "not-her-password" });
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);

            var right = await http.PostAsJsonAsync("api/enumerator/login", new { Email = "amina@example.org", Password = "amina-pass-1" });
            var login = await right.Content.ReadFromJsonAsync<LoginReply>();
            Assert.Equal("U1001", login.UserId);

            var info = new HttpRequestMessage(HttpMethod.Get, "api/enumerator/info");
            info.Headers.TryAddWithoutValidation("Authorization", "Bearer " + login.SessionToken);
            Assert.Equal(HttpStatusCode.OK, (await http.SendAsync(info)).StatusCode);

            var forged = new HttpRequestMessage(HttpMethod.Get, "api/enumerator/info");
            forged.Headers.TryAddWithoutValidation("Authorization", "Bearer not-issued");
            Assert.Equal(HttpStatusCode.Unauthorized, (await http.SendAsync(forged)).StatusCode);
        }

        private class LoginReply
        {
            public string SessionToken { get; set; }
            public string UserId { get; set; }
        }
    }
}
