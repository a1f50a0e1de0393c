/*
 * Builds in code the row template for each note in the reconnect view. Each row is a two-column
 * grid with the note's date on the left and its text on the right, and both labels are bound to
 * DateNoteViewModel properties. CreateNoteItemTemplate supplies the template, and CreateNoteLabel
 * gives both labels the same layout, font size and text colour, differing only in font family.
 */
using CATI.Core.Resources.Fonts;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReconnectInterviewView : Grid
    {
        private static DataTemplate CreateNoteItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The first column is a fixed 100 units wide for the date, and the star column
                // takes whatever width is left for the note text.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(100) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                // The font path is resolved by calling the markup extension's ProvideValue
                // directly with no service provider, the way XAML would, and the cast expects a
                // string back.
                var dateLabel = CreateNoteLabel((string)((IMarkupExtension)new SourceSansProBoldFontPath()).ProvideValue(null));
                // Only year, month and day are shown and the time of day is dropped. In .NET
                // custom formats '/' is the culture's date separator, so the character shown can
                // vary by locale.
                dateLabel.SetBinding(Label.TextProperty, nameof(DateNoteViewModel.NoteTimeLocal), stringFormat: "{0:yyyy/MM/dd}");
                Grid.SetColumn(dateLabel, 0);
                Grid.SetRow(dateLabel, 0);
                grid.Children.Add(dateLabel);

                var noteLabel = CreateNoteLabel((string)((IMarkupExtension)new SourceSansProItalicFontPath()).ProvideValue(null));
                noteLabel.SetBinding(Label.TextProperty, nameof(DateNoteViewModel.Note));
                Grid.SetColumn(noteLabel, 1);
                Grid.SetRow(noteLabel, 0);
                grid.Children.Add(noteLabel);

                return grid;
            });
        }

        private static Label CreateNoteLabel(string fontFamily)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = fontFamily,
                FontSize = 16
            };
            // A dynamic resource is used instead of a fixed colour, so the text colour follows the
            // "PrimaryBlack" resource and updates if that resource is replaced at runtime.
            label.SetDynamicResource(Label.TextColorProperty, "PrimaryBlack");
            return label;
        }
    }
}
