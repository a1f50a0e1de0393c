using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using CATI.Core;
using CATI.Tests.Support;
using CATI.Tests.Tasks;
using Xunit;
using Font = CATI.Core.Resources.Fonts.CATI.Font;

namespace CATI.Tests.Settings
{
    /// <summary>
    /// The Settings tab from the app's start, as amina uses it: her profile, about and the developer
    /// screen behind ten taps, the privacy link, the permissions, the hotline, the support email and
    /// the emergency recovery; and the limited settings of the login page.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class SettingsJobTests
    {
        /// <summary>
        /// Used for each wait after the app is up; waits for the first page after a start use 60
        /// seconds instead, since the load steps run first.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public SettingsJobTests(ServerFixture server) => _server = server;

        /// <summary>Logs amina in from the login page and opens the Settings tab.</summary>
        private static void OpenSettings(DeviceHost host)
        {
            // Leaves the app on the task list, which EnterSettings waits for.
            SignIn.LogIn(host);
            EnterSettings(host);
        }

        /// <summary>From the task list, past its start-up dialogs (debug flags, permissions; either may come first), taps the footer's settings.</summary>
        private static void EnterSettings(DeviceHost host)
        {
            // The task list's marker shows before its start-up dialogs, so the dialogs are handled
            // after it appears.
            host.WaitFor("Not you?", TimeSpan.FromSeconds(60));
            var quiet = Stopwatch.StartNew();
            // The loop ends only after two seconds in which no dialog was seen: each tap restarts
            // the stopwatch, so a dialog at 0.5 s moves the end to 2.5 s, and a second dialog
            // behind the first is still caught whichever comes first.
            while (quiet.Elapsed < TimeSpan.FromSeconds(2))
            {
                var screen = host.Screen();
                // The permissions dialog is matched by its bracketed button text, as the screen
                // text renders buttons.
                var dialog = screen.Contains("reset the debug flags?") ? "No" : screen.Contains("[ Not now ]") ? "Not now" : null;
                if (dialog != null)
                {
                    host.Tap(dialog);
                    quiet.Restart();
                }

                Thread.Sleep(100);
            }

            // The projects of the contact form come from the polls the task list has loaded.
            host.WaitFor("Market Price Check", Wait);
            // The footer's settings item shows as an icon glyph, so it is tapped by the font's
            // character.
            host.Tap(Font.MenuItemSettings);
            host.WaitFor("Application Permissions", Wait);
        }

        [Fact]
        public void ProfileAboutPrivacyAndTenTapsToTheDeveloperScreen()
        {
            using var host = new DeviceHost(_server);
            OpenSettings(host);

            host.Tap("User Profile");
            // The profile is complete once its language value shows.
            var profile = host.WaitFor("Swahili", Wait);
            Assert.Contains("amina@example.org", profile);
            Assert.Contains("Operator", profile);
            host.Back();

            host.Tap("Privacy Policy");
            host.Tap("About Fieldwave");
            var about = host.WaitFor("2.7.0.1 (641)", Wait);
            Assert.Contains("Fox - Apricot", about);
            host.Tap("www.QuaviVio.com");
            // The stub's list is read under a lock on itself so both checks see one state.
            lock (Xamarin.Essentials.Launcher.Launched)
            {
                Assert.Contains(AppConsts.GetPrivacyUrl(false), Xamarin.Essentials.Launcher.Launched);
                Assert.Contains(Xamarin.Essentials.Launcher.Launched, u => u.Contains("quavivio.com", StringComparison.OrdinalIgnoreCase));
            }

            // Nine taps must leave the developer screen hidden and the tenth must open it, pinning
            // the threshold at exactly ten.
            for (var i = 0; i < 9; i++)
            {
                host.Tap("About QuaviVio");
            }

            Assert.DoesNotContain("Debug mode", host.Screen());
            host.Tap("About QuaviVio");
            host.WaitFor("Debug mode", Wait);

            // The server's address is in no fixed entry: the screen shows it as Custom.
            var developer = host.WaitFor("{Endpoint address}", Wait);
            // Field labels appear in braces followed by their value in the screen text.
            Assert.Contains("{Endpoint} Custom", developer);
            Assert.Contains("{Endpoint address} " + _server.RestUrl, developer);
        }

        [Fact]
        public void DebugToggleIsKeptOnTheNextStart()
        {
            // A named folder makes DeviceHost keep it on dispose, so the second start reads the
            // first one's storage.
            var data = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var host = new DeviceHost(_server, data))
                {
                    OpenSettings(host);
                    host.Tap("About Fieldwave");
                    for (var i = 0; i < 10; i++)
                    {
                        host.Tap("About QuaviVio");
                    }

                    host.WaitFor("{Skip number validation} off", Wait);
                    // The switch is set by typing its new state.
                    host.Type("Skip number validation", "on");
                    host.Back();
                    // Waiting for the settings list confirms the developer screen was left before
                    // the app stops.
                    host.WaitFor("User Profile", Wait);
                }

                using (var host = new DeviceHost(_server, data))
                {
                    // The login is kept in the data folder, so the second start goes straight to
                    // the task list.
                    EnterSettings(host);
                    host.Tap("About Fieldwave");
                    for (var i = 0; i < 10; i++)
                    {
                        host.Tap("About QuaviVio");
                    }

                    host.WaitFor("{Skip number validation} on", Wait);
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void EnablingTheAccessibilityServiceOpensTheDeviceSettings()
        {
            using var host = new DeviceHost(_server);
            OpenSettings(host);

            host.Tap("Application Permissions");
            host.WaitFor("Accessibility Service:", Wait);
            host.Tap("Enable");
            host.WaitFor("Open settings", Wait);
            host.Tap("Open settings");

            // The Android stub records each started intent; the check looks for the accessibility
            // settings action.
            lock (Android.Content.Context.StartedActivities)
            {
                Assert.Contains(Android.Content.Context.StartedActivities, i => i.Action == "android.settings.ACCESSIBILITY_SETTINGS");
            }
        }

        [Fact]
        public void HotlineCopiesTheSupportAddress()
        {
            using var host = new DeviceHost(_server);
            OpenSettings(host);

            host.Tap("Contact Us");
            host.WaitFor("Call Contoso Hotline", Wait);
            host.Tap("Call Contoso Hotline");
            Assert.Contains("Dial +1 555 010 0100", host.WaitFor("QuaviVio Hotline", Wait));
            host.Tap("support@helpdesk.example");
            // The tap copies the address to the stubbed clipboard.
            Assert.Equal("support@helpdesk.example", Xamarin.Essentials.Clipboard.Text);
        }

        [Fact]
        public void SupportEmailWithProjectAndImageReachesTheServerAndAnEmptyOneIsRefused()
        {
            // Any bytes do as the image; the server is later asked for them back by their text.
            var image = Path.Combine(Path.GetTempPath(), $"screen-{Guid.NewGuid():N}.png");
            File.WriteAllText(image, "screenshot bytes");
            // Set before the app starts so the form's image picker returns this file.
            Xamarin.Essentials.FilePicker.NextFilePath = image;
            using var host = new DeviceHost(_server);
            OpenSettings(host);

            host.Tap("Contact Us");
            host.WaitFor("Send Support Email", Wait);
            host.Tap("Send Support Email");
            host.WaitFor("Filter Project", Wait);
            // Counts the server's support lines so the empty submit can be shown to send nothing.
            var sent = _server.Output.Count(l => l != null && l.StartsWith("Support message"));
            host.Tap("Submit");
            // The form stays open after the refused submit.
            Assert.Contains("Tell Us More", host.Screen());
            Assert.Equal(sent, _server.Output.Count(l => l != null && l.StartsWith("Support message")));

            // The projects load off the UI thread as the form shows; a picker opened before they
            // arrive is empty, so it is closed and opened again.
            var loading = Stopwatch.StartNew();
            // Reopens the picker every half second until the project shows or the wait runs out.
            host.Tap("Filter Project");
            while (!host.Screen().Contains("Market Price Check") && loading.Elapsed < Wait)
            {
                host.Tap("Cancel");
                Thread.Sleep(500);
                host.Tap("Filter Project");
            }

            host.Tap("Market Price Check");
            host.Tap("Select Image");
            host.WaitFor(Path.GetFileName(image), Wait);
            host.Type("Please provide additional details to describe your issue", "The sample will not load");
            host.Tap("Submit");
            host.WaitFor("Call Contoso Hotline", Wait);
            // The form has returned to the contact page, so the upload has used the file.
            File.Delete(image);

            var line = _server.Output.Last(l => l != null && l.StartsWith("Support message"));
            // Each support line is a text prefix followed by the message as JSON, parsed from the
            // first brace.
            var message = JsonNode.Parse(line.Substring(line.IndexOf('{')));
            Assert.Equal("The sample will not load", (string)message["Additional Comments"]);
            Assert.Equal("amina@example.org", (string)message["Email"]);
            // The poll id of the project picked above.
            Assert.Equal(102L, (long)message["PollId"]);
            using var http = new HttpClient();
            var files = message["Files"].AsArray().Select(f => (string)f).ToList();
            // The message lists the uploaded files as addresses; one of them must give back the
            // written text.
            Assert.Contains("screenshot bytes", files.Select(f => http.GetStringAsync(f).Result));
        }

        [Fact]
        public void LoginPageContactGoesStraightToTheFormAndNeedsAWellFormedEmail()
        {
            using var host = new DeviceHost(_server);
            host.WaitFor("Register Now", TimeSpan.FromSeconds(60));
            host.Tap(Font.MenuItemSettings);
            host.WaitFor("Contact Us", Wait);
            host.Tap("Contact Us");
            // From the login page the form has no project field.
            Assert.DoesNotContain("Project Name:", host.WaitFor("Tell Us More", Wait));
            var sent = _server.Output.Count(l => l != null && l.StartsWith("Support message"));

            host.Type("Please provide additional details to describe your issue", "I cannot log in");
            // The e-mail field is found by its name; this value has no at sign, so the e-mail rule
            // refuses it.
            host.Type("Entry", "nobody-at-example");
            host.Tap("Submit");
            // No upload starts and, below, no line reaches the server.
            Assert.DoesNotContain("Uploading", host.Screen());

            Assert.Equal(sent, _server.Output.Count(l => l != null && l.StartsWith("Support message")));

            host.Type("Entry", "chloe@example.org");
            host.Tap("Submit");
            // A sent message returns to the login page's settings.
            host.WaitFor("Change Language", Wait);
            var line = _server.Output.Last(l => l != null && l.StartsWith("Support message"));
            // Without a session the server labels the sender as not signed in.
            Assert.StartsWith("Support message from user (not signed in)", line);
            Assert.Equal("chloe@example.org", (string)JsonNode.Parse(line.Substring(line.IndexOf('{')))["Email"]);
        }

        [Fact]
        public void RecoveryShowsWhenConfiguredAndResendsThePollProgress()
        {
            using var host = new DeviceHost(_server);
            OpenSettings(host);
            host.Tap("Contact Us");
            host.WaitFor("Call Contoso Hotline", Wait);
            // With no saved progress the recovery entry is hidden.
            Assert.DoesNotContain("Recovery Process", host.Screen());
            host.Back();

            // The folder under the device's storage where the app keeps poll progress states.
            var progress = Path.Combine(host.Device.DataFolder, "files", "SurveyCacher", "PollProgress");
            Directory.CreateDirectory(progress);
            File.WriteAllText(Path.Combine(progress, "ups-rec-9.state.json"), "{\"id\":\"ups-rec-9\",\"pollId\":\"101\",\"state\":\"Partial\"}");
            // One readable state and one unreadable give one sent of two, shown as failed, and the
            // done flag stays false.
            File.WriteAllText(Path.Combine(progress, "ups-rec-10.state.json"), "not json");
            // Config is the app's, so it is changed on the app's thread.
            host.Device.Run(() => CatiApp.Config.EmergencyBackupDone = false);
            host.WaitFor("Contact Us", Wait);
            host.Tap("Contact Us");
            host.WaitFor("Recovery Process", Wait);
            host.Tap("Recovery Process");
            host.WaitFor("1 / 2 Failed", Wait);
            Assert.False(host.Device.Run(() => CatiApp.Config.EmergencyBackupDone));

            // With the broken file made valid, the next run shows one of one: the state sent
            // before is not counted again, and the flag is set.
            File.WriteAllText(Path.Combine(progress, "ups-rec-10.state.json"), "{\"id\":\"ups-rec-10\",\"pollId\":\"101\",\"state\":\"Partial\"}");
            host.Tap("OK");
            host.Tap("Recovery Process");
            host.WaitFor("1 / 1 Success", Wait);
            Assert.True(host.Device.Run(() => CatiApp.Config.EmergencyBackupDone));

            using var http = new HttpClient { BaseAddress = new Uri(_server.RestUrl) };
            // Logs in as the same user over REST to read back what recovery sent.
            var login = http.PostAsync("api/enumerator/login", new StringContent("{\"Email\":\"amina@example.org\",\"Password\":\"amina-pass-1\"}", System.Text.Encoding.UTF8, "application/json")).Result;
            http.DefaultRequestHeaders.Add("Authorization", (string)JsonNode.Parse(login.Content.ReadAsStringAsync().Result)["sessionToken"]);
            foreach (var id in new[] { "ups-rec-9", "ups-rec-10" })
            {
                // Both states must have reached the server as partial.
                Assert.Equal("Partial", (string)JsonNode.Parse(http.GetStringAsync("api/caselog/byid?userPollStateId=" + id).Result)["pollState"]);
            }
        }

        [Fact]
        public void LoginFooterSettingsOfferTheLanguageChange()
        {
            // Shared by both starts and removed in the finally block.
            var data = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The first start downloads the languages; the language list reads them from the next start on.
                for (var start = 0; start < 2; start++)
                {
                    using var host = new DeviceHost(_server, data);
                    host.WaitFor("Register Now", TimeSpan.FromSeconds(60));
                    host.Tap(Font.MenuItemSettings);
                    var settings = host.WaitFor("Contact Us", Wait);
                    // Without a login the settings have no profile and no log out.
                    Assert.DoesNotContain("User Profile", settings);
                    Assert.DoesNotContain("Log Out", settings);
                    host.Tap("Change Language");
                    host.WaitFor("Language Selection", Wait);
                    if (start == 1)
                    {
                        // Only the second start selects, since only then does the list hold the
                        // downloaded languages.
                        host.Type("Select Language", "Swahili");
                        host.Tap("Update");
                        host.WaitFor("[ Back ]", Wait);
                        host.Tap("Back");
                        host.WaitFor("Contact Us", Wait);
                        host.Back();
                        // The login page now shows its register button in the chosen language.
                        host.WaitFor("Jisajili Sasa", Wait);
                    }
                }
            }
            finally
            {
                // Removes the folder the two starts shared.
                Directory.Delete(data, true);
            }
        }
    }
}
