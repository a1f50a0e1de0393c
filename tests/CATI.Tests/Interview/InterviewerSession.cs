using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using CATI.Tests.Support;
using CATI.Tests.Tasks;

namespace CATI.Tests.Interview
{
    /// <summary>
    /// What an interviewer does before and around an interview: turn the recording (accessibility)
    /// service on in the device's settings, start the app, log in as amina, pass the first dialogs,
    /// open a poll of the task list; and what the server holds afterwards.
    /// </summary>
    internal static class InterviewerSession
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        /// <summary>The app started and logged in, showing the task list.</summary>
        public static DeviceHost Start(ServerFixture server)
        {
            Android.Provider.Settings.Secure.Values[Android.Provider.Settings.Secure.EnabledAccessibilityServices] =
                new com.garmeria.quaviviointerviewer.CatiAudioRecordingConfig().ServicePackageId;
            var host = new DeviceHost(server);
            SignIn.LogIn(host);
            // The debug flags (the server's endpoints) are shown once per app process.
            host.WaitFor("Not you?", Wait);
            Thread.Sleep(1000);
            if (host.Screen().Contains("Would you like to reset the debug flags?"))
            {
                host.Tap("No");
            }
            return host;
        }

        /// <summary>
        /// Turns the recording service off again: the device's settings are process-wide here, and
        /// other tests start with it off.
        /// </summary>
        public static void End()
        {
            Android.Provider.Settings.Secure.Values.Remove(Android.Provider.Settings.Secure.EnabledAccessibilityServices);
        }

        /// <summary>
        /// Taps the poll (again while the task list ignores it or failed to load) and waits for the
        /// interview page, passing the permissions prompt and the survey's download dialog.
        /// </summary>
        public static string OpenPoll(DeviceHost host, string title, string shows)
        {
            for (var i = 0; i < 600 && !host.Screen().Contains(shows); i++)
            {
                var screen = host.Screen();
                var button = new[] { "Not now", "OK" }.FirstOrDefault(b => screen.Contains($"[ {b} ]"));
                if (button != null)
                {
                    host.Tap(button);
                }
                else if (i % 30 == 0 && screen.StartsWith("== TasksPage"))
                {
                    // A list that failed to load is loaded again from the Tasks tab.
                    host.Tap(screen.Contains(title) ? title : CATI.Core.Resources.Fonts.CATI.Font.MenuItemMenu);
                }
                Thread.Sleep(100);
            }
            return host.WaitFor(shows, Wait);
        }

        /// <summary>Taps the text, when the page is not busy, until the screen shows what it leads to.</summary>
        public static string TapUntil(DeviceHost host, string text, string shows)
        {
            for (var i = 0; i < 100 && !host.Screen().Contains(shows); i++)
            {
                Thread.Sleep(300);
                var screen = host.Screen();
                if (screen.Contains(text) && !screen.Contains("(busy)"))
                {
                    host.Tap(text);
                }
            }
            return host.WaitFor(shows, Wait);
        }

        /// <summary>
        /// From a question, the header's action button: Case Information, the disposition, the
        /// schedule dialog with its prompt, today, its confirmation; then from the poll's start page
        /// back to the task list.
        /// </summary>
        public static void ScheduleForToday(DeviceHost host, string disposition, string prompt, string confirmation, string startShows, string pollTitle)
        {
            host.Tap(CATI.Core.Resources.Fonts.CATI.Font.AddCircle);
            host.WaitFor("Case Information", Wait);
            host.Tap("Case Information");
            host.WaitFor(disposition, Wait);
            host.Tap(disposition);
            host.Tap("Confirm");
            host.WaitFor("[ Continue ]", Wait);
            host.Tap("Continue");
            host.WaitFor(prompt, Wait);
            host.Tap("Next");
            host.WaitFor(confirmation, Wait);
            host.Tap("Confirm");
            host.WaitFor(startShows, Wait);
            host.Back();
            host.WaitFor(pollTitle, Wait);
        }

        /// <summary>
        /// From "Which station do you listen to most?" of the radio poll, its remaining questions
        /// answered to the finished view.
        /// </summary>
        public static void FinishRadioListening(DeviceHost host, string hours)
        {
            host.WaitFor("Which station do you listen to most?", Wait);
            host.Tap("Radio Citizen");
            host.WaitFor("How many hours a day do you listen?", Wait);
            host.Type("Answer", hours);
            host.Tap("Next");
            host.WaitFor("Any other comments?", Wait);
            host.Tap("Next");
            host.WaitFor("Thank you for your time.", Wait);
            host.Tap("Next");
            host.WaitFor("Survey Finished", Wait);
        }

        /// <summary>The case logs the server holds for the poll, as amina sees them.</summary>
        public static JsonElement[] ServerCaseLogs(ServerFixture server, long pollId)
        {
            using var http = new HttpClient();
            var login = http.PostAsync(server.RestUrl + "/api/enumerator/login",
                new StringContent("{\"email\":\"amina@example.org\",\"password\":\"amina-pass-1\"}", Encoding.UTF8, "application/json")).Result;
            var token = JsonDocument.Parse(login.Content.ReadAsStringAsync().Result).RootElement.GetProperty("sessionToken").GetString();
            http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
            var list = JsonDocument.Parse(http.GetStringAsync($"{server.RestUrl}/api/caselog/list?pollId={pollId}").Result);
            return list.RootElement.GetProperty("items").EnumerateArray().ToArray();
        }
    }
}
