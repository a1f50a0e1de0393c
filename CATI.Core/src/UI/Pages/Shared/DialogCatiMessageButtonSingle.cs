/*
 * Builds a one-button message dialog. The constructor creates a centered button and hands it to
 * the inherited Nav slot. Two bindable properties push text and command onto that button through
 * their property-changed callbacks.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    /// <summary>
    /// A message dialog with one button (ButtonText, ButtonCommand) under the message.
    /// </summary>
    public class DialogCatiMessageButtonSingle : DialogCatiMessageBase
    {
        /// <summary>Backs ButtonText.</summary>
        public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(
            nameof(ButtonText), typeof(string), typeof(DialogCatiMessageButtonSingle), null,
            propertyChanged: (b, o, n) => ((DialogCatiMessageButtonSingle)b)._button.Text = (string)n);

        /// <summary>Backs ButtonCommand.</summary>
        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(
            nameof(ButtonCommand), typeof(ICommand), typeof(DialogCatiMessageButtonSingle), null,
            propertyChanged: (b, o, n) => ((DialogCatiMessageButtonSingle)b)._button.Command = (ICommand)n);

        private readonly Button _button;

        /// <summary>
        /// Puts the button in Nav.
        /// </summary>
        public DialogCatiMessageButtonSingle()
        {
            // The button is centered rather than filled, so it takes its text's width, unlike the
            // stretched buttons of the two-button dialog; the margin is shared with that dialog.
            _button = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = DialogCatiLoadingProgress.DefaultButtonMarginValue
            };
            // The button itself, not a layout around it, becomes Nav.
            Nav = _button;
        }

        /// <summary>The button's text.</summary>
        public string ButtonText
        {
            // Returns the stored value, which the callback has already copied onto _button.Text.
            get => (string)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        /// <summary>Runs when the button is tapped.</summary>
        public ICommand ButtonCommand
        {
            // Setting null clears the button's command, so tapping it does nothing.
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }
    }
}
