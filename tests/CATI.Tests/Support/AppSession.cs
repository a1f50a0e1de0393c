using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace CATI.Tests.Support
{
    /// <summary>
    /// What a user does first: logs in from the app's start and passes the start-up dialogs; and
    /// the same user's session with the server, to read back what the app stored.
    /// </summary>
    public static class AppSession
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Logs in with e-mail and password on the login page and waits for the task list, saying
        /// no to the debug-settings warning and "not now" to the permissions dialog.
        /// </summary>
        public static void LogIn(DeviceHost host, string email, string password)
        {
            host.WaitFor("Register Now", Wait);
            host.Type("Username (e.g. user@mail.com)", email);
            host.Tap("Login");
            host.WaitFor("Enter password", Wait);
            host.Type("Password", password);
            host.Tap("Continue");
            host.WaitFor("Not you?", Wait);
            for (var i = 0; i < 100 && !host.Screen().Contains("Estimated LOI"); i++)
            {
                var screen = host.Screen();
                if (screen.Contains("reset the debug flags"))
                {
                    host.Tap("No");
                }
                else if (screen.Contains("Not now"))
                {
                    host.Tap("Not now");
                }

                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>Sends a REST request to the server as the user and returns the reply's JSON.</summary>
        public static JsonElement Ask(ServerFixture server, string email, string password, HttpMethod method, string path, object body = null)
        {
            using var http = new HttpClient { BaseAddress = new Uri(server.RestUrl) };
            var login = http.PostAsJsonAsync("api/enumerator/login", new { Email = email, Password = password }).Result;
            var token = JsonDocument.Parse(login.Content.ReadAsStringAsync().Result).RootElement.GetProperty("sessionToken").GetString();
            var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            return JsonDocument.Parse(http.SendAsync(request).Result.Content.ReadAsStringAsync().Result).RootElement;
        }
    }
}
