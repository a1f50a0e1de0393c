/*
 * Builds in code the visual template for one language entry of a profile. Each entry is a padded
 * ContentView that holds a three-column, five-row grid of titles, value boxes with pickers, and a
 * closing separator line. Most bindings resolve against the entry's own binding context, such as
 * IsEditable, the display texts, colors and selected indices. The option lists and the link
 * command come from ProfileLanguage's BindingContext instead. CreateLanguageTemplate places each
 * piece with the two helpers, and ProficiencyTemplateLoader calls it, so every load produces a
 * new, independent tree.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;

namespace CATI.Core.UI.Pages.Login {

    public partial class ProfileInfoLanguagesView : ContentView {

        private View CreateLanguageTemplate() {
            var root = new ContentView {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 2.5, 10, 0),
                BackgroundColor = Color.Transparent
            };

            // While the bound IsEditable matches "True", the background becomes a semi-transparent
            // white. When it stops matching, the setter is undone and the background returns to
            // Transparent.
            var editableTrigger = new DataTrigger(typeof(ContentView)) {
                Binding = new Binding("IsEditable"),
                Value = "True"
            };
            editableTrigger.Setters.Add(new Setter {
                Property = VisualElement.BackgroundColorProperty,
                Value = Color.FromHex("#88FFFFFF")
            });
            root.Triggers.Add(editableTrigger);

            // The rows run as follows: row 0 holds the language and understanding titles, row 1
            // their boxes, row 2 the spoken, reading and written titles, row 3 their boxes, and
            // row 4 the separator.
            var grid = new Grid {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 2.5,
                ColumnSpacing = 5,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Language title shown while editing
            var languageTitle = CreateLanguageTitle("login.language", "Language:", 0, 0);
            // Both language titles sit in cell (0,0) and span two columns. This one shows while
            // IsEditable is set, and the other is bound through the IsFalse converter, so the two
            // take turns in the same space.
            Grid.SetColumnSpan(languageTitle, 2);
            languageTitle.SetBinding(VisualElement.IsVisibleProperty, "IsEditable");
            languageTitle.SetValue(LabelHtmlSimple.StyleIdentifierProperty, "LanguageTitle");
            // The command comes from ProfileLanguage's context, not from the entry. The "."
            // parameter passes the entry itself, so the command can tell which entry a link
            // belongs to.
            languageTitle.SetBinding(LabelHtmlSimple.LinkCommandProperty, new Binding("BindingContext.ListLinkCommand", source: ProfileLanguage));
            languageTitle.SetBinding(LabelHtmlSimple.LinkCommandParameterProperty, new Binding("."));
            grid.Children.Add(languageTitle);

            // Language title with remove / edit links shown while not editing
            var languageRemoveOrEditTitle = CreateLanguageTitle("login.language_remove_or_edit", "Language: (<a href=\"remove:\">Remove</a> / <a href=\"edit:\">Edit</a>)", 0, 0);
            Grid.SetColumnSpan(languageRemoveOrEditTitle, 2);
            languageRemoveOrEditTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable", converter: (IValueConverter)FindStaticResource("IsFalse")));
            languageRemoveOrEditTitle.SetValue(LabelHtmlSimple.StyleIdentifierProperty, "LanguageTitle");
            languageRemoveOrEditTitle.SetBinding(LabelHtmlSimple.LinkCommandProperty, new Binding("BindingContext.ListLinkCommand", source: ProfileLanguage));
            languageRemoveOrEditTitle.SetBinding(LabelHtmlSimple.LinkCommandParameterProperty, new Binding("."));
            grid.Children.Add(languageRemoveOrEditTitle);

            // For example, this box sits at row 1, column 0 and shows CultureDisplay. Its picker
            // writes CultureIndex and lists AvailableLanguages by each item's FullName.
            var languageBox = CreateQuestionBox(1, 0, "CultureDisplay", "CultureTextColor", "CultureIndex", "BindingContext.AvailableLanguages", "FullName");
            Grid.SetColumnSpan(languageBox, 2);
            grid.Children.Add(languageBox);

            grid.Children.Add(CreateLanguageTitle("login.understanding", "Understanding:", 0, 2));

            var understandingBox = CreateQuestionBox(1, 2, "UnderstandingDisplay", "UnderstandingTextColor", "UnderstandingProficiency", "BindingContext.ProficiencyOptions", "Translation");
            // A value set directly on the element takes precedence over the QuestionBox style's
            // setter, so only the understanding box gets this background.
            understandingBox.BackgroundColor = (Color)FindStaticResource("PrimaryWhite");
            grid.Children.Add(understandingBox);

            grid.Children.Add(CreateLanguageTitle("login.spoken", "Spoken:", 2, 0));
            grid.Children.Add(CreateQuestionBox(3, 0, "SpokenDisplay", "SpokenTextColor", "SpokeProficiency", "BindingContext.ProficiencyOptions", "Translation"));

            grid.Children.Add(CreateLanguageTitle("login.reading", "Reading:", 2, 1));
            grid.Children.Add(CreateQuestionBox(3, 1, "ReadingDisplay", "ReadingTextColor", "ReadingProficiency", "BindingContext.ProficiencyOptions", "Translation"));

            grid.Children.Add(CreateLanguageTitle("login.written", "Written:", 2, 2));
            grid.Children.Add(CreateQuestionBox(3, 2, "WritingDisplay", "WritingTextColor", "WritingProficiency", "BindingContext.ProficiencyOptions", "Translation"));

            var separator = new ContentView {
                HeightRequest = 1,
                Margin = new Thickness(0),
                BackgroundColor = (Color)FindStaticResource("PrimaryWhite")
            };
            // The separator is 1 unit tall and spans all three columns of the last row.
            Grid.SetRow(separator, 4);
            Grid.SetColumn(separator, 0);
            Grid.SetColumnSpan(separator, 3);
            grid.Children.Add(separator);

            root.Content = grid;
            return root;
        }

        /// <summary>
        /// Places the title in the given cell before returning it. The HTML is whatever
        /// TranslateHtml gives for the key and default text.
        /// </summary>
        private LabelHtmlSimple CreateLanguageTitle(string key, string defaultText, int row, int column) {
            var title = new LabelHtmlSimple();
            Grid.SetRow(title, row);
            Grid.SetColumn(title, column);
            title.BaseSpanStyle = (Style)FindStaticResource("LanguageTitle_base");
            title.Html = TranslateHtml(key, defaultText);
            return title;
        }

        /// <summary>
        /// Stacks three children in one cell of an inner grid. The text label is always shown,
        /// while the dropdown label and the picker show only while editing. Every path is resolved
        /// against the entry except itemsSourcePath, which is resolved against ProfileLanguage.
        /// </summary>
        private Grid CreateQuestionBox(int row, int column, string displayPath, string textColorPath, string selectedIndexPath, string itemsSourcePath, string itemDisplayPath) {
            var box = new Grid();
            Grid.SetRow(box, row);
            Grid.SetColumn(box, column);
            box.Style = (Style)FindStaticResource("QuestionBox");

            var text = new Label { Style = (Style)FindStaticResource("QuestionText") };
            text.SetBinding(Label.TextProperty, displayPath);
            text.SetBinding(Label.TextColorProperty, textColorPath);
            box.Children.Add(text);

            var dropdown = new Label { Style = (Style)FindStaticResource("QuestionDropdown") };
            dropdown.SetBinding(VisualElement.IsVisibleProperty, "IsEditable");
            box.Children.Add(dropdown);

            // AutomationId takes the selection path, for example "ReadingProficiency", so each
            // picker in an entry gets a distinct id.
            var picker = new PickerTranslatable { Style = (Style)FindStaticResource("QuestionPicker"), AutomationId = selectedIndexPath };
            picker.SetBinding(VisualElement.IsVisibleProperty, "IsEditable");
            picker.SetBinding(Picker.SelectedIndexProperty, selectedIndexPath);
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsSourcePath, source: ProfileLanguage));
            // Evaluated against each list item, for example Translation on a proficiency option.
            picker.ItemDisplayBinding = new Binding(itemDisplayPath);
            box.Children.Add(picker);

            return box;
        }

        // Loader for the proficiency rows the main view binds, backed by CreateLanguageTemplate.
        private sealed class ProficiencyTemplateLoader {
            internal object[] parentValues;
            internal ProfileInfoLanguagesView root;

            /// <summary>
            /// root must be assigned before this is called. Each call builds a new tree rather than
            /// reusing one.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateLanguageTemplate();
        }
    }
}
