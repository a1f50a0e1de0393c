/*
 * Builds the user profile settings screen in code: a banner row above a scroll view holding a
 * header, a profile grid and a language section. The profile grid alternates caption/value rows
 * with one-unit separator rows. Values bind by property name to the binding context. The language
 * section shows only when UserLanguages is non-null, and AssignedTeams decides which of two item
 * lists is visible.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.Resources.Fonts.CATI;
using CATI.Core.UI.Components;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    public partial class SettingsUserProfileView : Grid
    {
        void InitializeComponent()
        {
            string Translate(string key, string defaultText) =>
                (string)((IMarkupExtension)new TranslateString { Key = key, DefaultText = defaultText }).ProvideValue(null);
            object AppResource(string key) => Application.Current.Resources[key];
            string boldFont = (string)((IMarkupExtension)new SourceSansProBoldFontPath()).ProvideValue(null);

            var isFalse = new IsFalse();
            var isNotNull = new IsNotNull();

            SetBinding(FlowDirectionProperty, new Binding("FlowDirection"));
            Style = (Style)AppResource("MainGrid");
            Resources.Add("IsFalse", isFalse);
            Resources.Add("IsNotNull", isNotNull);

            var questionBox = new Style(typeof(Grid))
            {
                Setters =
                {
                    new Setter { Property = HeightRequestProperty, Value = 36d },
                    new Setter { Property = HorizontalOptionsProperty, Value = LayoutOptions.Fill },
                    new Setter { Property = VerticalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = BackgroundColorProperty, Value = AppResource("PrimaryWhite") },
                    new Setter { Property = PaddingProperty, Value = new Thickness(2) },
                    new Setter { Property = MarginProperty, Value = new Thickness(0, 0, 0, 5) },
                }
            };
            Resources.Add("QuestionBox", questionBox);

            var questionText = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 12d },
                    new Setter { Property = HorizontalOptionsProperty, Value = LayoutOptions.Fill },
                    new Setter { Property = VerticalOptionsProperty, Value = LayoutOptions.Fill },
                    new Setter { Property = MarginProperty, Value = new Thickness(4, 0, 16, 0) },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.TailTruncation },
                    new Setter { Property = BackgroundColorProperty, Value = Color.Transparent },
                }
            };
            Resources.Add("QuestionText", questionText);

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var banner = new BannerTitle
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ReloadVisible = false,
                BackgroundColor = (Color)AppResource("SecondaryLightBlue"),
                TitleColor = (Color)AppResource("ExtraSelectedButtonColor"),
                Title = Translate("settings.settings", "settings"),
            };
            SetRow(banner, 0);
            SetColumn(banner, 0);
            Children.Add(banner);

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            SetRow(scrollView, 1);
            SetColumn(scrollView, 0);

            var contentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 5),
                Padding = new Thickness(5),
            };
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var header = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 0),
                Spacing = 20,
            };
            SetColumn(header, 0);
            SetRow(header, 0);

            var profileItem = new SettingItem
            {
                Style = (Style)AppResource("TitleItem"),
            };
            profileItem.SetValue(SettingItem.IconTextProperty, CATI.Core.Resources.Fonts.CATI.Font.User);
            profileItem.Text = Translate("settings.user_profile", "User Profile");
            header.Children.Add(profileItem);

            var profileLabel = new Label
            {
                FontFamily = boldFont,
                FontSize = 22,
                Text = Translate("common.profile", "Profile:"),
            };
            header.Children.Add(profileLabel);
            contentGrid.Children.Add(header);

            var profileGrid = new Grid
            {
                ColumnSpacing = 10,
                RowSpacing = 3,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 0, 5, 20),
            };
            SetColumn(profileGrid, 0);
            SetRow(profileGrid, 1);
            profileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            profileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            profileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            profileGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            profileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            profileGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            profileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            profileGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            profileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            profileGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            profileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var usernameCaption = CreateCaption(Translate("common.username", "Username:"), 0);
            profileGrid.Children.Add(usernameCaption);

            var usernameValue = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = boldFont,
            };
            SetRow(usernameValue, 0);
            SetColumn(usernameValue, 1);
            SetColumnSpan(usernameValue, 2);
            usernameValue.SetBinding(Label.TextProperty, new Binding("Email"));
            profileGrid.Children.Add(usernameValue);

            profileGrid.Children.Add(CreateSeparator((Color)AppResource("PrimaryGray"), 1));

            var genderCaption = CreateCaption(Translate("login.profile_gender", "Gender:"), 2);
            profileGrid.Children.Add(genderCaption);

            var genderValue = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };
            SetRow(genderValue, 2);
            SetColumn(genderValue, 1);
            SetColumnSpan(genderValue, 2);
            genderValue.SetBinding(Label.TextProperty, new Binding("Gender"));
            profileGrid.Children.Add(genderValue);

            profileGrid.Children.Add(CreateSeparator((Color)AppResource("PrimaryGray"), 3));

            var roleCaption = CreateCaption(Translate("login.profile_role", "Role:"), 4);
            profileGrid.Children.Add(roleCaption);

            var roleValue = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };
            SetRow(roleValue, 4);
            SetColumn(roleValue, 1);
            SetColumnSpan(roleValue, 2);
            roleValue.SetBinding(Label.TextProperty, new Binding("Roles"));
            profileGrid.Children.Add(roleValue);

            profileGrid.Children.Add(CreateSeparator((Color)AppResource("PrimaryGray"), 5));

            var languageCaption = CreateCaption(Translate("settings.app_language", "App Language:"), 6);
            profileGrid.Children.Add(languageCaption);

            var languageValue = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = boldFont,
            };
            SetRow(languageValue, 6);
            SetColumn(languageValue, 1);
            languageValue.SetBinding(Label.TextProperty, new Binding("Language"));
            profileGrid.Children.Add(languageValue);

            var changeLanguageButton = new Button
            {
                Style = (Style)AppResource("ButtonProceed"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = Translate("common.change", "Change"),
            };
            SetRow(changeLanguageButton, 6);
            SetColumn(changeLanguageButton, 2);
            changeLanguageButton.SetBinding(Button.CommandProperty, new Binding("ChangeLanguageCommand"));
            profileGrid.Children.Add(changeLanguageButton);

            profileGrid.Children.Add(CreateSeparator((Color)AppResource("PrimaryGray"), 7));
            contentGrid.Children.Add(profileGrid);

            var capabilitiesLabel = new Label
            {
                FontFamily = boldFont,
                FontSize = 16,
                Margin = new Thickness(5),
                TextColor = (Color)AppResource("PrimaryBlack"),
                Text = Translate("caselog.language_capabilities", "Language Capabilities:"),
            };
            SetColumn(capabilitiesLabel, 0);
            SetRow(capabilitiesLabel, 2);
            capabilitiesLabel.SetBinding(IsVisibleProperty, new Binding("UserLanguages", converter: isNotNull));
            contentGrid.Children.Add(capabilitiesLabel);

            var languagesGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 5,
                BackgroundColor = (Color)AppResource("SecondaryLightBlue"),
                Padding = new Thickness(10, 5),
            };
            SetColumn(languagesGrid, 0);
            SetRow(languagesGrid, 3);
            languagesGrid.SetBinding(IsVisibleProperty, new Binding("UserLanguages", converter: isNotNull));
            languagesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            languagesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var languagesTitle = new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
            SetRow(languagesTitle, 0);
            SetColumn(languagesTitle, 0);
            languagesTitle.SetBinding(IsVisibleProperty, new Binding("AssignedTeams"));
            languagesTitle.SetValue(LabelHtmlSimple.StyleIdentifierProperty, "LanguageTitle");
            languagesTitle.BaseSpanStyle = (Style)AppResource("LanguageTitle_base");
            languagesTitle.Html = Translate("login.profile_languages", "Languages:");
            languagesGrid.Children.Add(languagesTitle);

            var teamLanguagesList = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
            SetRow(teamLanguagesList, 1);
            SetColumn(teamLanguagesList, 0);
            teamLanguagesList.SetBinding(IsVisibleProperty, new Binding("AssignedTeams"));
            teamLanguagesList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("UserLanguages"));
            var teamLanguageLoader = new lg { root = this };
            var teamLanguageTemplate = new DataTemplate(teamLanguageLoader.LoadDataTemplate);
            teamLanguageLoader.parentValues = new object[] { teamLanguageTemplate, teamLanguagesList, languagesGrid, contentGrid, scrollView, this };
            BindableLayout.SetItemTemplate(teamLanguagesList, teamLanguageTemplate);
            languagesGrid.Children.Add(teamLanguagesList);

            var plainLanguagesList = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
            SetRow(plainLanguagesList, 0);
            SetRowSpan(plainLanguagesList, 2);
            SetColumn(plainLanguagesList, 0);
            plainLanguagesList.SetBinding(IsVisibleProperty, new Binding("AssignedTeams", converter: isFalse));
            plainLanguagesList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("UserLanguages"));
            var plainLanguageLoader = new lh { root = this };
            var plainLanguageTemplate = new DataTemplate(plainLanguageLoader.LoadDataTemplate);
            plainLanguageLoader.parentValues = new object[] { plainLanguageTemplate, plainLanguagesList, languagesGrid, contentGrid, scrollView, this };
            BindableLayout.SetItemTemplate(plainLanguagesList, plainLanguageTemplate);
            languagesGrid.Children.Add(plainLanguagesList);

            contentGrid.Children.Add(languagesGrid);
            scrollView.Content = contentGrid;
            Children.Add(scrollView);
        }

        /// <summary>
        /// Callers pass even profile-grid rows (0, 2, 4, 6). The caption goes in column 0, and
        /// AtLeastProperty is set to 50.
        /// </summary>
        static AtLeastHeightView CreateCaption(string text, int row)
        {
            var caption = new AtLeastHeightView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };
            SetRow(caption, row);
            SetColumn(caption, 0);
            caption.SetValue(AtLeastHeightView.AtLeastProperty, 50d);
            caption.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Text = text,
            });
            return caption;
        }

        /// <summary>
        /// Callers pass odd rows, which are one unit high. Spanning three columns draws the line
        /// under the caption, value and button columns.
        /// </summary>
        static ContentView CreateSeparator(Color color, int row)
        {
            var separator = new ContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = color,
            };
            SetRow(separator, row);
            SetColumn(separator, 0);
            SetColumnSpan(separator, 3);
            return separator;
        }
    }
}
