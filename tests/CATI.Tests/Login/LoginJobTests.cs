/*
 * Drives the app's login flows end to end through DeviceHost against the shared ServerFixture.
 * Each test taps and types by visible text, then waits for the next screen's text to appear. Tests
 * that check what survives a restart give two DeviceHost instances the same temp data folder, and
 * they read the app's key-value store from disk with Stored. The other tests read
 * host.Device.DataFolder. The private helpers poll with fixed limits: AnswerTaskListPrompts clears
 * the task list's start-up dialogs, Code waits for the server's latest confirmation code, Launched
 * checks the URIs the launcher recorded, and Profile reads the stored profile back over REST.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using CATI.Tests.Support;
using GarmeRia.AudioRecording.Models;
using GarmeRia.Database.RelationalSqLite;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using Xamarin.Forms;
using Xunit;

namespace CATI.Tests.Login
{
    /// <summary>
    /// The login jobs from the app's start, as a user does them on the device against the server: log in
    /// and out, the support side door, registering with an e-mailed code, completing the profile and the
    /// NDA, and choosing the app's language.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class LoginJobTests
    {
        /// <summary>
        /// Placeholder text of the login page's e-mail entry; EnterEmail passes it to Type to name
        /// the entry to fill.
        /// </summary>
        private const string EmailField = "Username (e.g. user@mail.com)";
        /// <summary>
        /// Limit for the first screen of a fresh DeviceHost, since it includes the whole app start;
        /// Wait bounds each later step.
        /// </summary>
        private static readonly TimeSpan Start = TimeSpan.FromSeconds(90);
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public LoginJobTests(ServerFixture server) => _server = server;

        /// <summary>
        /// A wrong password first, then the right one; the session must survive a restart on the
        /// same data folder, and logging out must clear the stored token and user id.
        /// </summary>
        [Fact]
        public void LogInWithPasswordRestartStaysInAndLogOutReturnsToLogin()
        {
            // A unique folder so both hosts below share one app data store; the finally block
            // deletes it with its contents.
            var folder = Path.Combine(Path.GetTempPath(), "login-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var host = new DeviceHost(_server, folder))
                {
                    EnterEmail(host, "amina@example.org", "Login");
                    host.WaitFor("Enter your password", Wait);
                    host.Type("Password", "not-her-password");
                    host.Tap("Continue");
                    // The mismatch error must appear while the password view is still shown, not
                    // on another page.
                    Assert.Contains("Enter your password", host.WaitFor("combination do not match", Wait));

                    host.Type("Password", "amina-pass-1");
                    host.Tap("Continue");
                    // The task list loads its polls itself only once the debug-flags warning (when shown) is answered.
                    AnswerTaskListPrompts(host);
                    host.WaitFor("Market Price Check", Wait);
                    // The store is read from disk while the first host is still open, so the id is
                    // already written at this point.
                    Assert.Equal("U1001", Stored(folder, "userId"));
                }

                // A new start with the stored token goes straight to the task list; "Not you?" logs out.
                using (var host = new DeviceHost(_server, folder))
                {
                    // No EnterEmail here: the second host starts straight on the task list, so its
                    // prompts are answered before anything else is tapped.
                    AnswerTaskListPrompts(host);
                    host.Tap("Not you?");
                    host.WaitFor("Confirm Logout", Wait);
                    // Cancel must leave the user logged in; the later assertions depend on the
                    // session still being there.
                    host.Tap("Cancel");

                    // With an upload left queued offline (as by an interview), logging out first offers to sync it.
                    host.Device.SetOnline(false);
                    // Runs on the device's thread and takes the sync controller from the app's
                    // container; being offline keeps the queued upload from being sent, so logout
                    // has something to offer to sync.
                    host.Device.Run(() => ((CATI.Core.CatiApp)Application.Current).Ioc.Get<SurveySyncController>()
                        .QueueRecordingCallInfo(new QuavivioSurveyContext(), "upload-1", new CallInfo(), null));
                    host.Tap("Not you?");
                    host.WaitFor("Sync Now", Wait);
                    // Logs out without syncing; the app must still return to the login page and
                    // remove the token and user id.
                    host.Tap("Logout");
                    host.WaitFor("Register Now", Wait);
                    Assert.Null(Stored(folder, "token"));
                    Assert.Null(Stored(folder, "userId"));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LoginPageShowsItsLinksAndTheAppStoreLinkOpensTheStore()
        {
            // Only a fresh start is checked, so the host's default data folder is enough.
            using var host = new DeviceHost(_server);
            var screen = host.WaitFor("Register Now", Start);
            Assert.Contains("For more information, press here", screen);
            Assert.Contains("Download the QuaviVio survey app from the App store.", screen);

            host.Tap("App store");
            const string store = "https://play.google.com/store/apps/details?id=com.garmeria.quavivio";
            // Polls up to 50 times every 100 ms, about 5 s, because the launcher may record the
            // URI after Tap returns; the assertion below checks the final state.
            for (var i = 0; i < 50 && !Launched(store); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(Launched(store));
        }

        [Fact]
        public void SettingsOpenedFromTheLoginFooterGoBackToTheLoginPageWithoutABackButton()
        {
            using var host = new DeviceHost(_server);
            host.WaitFor("Register Now", Start);
            // The settings entry and the back button are font glyphs, so they are matched by their
            // glyph strings.
            host.Tap(CATI.Core.Resources.Fonts.CATI.Font.MenuItemSettings);
            Assert.Contains(GarmeRia.UI.Common.Resources.Fonts.Font.BackSmall, host.WaitFor("Contact Us", Wait));

            host.Back();
            var screen = host.WaitFor("Register Now", Wait);
            // Back from settings must land on the login page with no back glyph, because the login
            // page is the root.
            Assert.DoesNotContain(GarmeRia.UI.Common.Resources.Fonts.Font.BackSmall, screen);
            Assert.Contains(CATI.Core.Resources.Fonts.CATI.Font.MenuItemSettings, screen);
        }

        [Fact]
        public void SideDoorLogsASupervisorInAsTheInterviewer()
        {
            using var host = new DeviceHost(_server);
            EnterEmail(host, "brian@example.org", "Login");
            host.WaitFor("Enter your password", Wait);

            // Ten taps on the hidden corner of the password view show the support e-mail field.
            var corner = host.Device.Run(() => Views(host.Device.Page).OfType<ContentView>().First(v => v.Content == null && v.GestureRecognizers.Any()));
            for (var i = 0; i < 10; i++)
            {
                // Raises the recognizer directly on the device thread; all ten taps are needed
                // before the support e-mail field appears.
                host.Device.Run(() => ((TapGestureRecognizer)corner.GestureRecognizers[0]).SendTapped(corner));
            }

            host.WaitFor("{Email}", Wait);
            host.Type("Email", "amina@example.org");
            host.Type("Password", "brian-pass-2");
            host.Tap("Continue");
            // The support login shows the other user's e-mail on the task list and stores that
            // user's id. The supervisor's own e-mail is kept separately under sideDoorUser.
            Assert.Contains("amina@example.org", host.WaitFor("Not you?", Wait));
            Assert.Equal("U1001", Stored(host.Device.DataFolder, "userId"));
            Assert.Equal("brian@example.org", Stored(host.Device.DataFolder, "sideDoorUser"));
        }

        [Fact]
        public void RegisterWithTheEmailedCodeSetsThePasswordAndOpensTheProfile()
        {
            using var host = new DeviceHost(_server);
            EnterEmail(host, "zawadi@example.org", "Register Now");
            host.WaitFor("Create Your Password", Wait);
            // Read now so the code typed below is sure to differ from it.
            var code = Code("zawadi@example.org");

            // A wrong code on purpose: 000000, unless the real code is 000000, in which case
            // 111111.
            host.Type("Code", code == "000000" ? "111111" : "000000");
            host.Type("Enter new password:", "password1");
            host.Type("Please enter your password again.", "password1");
            host.Tap("Continue");
            // password1 has no special character, so the password rule stops the form before the
            // code is checked.
            host.WaitFor("contain 1 special character (e.g.", Wait);

            host.Type("Enter new password:", "zawadi-pass-1!");
            host.Type("Please enter your password again.", "zawadi-pass-1!");
            host.Tap("Continue");
            // With a valid password the wrong code reaches the server, which rejects it.
            host.WaitFor("Confirmation code provided is not valid", Wait);

            // Resend asks the server for a new code, which replaces the first.
            host.Tap("Resend");
            // The first Resend opens a confirmation dialog; the second tap confirms it.
            host.WaitFor("Confirm resend", Wait);
            host.Tap("Resend");
            // Waits until the server's code differs from the first one, so the new code is typed.
            code = Code("zawadi@example.org", code);
            host.Type("Code", code);
            host.Tap("Continue");
            host.WaitFor("Are you available to work FULL-TIME", Wait);
            // Accepting the code logs the user in: a token is stored and the profile's first
            // question is shown.
            Assert.NotNull(Stored(host.Device.DataFolder, "token"));
        }

        [Fact]
        public void UninvitedUserRegistersWithTheVendorsCodeAndNoCodeIsSent()
        {
            using var host = new DeviceHost(_server);
            EnterEmail(host, "gideon@example.org", "Login");
            // This e-mail leads to the prompt for a registration code instead of the password
            // view.
            host.WaitFor("If you have a registration code", Wait);
            host.Tap("Register Now");
            host.WaitFor("Create Your Password", Wait);
            host.Type("Code", "246810");
            host.Type("Enter new password:", "gideon-pass-7!");
            host.Type("Please enter your password again.", "gideon-pass-7!");
            host.Tap("Continue");
            host.WaitFor("Are you available to work FULL-TIME", Wait);
            // The vendor's code is accepted without the server ever creating a confirmation code
            // for this e-mail.
            Assert.Null(_server.ConfirmationCode("gideon@example.org"));
        }

        [Fact]
        public void ProfileAndNdaAreCompletedAndTheServerHoldsThem()
        {
            // A unique temp file that the picker below returns as the chosen resume; the finally
            // block deletes it.
            var resume = Path.Combine(Path.GetTempPath(), "cv-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(resume, "Fatuma's CV");
            try
            {
                using var host = new DeviceHost(_server);
                // Set before login so the profile's location step has a position to look up.
                host.Device.SetLocation(-1.2921, 36.8219);
                EnterEmail(host, "fatuma@example.org", "Login");
                host.WaitFor("Enter your password", Wait);
                host.Type("Password", "fatuma-pass-6");
                host.Tap("Continue");

                host.WaitFor("collect your location", Wait);
                host.Tap("OK");
                // The device's location, looked up on the server, fills the country and lists the places near it.
                host.WaitFor("{Country} Kenya", Wait);
                host.Tap("Continue");
                // Continuing before any section is filled must show the completeness warning.
                host.WaitFor("You have to provide information for all sections", Wait);
                host.Type("GenderPicker", "Female");
                host.Type("RegionPicker", "Westlands");
                host.Type("AvailabilityPicker", "Part-time");
                host.Tap("Select");
                // Matched by its glyph string, like the other font icons.
                host.Tap("\uE906"); // the first role's check box (Operator)
                host.Tap("Done");
                host.Tap("Continue");

                host.WaitFor("{CultureIndex}", Wait);
                host.Type("CultureIndex", "Swahili");
                host.Type("UnderstandingProficiency", "Advanced");
                host.Type("SpokeProficiency", "Advanced");
                host.Type("ReadingProficiency", "Intermediate");
                host.Type("WritingProficiency", "Beginner");
                host.Tap("Continue");

                host.WaitFor("Resume (optional)", Wait);
                host.Type("OperatorPicker", "Yes");
                host.Type("CallCenterPicker", "No");
                host.Type("StableInternetPicker", "Most of the time");
                host.Type("EducationPicker", "Secondary school");
                // The next file-picker call returns this path, so the Add tap attaches this file
                // without a picker UI.
                Xamarin.Essentials.FilePicker.NextFilePath = resume;
                host.Tap("Add");
                host.WaitFor(Path.GetFileName(resume), Wait);
                host.Tap("Continue");

                host.WaitFor("Non-disclosure agreement", Wait);
                host.Tap("I accept");
                host.WaitFor("Accepted.", Wait);
                host.Tap("Continue");
                host.WaitFor("Not you?", Wait);
            }
            finally
            {
                // Cleared so that later picker calls in other tests do not get this file.
                Xamarin.Essentials.FilePicker.NextFilePath = null;
                File.Delete(resume);
            }

            // The server keeps the profile as the app sent it (its EnumeratorInfo names).
            var info = Profile("fatuma@example.org", "fatuma-pass-6");
            Assert.Equal("Female", info.GetProperty("Gender").GetString());
            Assert.Equal("Westlands", info.GetProperty("Region").GetString());
            // Choosing Swahili is stored on the server as the language code sw.
            Assert.Equal("sw", info.GetProperty("AppLanguages")[0].GetProperty("LangCode").GetString());
            // The server renames the upload; the user id is part of the prefix.
            Assert.StartsWith("resume-U1006-", info.GetProperty("resume").GetString());
            // Both flags are false only after the profile and the NDA were submitted.
            Assert.False(info.GetProperty("needGatherInfo").GetBoolean());
            Assert.False(info.GetProperty("needsNda").GetBoolean());
        }

        [Fact]
        public void ChosenLanguageChangesTheTextsAndIsKeptOnTheNextStart()
        {
            var folder = Path.Combine(Path.GetTempPath(), "language-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var host = new DeviceHost(_server, folder))
                {
                    host.WaitFor("Register Now", Start);
                    host.Tap("Change Language");
                    host.Type("Select Language", "Swahili");
                    host.Tap("Update");
                    // The language change leads to a confirmation screen whose Back returns to the
                    // login page.
                    host.WaitFor("[ Back ]", Wait);
                    host.Back();
                    // The register button's Swahili text shows that the login page was redrawn in
                    // the new language.
                    host.WaitFor("Jisajili Sasa", Wait);
                }

                using (var host = new DeviceHost(_server, folder))
                {
                    // A fresh host on the same folder shows Swahili from the start, so the choice
                    // was stored.
                    host.WaitFor("Jisajili Sasa", Start);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Uses the Start limit, because the login page is the first screen after a fresh
        /// DeviceHost.
        /// </summary>
        private static void EnterEmail(DeviceHost host, string email, string button)
        {
            host.WaitFor("Register Now", Start);
            host.Type(EmailField, email);
            host.Tap(button);
        }

        /// <summary>
        /// Waits for the task list and answers the prompts it opens with, as a user does: keeps the
        /// debug settings (their warning shows on a run's first task list) and puts off the
        /// permissions request.
        /// </summary>
        private static void AnswerTaskListPrompts(DeviceHost host)
        {
            // The overall limit is Start, because the task list may still be loading when this is
            // called.
            var deadline = DateTime.UtcNow + Start;
            var answered = false;
            var quiet = System.Diagnostics.Stopwatch.StartNew();
            // Exits only after Not now has been tapped and then 2 s have passed with no dialog
            // tapped. A debug-flags warning shown after the permissions request is therefore still
            // answered.
            while (!answered || quiet.Elapsed < TimeSpan.FromSeconds(2))
            {
                // The prompts (debug flags, permissions, accessibility) come in either order.
                var screen = host.Screen();
                // The debug-flags warning is checked first, so if both dialogs are on screen it is
                // answered before the permissions request.
                var dialog = screen.Contains("Debug flags are set") ? "No" : screen.Contains("[ Not now ]") ? "Not now" : null;
                if (dialog != null)
                {
                    host.Tap(dialog);
                    // Only the permissions dialog ends the wait; answering the debug warning
                    // restarts the quiet period but does not count as done.
                    answered |= dialog == "Not now";
                    quiet.Restart();
                }

                // Checked on every pass, even once the dialogs are answered, so a screen that
                // never settles fails with its text in the message.
                Assert.True(DateTime.UtcNow < deadline, "The task list's prompts did not show. The screen shows:\n" + screen);
                Thread.Sleep(200);
            }
        }

        /// <summary>The code the server e-mailed (its output carries it, as the mail would), once it differs from an earlier one.</summary>
        private string Code(string email, string earlier = null)
        {
            // Polls up to 50 times every 100 ms, about 5 s, while the server's code still equals
            // earlier. With earlier null, this waits for the first code.
            for (var i = 0; i < 50 && _server.ConfirmationCode(email) == earlier; i++)
            {
                Thread.Sleep(100);
            }

            // Read again after the loop, so after a timeout the old code is returned.
            return _server.ConfirmationCode(email);
        }

        /// <summary>Whether the device's launcher has opened the URI.</summary>
        private static bool Launched(string uri)
        {
            // Locks the same collection object while searching it, so a writer that locks it too
            // cannot change it mid-search.
            lock (Xamarin.Essentials.Launcher.Launched)
            {
                return Xamarin.Essentials.Launcher.Launched.Contains(uri);
            }
        }

        /// <summary>A value of the app's key-value store (files/Cati.db), or null.</summary>
        private static string Stored(string dataFolder, string key)
        {
            // Opens the app's SQLite file under the folder's files subfolder; it reads what the
            // app has written to disk.
            var db = new DatabaseFactoryMobileSqLiteAsync().GetRelationalBuilder().Build(Path.Combine(dataFolder, "files"), "Cati.db");
            return new KeyValueStorageSql(db.GetTable<KeyValueSql>(false)).GetString(key);
        }

        /// <summary>The profile the server holds for the user.</summary>
        private JsonElement Profile(string email, string password)
        {
            using var http = new HttpClient { BaseAddress = new Uri(_server.RestUrl) };
            // Blocks on each task, because the method is synchronous. The token comes from the
            // login reply's sessionToken property.
            var login = http.PostAsJsonAsync("api/enumerator/login", new { email, password }).Result.Content.ReadFromJsonAsync<JsonElement>().Result;
            var request = new HttpRequestMessage(HttpMethod.Get, "api/enumerator/info");
            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + login.GetProperty("sessionToken").GetString());
            // The info request carries the session token as a Bearer header; the JSON reply is
            // returned unchanged.
            return http.SendAsync(request).Result.Content.ReadFromJsonAsync<JsonElement>().Result;
        }

        private static System.Collections.Generic.IEnumerable<Element> Views(Element element)
        {
            // Pre-order walk: the element first, then each logical child's subtree in order, so
            // First finds the earliest match in that order.
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Views));
        }
    }
}
