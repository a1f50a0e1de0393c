/*
 * Builds the two dialog views in code, finds their buttons and labels through Descendants, and
 * checks that property setters reach the child views. The first test fires each button's command
 * and reads the shared ran string. The second changes the loading dialog's network and cancel
 * properties and checks which of the bar, the red network line and the cancel button are visible.
 */
using System.Linq;
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// The app's dialogs: the close X, the message buttons, and the loading dialog's progress,
    /// network states and cancel button.
    /// </summary>
    public class DialogCatiTests
    {
        [Fact]
        public void CloseXAndMessageButtonsRunTheirCommandsAndNavHeightSizesNav()
        {
            Support.TestPlatformServices.Init();
            string ran = null;
            var dialog = new DialogCatiMessageButtonDouble
            {
                TitleText = "Confirm Logout",
                MessageText = "Sync first?",
                LeftButtonText = "No",
                RightButtonText = "Yes",
                LeftButtonCommand = new Command(() => ran = "left"),
                RightButtonCommand = new Command(() => ran = "right"),
                CloseCommand = new Command(() => ran = "close"),
                NavHeight = 100
            };
            var buttons = dialog.Descendants().OfType<Button>().ToList();
            Assert.Contains(dialog.Descendants().OfType<Label>(), l => l.Text == "Confirm Logout");

            buttons.Single(b => b.Text == "Yes").Command.Execute(null);
            Assert.Equal("right", ran);
            buttons.Single(b => b.Text == "No").Command.Execute(null);
            Assert.Equal("left", ran);
            // The close button is found by its "X" text; the same instance is checked again after
            // CloseButtonIsVisible is set to false.
            var close = buttons.Single(b => b.Text == "X");
            close.Command.Execute(null);
            Assert.Equal("close", ran);
            // NavHeight is passed through to the Nav view's HeightRequest.
            Assert.Equal(100, dialog.Nav.HeightRequest);

            dialog.CloseButtonIsVisible = false;
            Assert.False(close.IsVisible);
        }

        [Fact]
        public void LoadingDialogShowsProgressThenNetworkErrorAndCancelOnlyWithText()
        {
            Support.TestPlatformServices.Init();
            var dialog = new DialogCatiLoadingProgress { MessageText = "Downloading", NetworkAvailable = true };
            var bar = dialog.Descendants().OfType<GarmeRia.UI.Common.Components.ProgressBar>().Single();
            // In the loading dialog, Nav is the cancel button itself.
            var cancel = (Button)dialog.Nav;
            // The network line is found as the only label coloured red.
            var networkLine = dialog.Descendants().OfType<Label>().Single(l => l.TextColor == Color.Red);
            // With the network up and no cancel text, both start hidden.
            Assert.False(cancel.IsVisible);
            Assert.False(networkLine.IsVisible);

            dialog.UpdateProgress(0.7);
            Assert.Equal(0.7, dialog.Progress);

            // Losing the network shows the line but keeps the progress bar.
            dialog.NetworkAvailable = false;
            Assert.True(networkLine.IsVisible);
            Assert.True(bar.IsVisible);

            dialog.NetworkAvailable = true;
            // ShowNetworkError hides the bar even while the network is available, and it keeps the
            // line shown.
            dialog.ShowNetworkError = true;
            Assert.False(bar.IsVisible);
            Assert.True(networkLine.IsVisible);

            // Giving the cancel button text is what makes it visible.
            dialog.CancelButtonText = "Cancel";
            Assert.True(cancel.IsVisible);
        }
    }
}
