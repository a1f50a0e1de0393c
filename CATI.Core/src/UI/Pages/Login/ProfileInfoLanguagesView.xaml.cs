/*
 * Builds the profile language form in code: a scrolling page with a title, a prompt, a grid
 * holding the bound language list, an add-language link and proficiency instructions, then a
 * Continue button and an error area. Each list row comes from CreateLanguageTemplate, whose
 * bindings use ProfileLanguage as their source and whose styles are looked up in Resources.
 * InitializeComponent therefore assigns ProfileLanguage and adds those styles first. Text and font
 * paths are resolved once, at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using CatiFont = CATI.Core.Resources.Fonts.CATI.Font;
using CommonFont = GarmeRia.UI.Common.Resources.Fonts.Font;

namespace CATI.Core.UI.Pages.Login
{
    public partial class ProfileInfoLanguagesView : ContentView
    {
        /// <summary>
        /// Builds the view in code (see InitializeComponent).
        /// </summary>
        public ProfileInfoLanguagesView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ProfileLanguage", this);
            if (StyleId == null)
            {
                StyleId = "ProfileLanguage";
            }

            var proficienciesList = new StackLayout();
            nameScope.RegisterName("ProficienciesList", proficienciesList);
            if (proficienciesList.StyleId == null)
            {
                proficienciesList.StyleId = "ProficienciesList";
            }

            ProfileLanguage = this;
            ProficienciesList = proficienciesList;

            SetBinding(VisualElement.FlowDirectionProperty, new Binding("FlowDirection"));
            Style = (Style)FindStaticResource("MainContentView");

            Resources.Add("IsFalse", new IsFalse());

            var questionBox = new Style(typeof(Grid));
            questionBox.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 36d });
            questionBox.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            questionBox.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            questionBox.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindStaticResource("PrimaryWhite") });
            questionBox.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(2) });
            questionBox.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 5) });
            Resources.Add("QuestionBox", questionBox);

            var questionText = new Style(typeof(Label));
            questionText.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            questionText.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            questionText.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            questionText.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(4, 0, 16, 0) });
            questionText.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            questionText.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            questionText.Setters.Add(new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.TailTruncation });
            questionText.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            Resources.Add("QuestionText", questionText);

            var questionDropdown = new Style(typeof(Label));
            questionDropdown.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            questionDropdown.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            questionDropdown.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = FontPath(new TelriVexUICommonFontPath()) });
            questionDropdown.Setters.Add(new Setter { Property = Label.TextProperty, Value = CommonFont.ArrowDown });
            questionDropdown.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindStaticResource("PrimaryBlack") });
            Resources.Add("QuestionDropdown", questionDropdown);

            var questionPicker = new Style(typeof(PickerTranslatable));
            questionPicker.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            questionPicker.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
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
            var background = ((IMarkupExtension<ImageSource>)new LoadImageResource
            {
                Source = "CATI.Core.Resources.Embeded.scroll_background.png"
            }).ProvideValue(null);
            scrollView.SetValue(ScrollViewWithBackground.SourceProperty, background);

            var content = new StackLayout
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
                FontFamily = FontPath(new SourceSansProBoldFontPath()),
                Text = Translate("login.profile_information_title", "Profile Information"),
                TextColor = (Color)FindStaticResource("PrimaryDarkBlue")
            };
            content.Children.Add(titleLabel);

            var promptLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 18,
                FontFamily = FontPath(new SourceSansProBoldFontPath()),
                Text = Translate("login.profile_fill_in_prompt", "Please fill out the information below so that we can match you with relevant project needs."),
                TextColor = (Color)FindStaticResource("PrimaryGeoPollBlue")
            };
            content.Children.Add(promptLabel);

            var languagesGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = (Color)FindStaticResource("SecondaryLightBlue"),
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
                TextColor = (Color)FindStaticResource("PrimaryDarkBlue"),
                Html = TranslateHtml("login.language_capabilities_html", "<b>Language Capabilities:</b> Please add all languages that you understand, speak, read and/or write:")
            };
            Grid.SetRow(capabilitiesLabel, 0);
            Grid.SetColumn(capabilitiesLabel, 0);
            languagesGrid.Children.Add(capabilitiesLabel);

            Grid.SetRow(proficienciesList, 1);
            Grid.SetColumn(proficienciesList, 0);
            proficienciesList.Spacing = 0;
            proficienciesList.HorizontalOptions = LayoutOptions.Fill;
            proficienciesList.VerticalOptions = LayoutOptions.Fill;
            proficienciesList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Proficiencies"));
            var templateLoader = new ProficiencyTemplateLoader { root = this };
            var proficiencyTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { proficiencyTemplate, proficienciesList, languagesGrid, content, scrollView, this };
            proficienciesList.SetValue(BindableLayout.ItemTemplateProperty, proficiencyTemplate);
            languagesGrid.Children.Add(proficienciesList);

            var addLanguageLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 0),
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(addLanguageLayout, 2);
            Grid.SetColumn(addLanguageLayout, 0);
            var addLanguageTap = new TapGestureRecognizer();
            addLanguageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AddLanguageCommand"));
            addLanguageLayout.GestureRecognizers.Add(addLanguageTap);
            addLanguageLayout.Children.Add(new Label
            {
                FontSize = 20,
                FontFamily = FontPath(new CATIFontPath()),
                Text = CatiFont.AddCircle
            });
            addLanguageLayout.Children.Add(new Label
            {
                FontSize = 14,
                Text = Translate("login.add_language", "Add another language")
            });
            languagesGrid.Children.Add(addLanguageLayout);

            var instructionsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 0),
                Spacing = 0
            };
            Grid.SetRow(instructionsLayout, 3);
            Grid.SetColumn(instructionsLayout, 0);
            instructionsLayout.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 14,
                FontFamily = FontPath(new SourceSansProBoldFontPath()),
                Text = Translate("login.language_instructions", "Understanding, Spoken and Written, please select from:")
            });
            instructionsLayout.Children.Add(new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BaseSpanStyle = (Style)FindStaticResource("LanguageInstructions_base"),
                Html = TranslateHtml("login.language_option_beginner", "<b>Beginner:</b> Very basic and/or very limited capabilities for this language.")
            });
            instructionsLayout.Children.Add(new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BaseSpanStyle = (Style)FindStaticResource("LanguageInstructions_base"),
                Html = TranslateHtml("login.language_option_intermediate", "<b>Intermediate:</b> Able to understand most conversations but not completely fluent in speaking and writing.")
            });
            instructionsLayout.Children.Add(new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BaseSpanStyle = (Style)FindStaticResource("LanguageInstructions_base"),
                Html = TranslateHtml("login.language_option_advanced", "<b>Advanced:</b> Fully understand the language and is capable of fully understanding/speaking/writing it.")
            });
            languagesGrid.Children.Add(instructionsLayout);

            content.Children.Add(languagesGrid);

            var continueButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 250,
                Text = Translate("dialog.continue", "Continue")
            };
            continueButton.SetBinding(Button.CommandProperty, new Binding("ContinueCommand"));
            var notFilledOutTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("IsFormFilledOut"),
                Value = "False"
            };
            notFilledOutTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindStaticResource("SecondaryGray") });
            notFilledOutTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = FindStaticResource("PrimaryWhite") });
            continueButton.Triggers.Add(notFilledOutTrigger);
            content.Children.Add(continueButton);

            var errorView = new AtLeastHeightView
            {
                Style = (Style)FindStaticResource("ErrorAtLeastHeightView")
            };
            var errorLabel = new Label
            {
                Style = (Style)FindStaticResource("ErrorLoginText")
            };
            errorLabel.SetBinding(Label.TextProperty, new Binding("ContinueErrorText"));
            errorView.SetValue(AtLeastHeightView.BodyProperty, errorLabel);
            content.Children.Add(errorView);

            scrollView.SetValue(ScrollViewWithBackground.BodyProperty, content);
            Content = scrollView;
        }

        /// <summary>
        /// Looks in this view's own resources first, so styles added in InitializeComponent win
        /// over application-wide ones with the same key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // The dictionary indexer throws KeyNotFoundException when the key is missing here and
            // in the application.
            return Application.Current.Resources[key];
        }

        private static string FontPath(IMarkupExtension fontPath)
        {
            // The markup extension is asked for its value with no service provider, and the result
            // is cast to string.
            return (string)fontPath.ProvideValue(null);
        }

        /// <summary>
        /// The text is resolved once, when the view is built, and then stored as a plain string.
        /// </summary>
        private static string Translate(string key, string defaultText)
        {
            return (string)((IMarkupExtension)new TranslateString { Key = key, DefaultText = defaultText }).ProvideValue(null);
        }

        private static string TranslateHtml(string key, string defaultText)
        {
            return (string)((IMarkupExtension)new TranslateHtml { Key = key, DefaultText = defaultText }).ProvideValue(null);
        }
    }
}
