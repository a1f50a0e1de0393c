using CATI.Core.UI.Components;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    /// <summary>
    /// A message dialog with a progress bar under the message. Without network it says so; once
    /// ShowNetworkError is set it shows the network error in place of the bar. The caller puts
    /// its own buttons in Nav.
    /// </summary>
    public class DialogCatiLoadingProgressBase : DialogCatiMessageBase, IProgressDisplay
    {
        /// <summary>Backs NetworkAvailable.</summary>
        public static readonly BindableProperty NetworkAvailableProperty = BindableProperty.Create(
            nameof(NetworkAvailable), typeof(bool), typeof(DialogCatiLoadingProgressBase), true,
            propertyChanged: (b, o, n) => ((DialogCatiLoadingProgressBase)b).ShowState());

        /// <summary>Backs ShowNetworkError.</summary>
        public static readonly BindableProperty ShowNetworkErrorProperty = BindableProperty.Create(
            nameof(ShowNetworkError), typeof(bool), typeof(DialogCatiLoadingProgressBase), false,
            propertyChanged: (b, o, n) => ((DialogCatiLoadingProgressBase)b).ShowState());

        private readonly GarmeRia.UI.Common.Components.ProgressBar _progressBar;
        private readonly Label _networkLabel;

        /// <summary>
        /// Puts the bar and the network line under the message.
        /// </summary>
        public DialogCatiLoadingProgressBase()
        {
            _progressBar = new GarmeRia.UI.Common.Components.ProgressBar
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 10,
                Margin = new Thickness(10, 5)
            };
            _networkLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5),
                TextColor = Color.Red,
                IsVisible = false
            };
            var message = Body;
            Body = null;
            Body = new StackLayout { Spacing = 0, Children = { message, _progressBar, _networkLabel } };
        }

        /// <summary>Whether the device has network; without it the dialog says so.</summary>
        public bool NetworkAvailable
        {
            get => (bool)GetValue(NetworkAvailableProperty);
            set => SetValue(NetworkAvailableProperty, value);
        }

        /// <summary>Set when the loading failed: the bar gives way to the network error.</summary>
        public bool ShowNetworkError
        {
            get => (bool)GetValue(ShowNetworkErrorProperty);
            set => SetValue(ShowNetworkErrorProperty, value);
        }

        /// <summary>How far the loading has come, from 0 to 1.</summary>
        public double Progress => _progressBar.Percent;

        /// <summary>
        /// Moves the bar to the progress, a fraction from 0 to 1.
        /// </summary>
        public void UpdateProgress(double progress)
        {
            _progressBar.UpdateProgress(progress);
        }

        private void ShowState()
        {
            _progressBar.IsVisible = !ShowNetworkError;
            _networkLabel.IsVisible = ShowNetworkError || !NetworkAvailable;
            _networkLabel.Text = NetworkAvailable ? QuickTranslate.DialogNetworkErrorGeneric : QuickTranslate.DialogNetworkErrorNoNetwork;
        }
    }
}
