/*
 * Builds the profile language form in code: InitializeComponent first registers the styles and
 * converter in the view's own Resources, then assembles a scrolling page with a proficiencies list
 * templated by CreateProficiencyItem, an add-language tap, the instructions, a continue button and
 * an error area. The static helpers read application resources, translated strings and font paths,
 * each through a markup extension or indexer called without a service provider.
 */
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeRia.UI.Common;
using CATI.Core.UI.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using CATI.Core.Resources.Fonts;
using CatiFont = CATI.Core.Resources.Fonts.CATI.Font;
using UiFont = GarmeRia.UI.Common.Resources.Fonts.Font;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoLanguagesView : ContentView
    {
        /// <summary>
        /// Builds the view in code; the DataTrigger compares IsFormFilledOut to the string "False",
        /// so the continue button turns grey only while that bound value reads false. Styles go
        /// into Resources first so the template items can look them up.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(VisualElement.FlowDirectionProperty, "FlowDirection");
            Style = (Style)GetResource("MainContentView");

            Resources.Add("IsFalse", new IsFalse());

            var questionBox = new Style(typeof(Grid));
            questionBox.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 36d });
            questionBox.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            questionBox.Setters.Add(new Setter { Property = Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            questionBox.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetResource("PrimaryWhite") });
            questionBox.Setters.Add(new Setter { Property = Layout.PaddingProperty, Value = new Thickness(2) });
            questionBox.Setters.Add(new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(0, 0, 0, 5) });
            Resources.Add("QuestionBox", questionBox);

            var questionText = new Style(typeof(Label));
            questionText.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            questionText.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            questionText.Setters.Add(new Setter { Property = Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            questionText.Setters.Add(new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(4, 0, 16, 0) });
            questionText.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            questionText.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            questionText.Setters.Add(new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.TailTruncation });
            questionText.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            Resources.Add("QuestionText", questionText);

            var questionDropdown = new Style(typeof(Label));
            questionDropdown.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            questionDropdown.Setters.Add(new Setter { Property = Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            questionDropdown.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = ProvideFontPath(new TelriVexUICommonFontPath()) });
            questionDropdown.Setters.Add(new Setter { Property = Label.TextProperty, Value = UiFont.ArrowDown });
            questionDropdown.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource("PrimaryBlack") });
            Resources.Add("QuestionDropdown", questionDropdown);

            var questionPicker = new Style(typeof(PickerTranslatable));
            questionPicker.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            questionPicker.Setters.Add(new Setter { Property = Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            questionPicker.Setters.Add(new Setter { Property = Picker.FontSizeProperty, Value = 12d });
            questionPicker.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            questionPicker.Setters.Add(new Setter { Property = Picker.TextColorProperty, Value = Color.Transparent });
            questionPicker.Setters.Add(new Setter { Property = PickerTranslatable.DoneButtonTextProperty, Value = Translate("dialog.done", "Done") });
            questionPicker.Setters.Add(new Setter { Property = PickerTranslatable.CancelButtonTextProperty, Value = Translate("dialog.cancel", "Cancel") });
            Resources.Add("QuestionPicker", questionPicker);

            var scrollView = new ScrollViewWithBackground
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            var background = ((IMarkupExtension<ImageSource>)new LoadImageResource { Source = "CATI.Core.Resources.Embeded.scroll_background.png" }).ProvideValue(null);
            scrollView.SetValue(ScrollViewWithBackground.SourceProperty, background);

            var body = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Spacing = 20,
                Padding = new Thickness(10, 40, 10, 10)
            };

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 25,
                FontFamily = ProvideFontPath(new SourceSansProBoldFontPath()),
                Text = Translate("login.profile_information_title", "Profile Information"),
                TextColor = (Color)GetResource("PrimaryDarkBlue")
            };
            body.Children.Add(titleLabel);

            var promptLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 18,
                FontFamily = ProvideFontPath(new SourceSansProBoldFontPath()),
                Text = Translate("login.profile_fill_in_prompt", "Please fill out the information below so that we can match you with relevant project needs."),
                TextColor = (Color)GetResource("PrimaryGeoPollBlue")
            };
            body.Children.Add(promptLabel);

            var languagesGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = (Color)GetResource("SecondaryLightBlue"),
                Margin = new Thickness(10, 0),
                RowSpacing = 10
            };
            languagesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            languagesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            languagesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            languagesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            languagesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            languagesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var capabilitiesLabel = new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 10, 10, 0),
                TextColor = (Color)GetResource("PrimaryDarkBlue"),
                Html = Translate("login.language_capabilities_html", "<b>Language Capabilities:</b> Please add all languages that you understand, speak, read and/or write:")
            };
            Grid.SetRow(capabilitiesLabel, 0);
            Grid.SetColumn(capabilitiesLabel, 0);
            languagesGrid.Children.Add(capabilitiesLabel);

            var proficienciesList = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(proficienciesList, 1);
            Grid.SetColumn(proficienciesList, 0);
            proficienciesList.SetBinding(BindableLayout.ItemsSourceProperty, "Proficiencies");
            BindableLayout.SetItemTemplate(proficienciesList, new DataTemplate(CreateProficiencyItem));
            languagesGrid.Children.Add(proficienciesList);

            var addLanguage = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 0),
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(addLanguage, 2);
            Grid.SetColumn(addLanguage, 0);
            var addLanguageTap = new TapGestureRecognizer();
            addLanguageTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddLanguageCommand");
            addLanguage.GestureRecognizers.Add(addLanguageTap);
            addLanguage.Children.Add(new Label
            {
                FontSize = 20,
                FontFamily = ProvideFontPath(new CATIFontPath()),
                Text = CatiFont.AddCircle
            });
            addLanguage.Children.Add(new Label
            {
                FontSize = 14,
                Text = Translate("login.add_language", "Add another language")
            });
            languagesGrid.Children.Add(addLanguage);

            var instructions = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 0),
                Spacing = 0
            };
            Grid.SetRow(instructions, 3);
            Grid.SetColumn(instructions, 0);
            instructions.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 14,
                FontFamily = ProvideFontPath(new SourceSansProBoldFontPath()),
                Text = Translate("login.language_instructions", "Understanding, Spoken and Written, please select from:")
            });
            instructions.Children.Add(new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BaseSpanStyle = (Style)GetResource("LanguageInstructions_base"),
                Html = Translate("login.language_option_beginner", "<b>Beginner:</b> Very basic and/or very limited capabilities for this language.")
            });
            instructions.Children.Add(new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BaseSpanStyle = (Style)GetResource("LanguageInstructions_base"),
                Html = Translate("login.language_option_intermediate", "<b>Intermediate:</b> Able to understand most conversations but not completely fluent in speaking and writing.")
            });
            instructions.Children.Add(new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BaseSpanStyle = (Style)GetResource("LanguageInstructions_base"),
                Html = Translate("login.language_option_advanced", "<b>Advanced:</b> Fully understand the language and is capable of fully understanding/speaking/writing it.")
            });
            languagesGrid.Children.Add(instructions);

            body.Children.Add(languagesGrid);

            var continueButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 250,
                Text = Translate("dialog.continue", "Continue")
            };
            continueButton.SetBinding(Button.CommandProperty, "ContinueCommand");
            var notFilledOutTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("IsFormFilledOut"),
                Value = "False"
            };
            notFilledOutTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetResource("SecondaryGray") });
            notFilledOutTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = GetResource("PrimaryWhite") });
            continueButton.Triggers.Add(notFilledOutTrigger);
            body.Children.Add(continueButton);

            var errorView = new AtLeastHeightView
            {
                Style = (Style)GetResource("ErrorAtLeastHeightView")
            };
            var errorLabel = new Label
            {
                Style = (Style)GetResource("ErrorLoginText")
            };
            errorLabel.SetBinding(Label.TextProperty, "ContinueErrorText");
            errorView.SetValue(AtLeastHeightView.BodyProperty, errorLabel);
            body.Children.Add(errorView);

            scrollView.SetValue(ScrollViewWithBackground.BodyProperty, body);

            ProfileLanguage = this;
            ProficienciesList = proficienciesList;

            Content = scrollView;
        }

        private static object GetResource(string key)
        {
            // Reads the application-wide dictionary, so every key must be defined at app level
            // before this view is built.
            return Application.Current.Resources[key];
        }

        private static string Translate(string key, string defaultText)
        {
            var translation = new TranslateString { Key = key, DefaultText = defaultText };
            // DefaultText is the fallback shown when the key has no translation.
            return (string)((IMarkupExtension)translation).ProvideValue(null);
        }

        /// <summary>
        /// The string cast throws if an extension returns a non-string value.
        /// </summary>
        private static string ProvideFontPath(IMarkupExtension fontPath)
        {
            return (string)fontPath.ProvideValue(null);
        }
    }
}
