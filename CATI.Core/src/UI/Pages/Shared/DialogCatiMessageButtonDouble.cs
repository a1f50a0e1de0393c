/*
 * Builds a two-button message dialog. The constructor puts two buttons into equal-width grid
 * columns and hands that grid to the inherited Nav slot. Four bindable properties carry the
 * buttons' text and commands. Each property-changed callback copies the new value straight onto
 * the matching button, so the buttons show the text and run the command on tap, while the getters
 * read the bindable store.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    /// <summary>
    /// A message dialog with two buttons side by side under the message: left (usually deny) and
    /// right (usually accept).
    /// </summary>
    public class DialogCatiMessageButtonDouble : DialogCatiMessageBase
    {
        /// <summary>Backs LeftButtonText.</summary>
        public static readonly BindableProperty LeftButtonTextProperty = BindableProperty.Create(
            nameof(LeftButtonText), typeof(string), typeof(DialogCatiMessageButtonDouble), null,
            propertyChanged: (b, o, n) => ((DialogCatiMessageButtonDouble)b)._left.Text = (string)n);

        /// <summary>Backs RightButtonText.</summary>
        public static readonly BindableProperty RightButtonTextProperty = BindableProperty.Create(
            nameof(RightButtonText), typeof(string), typeof(DialogCatiMessageButtonDouble), null,
            propertyChanged: (b, o, n) => ((DialogCatiMessageButtonDouble)b)._right.Text = (string)n);

        /// <summary>Backs LeftButtonCommand.</summary>
        public static readonly BindableProperty LeftButtonCommandProperty = BindableProperty.Create(
            nameof(LeftButtonCommand), typeof(ICommand), typeof(DialogCatiMessageButtonDouble), null,
            propertyChanged: (b, o, n) => ((DialogCatiMessageButtonDouble)b)._left.Command = (ICommand)n);

        /// <summary>Backs RightButtonCommand.</summary>
        public static readonly BindableProperty RightButtonCommandProperty = BindableProperty.Create(
            nameof(RightButtonCommand), typeof(ICommand), typeof(DialogCatiMessageButtonDouble), null,
            propertyChanged: (b, o, n) => ((DialogCatiMessageButtonDouble)b)._right.Command = (ICommand)n);

        /// <summary>
        /// Assigned in the constructor; the LeftButtonText and LeftButtonCommand callbacks write to
        /// this button.
        /// </summary>
        private readonly Button _left;
        /// <summary>
        /// Assigned in the constructor; the RightButtonText and RightButtonCommand callbacks write
        /// to this button.
        /// </summary>
        private readonly Button _right;

        /// <summary>
        /// Puts the two buttons in Nav.
        /// </summary>
        public DialogCatiMessageButtonDouble()
        {
            // Both buttons stretch to fill their column and use the margin defined on
            // DialogCatiLoadingProgress, the same margin the single-button dialog uses.
            _left = new Button { HorizontalOptions = LayoutOptions.Fill, Margin = DialogCatiLoadingProgress.DefaultButtonMarginValue };
            _right = new Button { HorizontalOptions = LayoutOptions.Fill, Margin = DialogCatiLoadingProgress.DefaultButtonMarginValue };
            // Two Star columns split the width evenly, so both buttons get the same width whatever
            // their text: a 300-wide grid less the 10 spacing leaves 145 per column.
            var buttons = new Grid { HorizontalOptions = LayoutOptions.Fill, ColumnSpacing = 10 };
            buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Column 0 holds the left button and column 1 the right, both in row 0.
            buttons.Children.Add(_left, 0, 0);
            buttons.Children.Add(_right, 1, 0);
            // The grid is set as Nav once here; after that the buttons change only through the
            // properties below.
            Nav = buttons;
        }

        /// <summary>The left button's text.</summary>
        public string LeftButtonText
        {
            // Returns the stored value, which the callback has already copied onto _left.Text.
            get => (string)GetValue(LeftButtonTextProperty);
            // The callback runs only when the value actually changes, so setting the same text
            // again does nothing more.
            set => SetValue(LeftButtonTextProperty, value);
        }

        /// <summary>The right button's text.</summary>
        public string RightButtonText
        {
            get => (string)GetValue(RightButtonTextProperty);
            set => SetValue(RightButtonTextProperty, value);
        }

        /// <summary>Runs when the left button is tapped.</summary>
        public ICommand LeftButtonCommand
        {
            // A null command leaves the left button with no command, so tapping it does nothing.
            get => (ICommand)GetValue(LeftButtonCommandProperty);
            set => SetValue(LeftButtonCommandProperty, value);
        }

        /// <summary>Runs when the right button is tapped.</summary>
        public ICommand RightButtonCommand
        {
            // A null command leaves the right button with no command, so tapping it does nothing.
            get => (ICommand)GetValue(RightButtonCommandProperty);
            set => SetValue(RightButtonCommandProperty, value);
        }
    }
}
