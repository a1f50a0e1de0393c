using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    /// <summary>
    /// The loading dialog with its own cancel button (CancelButtonText, CancelButtonCommand) in
    /// Nav; the button shows only when it has text.
    /// </summary>
    public class DialogCatiLoadingProgress : DialogCatiLoadingProgressBase
    {
        /// <summary>
        /// The margin of a dialog's buttons, shared by the dialogs whose buttons are built in code.
        /// </summary>
        public static readonly Thickness DefaultButtonMarginValue = new Thickness(10, 5, 10, 10);

        /// <summary>Backs CancelButtonText.</summary>
        public static readonly BindableProperty CancelButtonTextProperty = BindableProperty.Create(
            nameof(CancelButtonText), typeof(string), typeof(DialogCatiLoadingProgress), null,
            propertyChanged: (b, o, n) => ((DialogCatiLoadingProgress)b).SetCancelText((string)n));

        /// <summary>Backs CancelButtonCommand.</summary>
        public static readonly BindableProperty CancelButtonCommandProperty = BindableProperty.Create(
            nameof(CancelButtonCommand), typeof(ICommand), typeof(DialogCatiLoadingProgress), null,
            propertyChanged: (b, o, n) => ((DialogCatiLoadingProgress)b)._cancelButton.Command = (ICommand)n);

        private readonly Button _cancelButton;

        /// <summary>
        /// Puts the cancel button in Nav, hidden until it has text.
        /// </summary>
        public DialogCatiLoadingProgress()
        {
            _cancelButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = DefaultButtonMarginValue,
                IsVisible = false
            };
            Nav = _cancelButton;
        }

        /// <summary>The cancel button's text; empty hides the button.</summary>
        public string CancelButtonText
        {
            get => (string)GetValue(CancelButtonTextProperty);
            set => SetValue(CancelButtonTextProperty, value);
        }

        /// <summary>Runs when cancel is tapped.</summary>
        public ICommand CancelButtonCommand
        {
            get => (ICommand)GetValue(CancelButtonCommandProperty);
            set => SetValue(CancelButtonCommandProperty, value);
        }

        private void SetCancelText(string text)
        {
            _cancelButton.Text = text;
            _cancelButton.IsVisible = !string.IsNullOrEmpty(text);
        }
    }
}
