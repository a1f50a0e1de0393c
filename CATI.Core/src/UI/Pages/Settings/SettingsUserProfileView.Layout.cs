/*
 * Builds the user profile settings view in code: a banner row above a scrolling grid of bound
 * account details, a change-language button, and language capability lists. Local styles and
 * converters are added to Resources first so that FindStaticResource finds them before it falls
 * back to application resources. Both language lists share the UserLanguages source, and
 * AssignedTeams, either directly or through the IsFalse converter, decides which of them shows.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CatiFont = CATI.Core.Resources.Fonts.CATI.Font;

namespace CATI.Core.UI.Pages.Settings
{
    public partial class SettingsUserProfileView : Grid
    {
        private void InitializeComponent()
        {
            SetBinding(VisualElement.FlowDirectionProperty, new Binding("FlowDirection"));
            Style = (Style)FindStaticResource("MainGrid");

            Resources.Add("IsFalse", new IsFalse());
            Resources.Add("IsNotNull", new IsNotNull());

            Style questionBox = new Style(typeof(Grid));
            questionBox.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 36d });
            questionBox.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            questionBox.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            questionBox.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindStaticResource("PrimaryWhite") });
            questionBox.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(2d) });
            questionBox.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d, 0d, 0d, 5d) });
            Resources.Add("QuestionBox", questionBox);

            Style questionText = new Style(typeof(Label));
            questionText.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            questionText.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            questionText.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            questionText.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(4d, 0d, 16d, 0d) });
            questionText.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            questionText.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            questionText.Setters.Add(new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.TailTruncation });
            questionText.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            Resources.Add("QuestionText", questionText);

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            BannerTitle bannerTitle = new BannerTitle();
            Grid.SetRow(bannerTitle, 0);
            Grid.SetColumn(bannerTitle, 0);
            bannerTitle.HorizontalOptions = LayoutOptions.Fill;
            bannerTitle.VerticalOptions = LayoutOptions.Start;
            bannerTitle.ReloadVisible = false;
            bannerTitle.BackgroundColor = (Color)FindStaticResource("SecondaryLightBlue");
            bannerTitle.TitleColor = (Color)FindStaticResource("ExtraSelectedButtonColor");
            bannerTitle.Title = ProvideText(new TranslateString { Key = "settings.settings", DefaultText = "settings" });
            Children.Add(bannerTitle);

            ScrollView scrollView = new ScrollView();
            Grid.SetRow(scrollView, 1);
            Grid.SetColumn(scrollView, 0);
            scrollView.HorizontalOptions = LayoutOptions.Fill;
            scrollView.VerticalOptions = LayoutOptions.Fill;

            Grid contentGrid = new Grid();
            contentGrid.HorizontalOptions = LayoutOptions.Fill;
            contentGrid.VerticalOptions = LayoutOptions.Start;
            contentGrid.Margin = new Thickness(0d, 5d);
            contentGrid.Padding = new Thickness(5d);
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            StackLayout headerLayout = new StackLayout();
            Grid.SetColumn(headerLayout, 0);
            Grid.SetRow(headerLayout, 0);
            headerLayout.HorizontalOptions = LayoutOptions.Fill;
            headerLayout.VerticalOptions = LayoutOptions.Start;
            headerLayout.Margin = new Thickness(5d, 0d);
            headerLayout.Spacing = 20d;

            SettingItem settingItem = new SettingItem();
            settingItem.Style = (Style)FindStaticResource("TitleItem");
            settingItem.SetValue(SettingItem.IconTextProperty, CatiFont.User);
            settingItem.Text = ProvideText(new TranslateString { Key = "settings.user_profile", DefaultText = "User Profile" });
            headerLayout.Children.Add(settingItem);

            Label profileLabel = new Label();
            profileLabel.FontFamily = BoldFontFamily();
            profileLabel.FontSize = 22d;
            profileLabel.Text = ProvideText(new TranslateString { Key = "common.profile", DefaultText = "Profile:" });
            headerLayout.Children.Add(profileLabel);
            contentGrid.Children.Add(headerLayout);

            Grid detailsGrid = new Grid();
            Grid.SetColumn(detailsGrid, 0);
            Grid.SetRow(detailsGrid, 1);
            detailsGrid.ColumnSpacing = 10d;
            detailsGrid.RowSpacing = 3d;
            detailsGrid.HorizontalOptions = LayoutOptions.Fill;
            detailsGrid.VerticalOptions = LayoutOptions.Start;
            detailsGrid.Margin = new Thickness(5d, 0d, 5d, 20d);
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });

            detailsGrid.Children.Add(CreateCaption(0, "common.username", "Username:"));

            Label emailLabel = new Label();
            Grid.SetRow(emailLabel, 0);
            Grid.SetColumn(emailLabel, 1);
            Grid.SetColumnSpan(emailLabel, 2);
            emailLabel.HorizontalOptions = LayoutOptions.Fill;
            emailLabel.VerticalOptions = LayoutOptions.Center;
            emailLabel.FontFamily = BoldFontFamily();
            emailLabel.SetBinding(Label.TextProperty, new Binding("Email"));
            detailsGrid.Children.Add(emailLabel);

            detailsGrid.Children.Add(CreateSeparator(1));

            detailsGrid.Children.Add(CreateCaption(2, "login.profile_gender", "Gender:"));

            Label genderLabel = new Label();
            Grid.SetRow(genderLabel, 2);
            Grid.SetColumn(genderLabel, 1);
            Grid.SetColumnSpan(genderLabel, 2);
            genderLabel.HorizontalOptions = LayoutOptions.Start;
            genderLabel.VerticalOptions = LayoutOptions.Center;
            genderLabel.SetBinding(Label.TextProperty, new Binding("Gender"));
            detailsGrid.Children.Add(genderLabel);

            detailsGrid.Children.Add(CreateSeparator(3));

            detailsGrid.Children.Add(CreateCaption(4, "login.profile_role", "Role:"));

            Label rolesLabel = new Label();
            Grid.SetRow(rolesLabel, 4);
            Grid.SetColumn(rolesLabel, 1);
            Grid.SetColumnSpan(rolesLabel, 2);
            rolesLabel.HorizontalOptions = LayoutOptions.Start;
            rolesLabel.VerticalOptions = LayoutOptions.Center;
            rolesLabel.SetBinding(Label.TextProperty, new Binding("Roles"));
            detailsGrid.Children.Add(rolesLabel);

            detailsGrid.Children.Add(CreateSeparator(5));

            detailsGrid.Children.Add(CreateCaption(6, "settings.app_language", "App Language:"));

            Label languageLabel = new Label();
            Grid.SetRow(languageLabel, 6);
            Grid.SetColumn(languageLabel, 1);
            languageLabel.HorizontalOptions = LayoutOptions.Start;
            languageLabel.VerticalOptions = LayoutOptions.Center;
            languageLabel.FontFamily = BoldFontFamily();
            languageLabel.SetBinding(Label.TextProperty, new Binding("Language"));
            detailsGrid.Children.Add(languageLabel);

            Button changeLanguageButton = new Button();
            Grid.SetRow(changeLanguageButton, 6);
            Grid.SetColumn(changeLanguageButton, 2);
            changeLanguageButton.Style = (Style)FindStaticResource("ButtonProceed");
            changeLanguageButton.HorizontalOptions = LayoutOptions.End;
            changeLanguageButton.VerticalOptions = LayoutOptions.Center;
            changeLanguageButton.Text = ProvideText(new TranslateString { Key = "common.change", DefaultText = "Change" });
            changeLanguageButton.SetBinding(Button.CommandProperty, new Binding("ChangeLanguageCommand"));
            detailsGrid.Children.Add(changeLanguageButton);

            detailsGrid.Children.Add(CreateSeparator(7));
            contentGrid.Children.Add(detailsGrid);

            Label capabilitiesLabel = new Label();
            Grid.SetColumn(capabilitiesLabel, 0);
            Grid.SetRow(capabilitiesLabel, 2);
            capabilitiesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserLanguages", converter: (IValueConverter)FindStaticResource("IsNotNull")));
            capabilitiesLabel.FontFamily = BoldFontFamily();
            capabilitiesLabel.FontSize = 16d;
            capabilitiesLabel.Margin = new Thickness(5d);
            capabilitiesLabel.TextColor = (Color)FindStaticResource("PrimaryBlack");
            capabilitiesLabel.Text = ProvideText(new TranslateString { Key = "caselog.language_capabilities", DefaultText = "Language Capabilities:" });
            contentGrid.Children.Add(capabilitiesLabel);

            Grid languagesBox = new Grid();
            Grid.SetColumn(languagesBox, 0);
            Grid.SetRow(languagesBox, 3);
            languagesBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserLanguages", converter: (IValueConverter)FindStaticResource("IsNotNull")));
            languagesBox.HorizontalOptions = LayoutOptions.Fill;
            languagesBox.VerticalOptions = LayoutOptions.Start;
            languagesBox.RowSpacing = 5d;
            languagesBox.BackgroundColor = (Color)FindStaticResource("SecondaryLightBlue");
            languagesBox.Padding = new Thickness(10d, 5d);
            languagesBox.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            languagesBox.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            LabelHtmlSimple languagesTitle = new LabelHtmlSimple();
            Grid.SetRow(languagesTitle, 0);
            Grid.SetColumn(languagesTitle, 0);
            languagesTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("AssignedTeams"));
            languagesTitle.HorizontalOptions = LayoutOptions.Fill;
            languagesTitle.VerticalOptions = LayoutOptions.Start;
            languagesTitle.SetValue(LabelHtmlSimple.StyleIdentifierProperty, "LanguageTitle");
            languagesTitle.BaseSpanStyle = (Style)FindStaticResource("LanguageTitle_base");
            languagesTitle.Html = ProvideText(new TranslateHtml { Key = "login.profile_languages", DefaultText = "Languages:" });
            languagesBox.Children.Add(languagesTitle);

            StackLayout teamLanguagesList = new StackLayout();
            Grid.SetRow(teamLanguagesList, 1);
            Grid.SetColumn(teamLanguagesList, 0);
            teamLanguagesList.SetBinding(VisualElement.IsVisibleProperty, new Binding("AssignedTeams"));
            teamLanguagesList.HorizontalOptions = LayoutOptions.Fill;
            teamLanguagesList.VerticalOptions = LayoutOptions.Start;
            teamLanguagesList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("UserLanguages"));
            TeamLanguageTemplate teamLanguagesLoader = new TeamLanguageTemplate();
            DataTemplate teamLanguagesTemplate = new DataTemplate(teamLanguagesLoader.LoadDataTemplate);
            teamLanguagesLoader.parentValues = new object[] { teamLanguagesTemplate, teamLanguagesList, languagesBox, contentGrid, scrollView, this };
            teamLanguagesLoader.root = this;
            BindableLayout.SetItemTemplate(teamLanguagesList, teamLanguagesTemplate);
            languagesBox.Children.Add(teamLanguagesList);

            StackLayout languagesList = new StackLayout();
            Grid.SetRow(languagesList, 0);
            Grid.SetRowSpan(languagesList, 2);
            Grid.SetColumn(languagesList, 0);
            languagesList.SetBinding(VisualElement.IsVisibleProperty, new Binding("AssignedTeams", converter: (IValueConverter)FindStaticResource("IsFalse")));
            languagesList.HorizontalOptions = LayoutOptions.Fill;
            languagesList.VerticalOptions = LayoutOptions.Start;
            languagesList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("UserLanguages"));
            LanguageProficiencyTemplate languagesLoader = new LanguageProficiencyTemplate();
            DataTemplate languagesTemplate = new DataTemplate(languagesLoader.LoadDataTemplate);
            languagesLoader.parentValues = new object[] { languagesTemplate, languagesList, languagesBox, contentGrid, scrollView, this };
            languagesLoader.root = this;
            BindableLayout.SetItemTemplate(languagesList, languagesTemplate);
            languagesBox.Children.Add(languagesList);

            contentGrid.Children.Add(languagesBox);
            scrollView.Content = contentGrid;
            Children.Add(scrollView);
        }

        /// <summary>
        /// Makes the column-0 caption for a detail row, wrapping its translated label in an
        /// AtLeastHeightView whose AtLeast value is 50.
        /// </summary>
        private AtLeastHeightView CreateCaption(int row, string key, string defaultText)
        {
            AtLeastHeightView caption = new AtLeastHeightView();
            Grid.SetRow(caption, row);
            Grid.SetColumn(caption, 0);
            caption.HorizontalOptions = LayoutOptions.Start;
            caption.VerticalOptions = LayoutOptions.Center;
            caption.SetValue(AtLeastHeightView.AtLeastProperty, 50d);

            Label captionLabel = new Label();
            captionLabel.HorizontalOptions = LayoutOptions.Start;
            captionLabel.VerticalOptions = LayoutOptions.Center;
            captionLabel.Text = ProvideText(new TranslateString { Key = key, DefaultText = defaultText });
            caption.Children.Add(captionLabel);
            return caption;
        }

        private ContentView CreateSeparator(int row)
        {
            ContentView separator = new ContentView();
            Grid.SetRow(separator, row);
            Grid.SetColumn(separator, 0);
            // Spans all three columns so that the 1-unit rows draw as full-width divider lines.
            Grid.SetColumnSpan(separator, 3);
            separator.HorizontalOptions = LayoutOptions.Fill;
            separator.VerticalOptions = LayoutOptions.Fill;
            separator.BackgroundColor = (Color)FindStaticResource("PrimaryGray");
            return separator;
        }

        private object FindStaticResource(string key)
        {
            // A key found in this view's Resources takes precedence over the application's.
            if (Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        private static string BoldFontFamily()
        {
            return (string)((IMarkupExtension)new SourceSansProBoldFontPath()).ProvideValue(null);
        }

        private static string ProvideText(IMarkupExtension extension)
        {
            // The extension is called with a null service provider.
            return (string)extension.ProvideValue(null);
        }
    }
}
