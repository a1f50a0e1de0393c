/*
 * Builds a BannerUserInfo with two commands and finds its labels by text. It then fires each
 * label's single tap recognizer through Tap and checks which command ran through the shared ran
 * string. Setting AppVersionCommand later redirects the same release tap to the update.
 */
using System.Linq;
using CATI.Core.UI.Components;
using Xamarin.Forms;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// The home banner: a tap on the release offers the update when there is one and the app
    /// info otherwise; "Not you?" runs its own command.
    /// </summary>
    public class BannerUserInfoTests
    {
        [Fact]
        public void ReleaseTapRunsTheUpdateWhenOfferedElseTheInfoAndNotYouRunsItsCommand()
        {
            Support.TestPlatformServices.Init();
            string ran = null;
            var banner = new BannerUserInfo
            {
                Email = "amina@example.org",
                ReleaseName = "Fox - A",
                ReleaseNumber = "6.4.1",
                NoVersionCommand = new Command(() => ran = "info"),
                NotYouCommand = new Command(() => ran = "notyou")
            };
            var labels = banner.Descendants().OfType<Label>().ToList();
            // ReleaseName and ReleaseNumber are joined with a space: "Fox - A" and "6.4.1" give
            // "Fox - A 6.4.1".
            var release = labels.Single(l => l.Text == "Fox - A 6.4.1");
            var notYou = labels.Single(l => l.Text == "Not you?");
            Assert.Contains(labels, l => l.Text == "amina@example.org");

            Tap(release);
            Assert.Equal("info", ran);

            // Setting the update command after construction changes what the same tap runs, and it
            // underlines the release label.
            banner.AppVersionCommand = new Command(() => ran = "update");
            Tap(release);
            Assert.Equal("update", ran);
            Assert.Equal(TextDecorations.Underline, release.TextDecorations);

            Tap(notYou);
            Assert.Equal("notyou", ran);
        }

        private static void Tap(View view)
        {
            // Each tapped label must carry exactly one recognizer; its CommandParameter is passed
            // to the command.
            var tap = (TapGestureRecognizer)view.GestureRecognizers.Single();
            tap.Command.Execute(tap.CommandParameter);
        }
    }
}
