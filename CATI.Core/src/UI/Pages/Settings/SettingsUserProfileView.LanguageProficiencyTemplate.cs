/*
 * Builds in code the view for one language proficiency entry: a grid of three columns and five
 * rows holding a heading and a bound value box for the language, understanding, spoken, reading
 * and written levels, then a thin separator. LoadDataTemplate drives the build, CreateTitle and
 * ApplyTitle make translated HTML headings, and CreateValueBox makes a styled label bound to a
 * property of the item. Every style and colour comes through FindResource, which searches
 * parentValues in order before the application resources, so resources on those parents win over
 * application-wide ones.
 */
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.Extensions;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Settings
{
    public partial class SettingsUserProfileView : Grid
    {
        private sealed partial class LanguageProficiencyTemplate
        {
            /// <summary>
            /// Ancestors searched in array order by FindResource; when null, only application
            /// resources are consulted.
            /// </summary>
            internal object[] parentValues;
            internal SettingsUserProfileView root;

            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 2.5,
                    ColumnSpacing = 5d
                };

                // Three star columns split the width evenly, so each gets a third.
                for (var column = 0; column < 3; column++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }

                // Rows 0 and 1 hold the language and understanding headings and values, rows 2 and
                // 3 the three skill headings and values, and row 4 the separator; Auto rows size
                // to their content.
                for (var row = 0; row < 5; row++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                var languageTitle = new LabelHtmlSimple();
                Grid.SetRow(languageTitle, 0);
                Grid.SetColumn(languageTitle, 0);
                Grid.SetColumnSpan(languageTitle, 2);
                // Only this heading is tied to the item's IsEditable; the other headings have no
                // visibility binding.
                languageTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
                languageTitle.SetValue(LabelHtmlSimple.StyleIdentifierProperty, "LanguageTitle");
                // ApplyTitle sets the style and HTML but keeps the row, column, span and binding
                // already set above.
                grid.Children.Add(ApplyTitle(languageTitle, "", "Language:"));

                // Spans columns 0 and 1, leaving column 2 for the understanding value.
                var languageBox = CreateValueBox(1, 0, "CultureDisplay");
                Grid.SetColumnSpan(languageBox, 2);
                grid.Children.Add(languageBox);

                grid.Children.Add(CreateTitle(0, 2, "login.understanding", "Understanding:"));

                var understandingBox = CreateValueBox(1, 2, "UnderstandingDisplay");
                // Assigned after CreateValueBox applied the QuestionBox style, so this local
                // colour takes precedence over a background set by that style.
                understandingBox.BackgroundColor = (Color)FindResource("PrimaryWhite");
                grid.Children.Add(understandingBox);

                grid.Children.Add(CreateTitle(2, 0, "login.spoken", "Spoken:"));
                grid.Children.Add(CreateValueBox(3, 0, "SpokenDisplay"));

                grid.Children.Add(CreateTitle(2, 1, "login.reading", "Reading:"));
                grid.Children.Add(CreateValueBox(3, 1, "ReadingDisplay"));

                grid.Children.Add(CreateTitle(2, 2, "login.written", "Written:"));
                grid.Children.Add(CreateValueBox(3, 2, "WritingDisplay"));

                var separator = new ContentView
                {
                    HeightRequest = 1d,
                    Margin = new Thickness(0d)
                };
                Grid.SetRow(separator, 4);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 3);
                separator.BackgroundColor = (Color)FindResource("PrimaryWhite");
                grid.Children.Add(separator);

                return grid;
            }

            private LabelHtmlSimple CreateTitle(int row, int column, string key, string defaultText)
            {
                var title = new LabelHtmlSimple();
                Grid.SetRow(title, row);
                Grid.SetColumn(title, column);
                return ApplyTitle(title, key, defaultText);
            }

            private LabelHtmlSimple ApplyTitle(LabelHtmlSimple title, string key, string defaultText)
            {
                title.BaseSpanStyle = (Style)FindResource("LanguageTitle_base");
                var translation = new TranslateHtml
                {
                    Key = key,
                    DefaultText = defaultText
                };
                // The markup extension is evaluated at once with no service provider and its
                // result cast to string; a non-string result would throw InvalidCastException
                // here.
                title.Html = (string)((IMarkupExtension)translation).ProvideValue(null);
                return title;
            }

            private Grid CreateValueBox(int row, int column, string path)
            {
                var box = new Grid();
                Grid.SetRow(box, row);
                Grid.SetColumn(box, column);
                box.Style = (Style)FindResource("QuestionBox");

                var value = new Label();
                value.Style = (Style)FindResource("QuestionText");
                // The path resolves against the binding context the grid inherits from the
                // templated item.
                value.SetBinding(Label.TextProperty, new Binding(path));
                // Set after Style, so this local colour overrides any text colour in QuestionText.
                value.TextColor = (Color)FindResource("PrimaryBlack");
                box.Children.Add(value);

                return box;
            }

            /// <summary>
            /// First match wins: each parent's own resources, or the parent itself when it is a
            /// dictionary, then the application resources; a key found nowhere throws
            /// KeyNotFoundException and stops the whole template build.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }

                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
                        {
                            return dictionaryValue;
                        }
                    }
                }

                // Application.Current may be null, in which case this lookup is skipped and a miss
                // throws.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                {
                    return applicationValue;
                }

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
