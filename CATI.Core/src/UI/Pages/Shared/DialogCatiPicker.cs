using System.Windows.Input;
using GarmeRia.UI.Common.Dialogs;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    /// <summary>
    /// GarmeRia's pick-one list dialog with the app's close X beside its title, running
    /// CloseCommand.
    /// </summary>
    public class DialogCatiPicker : DialogPicker
    {
        /// <summary>Backs CloseCommand.</summary>
        public static readonly BindableProperty CloseCommandProperty = BindableProperty.Create(
            nameof(CloseCommand), typeof(ICommand), typeof(DialogCatiPicker), null,
            propertyChanged: (b, o, n) => ((DialogCatiPicker)b)._closeButton.Command = (ICommand)n);

        private readonly Button _closeButton;

        /// <summary>
        /// Puts the close X beside the title.
        /// </summary>
        public DialogCatiPicker()
        {
            _closeButton = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                Text = "X"
            };
            var title = Title;
            Title = null;
            var titleRow = new Grid { ColumnSpacing = 0 };
            titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleRow.Children.Add(title, 0, 0);
            titleRow.Children.Add(_closeButton, 1, 0);
            Title = titleRow;
        }

        /// <summary>Runs when the close X is tapped.</summary>
        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }
    }
}
