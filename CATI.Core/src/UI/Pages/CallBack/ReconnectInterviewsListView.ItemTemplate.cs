/*
 * Builds in code the list cell for one reconnect interview: a ViewCell holding a tappable
 * ContentView around a grid of five rows and four columns. LoadDataTemplate binds the labels to
 * the row item's UserPollStateId, RecontactDateTimeLocal, VisitDateTimeLocal and Address. A tap
 * sends the item to the SurveyTappedCommand in the BindingContext of the element named
 * ReconnectInterviewsList. Colors, the converter and that element are looked up through
 * parentValues, so it must be set before LoadDataTemplate runs. Fonts and translated captions come
 * from markup extensions called with a null service provider.
 */
using System;
using CATI.Core.Resources.Fonts;
using GarmeRia.Package.Translator;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
    public partial class ReconnectInterviewsListView : Grid
    {
        private sealed partial class ReconnectInterviewTemplate
        {
            /// <summary>
            /// FindResource and FindByName search these elements in array order and return the
            /// first match, so earlier entries shadow later ones that use the same key or name.
            /// </summary>
            internal object[] parentValues;
            internal ReconnectInterviewsListView root;

            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Gives each created cell its own name scope, separate from the scopes searched in
                // parentValues.
                NameScope.SetNameScope(cell, new NameScope());

                var content = new ContentView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start
                };

                var tapGesture = new TapGestureRecognizer();
                // The source is the named list, so the path reaches the command on the list's
                // BindingContext rather than on the row item that is the cell's own
                // BindingContext.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SurveyTappedCommand", source: FindByName("ReconnectInterviewsList")));
                // The "." path binds the parameter to the row item itself, so the command receives
                // the whole object for the tapped row.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                content.GestureRecognizers.Add(tapGesture);

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 5)
                };
                // Row 0 holds the ID line, rows 1 to 3 hold the heading, date and time of each
                // detail column, and row 4 holds the separator.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The address column gets twice the width of each of the first two columns, and
                // the icon column sizes to its content. With 300 units left after the icon, the
                // star columns get 75, 75 and 150.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var idText = new FormattedString();
                // Separate spans let the bold "ID:" caption and the regular-weight bound value
                // share one label.
                idText.Spans.Add(new Span { FontFamily = FontPath(new SourceSansProBoldFontPath()), Text = "ID:" });
                idText.Spans.Add(new Span { FontFamily = FontPath(new SourceSansProBoldFontPath()), Text = "  " });
                var idValue = new Span { FontFamily = FontPath(new SourceSansProFontPath()) };
                idValue.SetBinding(Span.TextProperty, "UserPollStateId");
                idText.Spans.Add(idValue);

                var idLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 12,
                    TextColor = (Color)FindResource("PrimaryBlack"),
                    Margin = new Thickness(0, 0, 0, 6),
                    FormattedText = idText
                };
                Grid.SetRow(idLabel, 0);
                Grid.SetColumn(idLabel, 0);
                // Spanning columns 0 to 2 keeps the ID line out of the icon column.
                Grid.SetColumnSpan(idLabel, 3);
                grid.Children.Add(idLabel);

                // Arguments are (column, row), so this heading sits in column 0, row 1, with the
                // date and time below it in rows 2 and 3.
                var recontactLabel = CreateDetailLabel(0, 1);
                recontactLabel.FontFamily = FontPath(new SourceSansProBoldFontPath());
                recontactLabel.TextColor = (Color)FindResource("PrimaryBlack");
                recontactLabel.Text = Translate("survey.recontact", "Re-Contact");
                // The IsNotNull converter's output is compared with the string "True". When it
                // matches, the heading reads "Appointment" in place of "Re-Contact".
                var appointmentTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("RecontactDateTimeLocal", converter: (IValueConverter)FindResource("IsNotNull")),
                    Value = "True"
                };
                appointmentTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextProperty,
                    Value = Translate("survey.appointment", "Appointment")
                });
                recontactLabel.Triggers.Add(appointmentTrigger);
                grid.Children.Add(recontactLabel);

                var recontactDateLabel = CreateDetailLabel(0, 2);
                recontactDateLabel.TextColor = (Color)FindResource("PrimaryBlack");
                recontactDateLabel.SetBinding(Label.TextProperty, new Binding("RecontactDateTimeLocal", stringFormat: "{0:yyyy/MM/dd}"));
                grid.Children.Add(recontactDateLabel);

                var recontactTimeLabel = CreateDetailLabel(0, 3);
                recontactTimeLabel.TextColor = (Color)FindResource("PrimaryBlack");
                // hh:mm tt is a 12-hour clock with the culture's AM/PM designator, so 14:05 shows
                // as 02:05 followed by the PM designator.
                recontactTimeLabel.SetBinding(Label.TextProperty, new Binding("RecontactDateTimeLocal", stringFormat: "{0:hh:mm tt}"));
                grid.Children.Add(recontactTimeLabel);

                // Column 1 repeats the layout of column 0 for the visit: heading in row 1, then
                // date and time in rows 2 and 3.
                var visitedLabel = CreateDetailLabel(1, 1);
                visitedLabel.FontFamily = FontPath(new SourceSansProBoldFontPath());
                visitedLabel.TextColor = (Color)FindResource("PrimaryBlack");
                visitedLabel.Text = Translate("survey.visited", "Visited");
                grid.Children.Add(visitedLabel);

                var visitDateLabel = CreateDetailLabel(1, 2);
                visitDateLabel.TextColor = (Color)FindResource("PrimaryBlack");
                visitDateLabel.SetBinding(Label.TextProperty, new Binding("VisitDateTimeLocal", stringFormat: "{0:yyyy/MM/dd}"));
                grid.Children.Add(visitDateLabel);

                var visitTimeLabel = CreateDetailLabel(1, 3);
                visitTimeLabel.TextColor = (Color)FindResource("PrimaryBlack");
                visitTimeLabel.SetBinding(Label.TextProperty, new Binding("VisitDateTimeLocal", stringFormat: "{0:hh:mm tt}"));
                grid.Children.Add(visitTimeLabel);

                var addressLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontFamily = FontPath(new SourceSansProFontPath()),
                    FontSize = 12
                };
                Grid.SetColumn(addressLabel, 2);
                Grid.SetRow(addressLabel, 1);
                // Spanning rows 1 to 3 puts the address beside both detail columns, and it
                // word-wraps where the ID line truncates.
                Grid.SetRowSpan(addressLabel, 3);
                addressLabel.SetBinding(Label.TextProperty, "Address");
                grid.Children.Add(addressLabel);

                var forwardIcon = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 20,
                    FontFamily = FontPath(new TelriVexUICommonFontPath()),
                    TextColor = (Color)FindResource("SecondaryGray"),
                    Text = GarmeRia.UI.Common.Resources.Fonts.Font.ForwardIcon
                };
                Grid.SetRow(forwardIcon, 0);
                // Spanning rows 0 to 3 centers the icon over the text rows without reaching the
                // separator row.
                Grid.SetRowSpan(forwardIcon, 4);
                Grid.SetColumn(forwardIcon, 3);
                grid.Children.Add(forwardIcon);

                var separator = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 1,
                    Color = (Color)FindResource("SecondaryGray"),
                    Margin = new Thickness(0, 10, 0, 0)
                };
                Grid.SetRow(separator, 4);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 4);
                grid.Children.Add(separator);

                content.Content = grid;
                cell.View = content;
                return cell;
            }

            /// <summary>
            /// Holds the alignment, margin and size shared by the six detail labels; callers then
            /// set font, color and text. Note the parameter order is column first, then row.
            /// </summary>
            private static Label CreateDetailLabel(int column, int row)
            {
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(0, 0, 6, 0),
                    FontSize = 12
                };
                Grid.SetColumn(label, column);
                Grid.SetRow(label, row);
                return label;
            }

            private static string FontPath(IMarkupExtension font)
            {
                // Evaluates the font markup extension outside XAML. The result is cast to string,
                // so a non-string value would throw InvalidCastException.
                return (string)font.ProvideValue(null);
            }

            private static string Translate(string key, string defaultText)
            {
                var translation = new TranslateString { Key = key, DefaultText = defaultText };
                // Passes both the key and the default text; which string comes back is decided by
                // TranslateString.
                return (string)((IMarkupExtension)translation).ProvideValue(null);
            }

            private object FindResource(string key)
            {
                // Parents are checked in array order, and elements whose Resources is null are
                // skipped.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null
                        && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }

                // Falls back to application resources. When the key is missing there too, null is
                // returned, and the callers' (Color) casts would then throw NullReferenceException
                // on unboxing.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                return null;
            }

            /// <summary>
            /// Searches the name scope attached directly to each parent and skips parents that have
            /// none. Returns null when no scope contains the name.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }

                return null;
            }
        }
    }
}
