/*
 * Builds a task home screen in code as a five-row grid: title banner, offline banner, search area,
 * survey content and a user info banner, each bound to properties of the binding context. The
 * no-surveys frame and the survey list share row three, and ActivePollCount decides which of them
 * is visible.
 */
using CATI.Core.UI.Components;
using GarmeRia.Quavivio.GpProcessor.Common.ViewModel;
using GarmeRia.Package.Survey.Archivable.Model.Implementation;
using GarmeRia.Package.Survey.Word.Model.Implementation;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.Constants;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TasksHomeView : Grid
    {
        public TasksHomeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The converters must go into Resources before any binding looks them up through
        /// FindResource.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("HomeViewCurrent", this);
            if (StyleId == null)
                StyleId = "HomeViewCurrent";
            HomeViewCurrent = this;

            SetBinding(FlowDirectionProperty, new Binding("FlowDirection"));
            Style = (Style)FindResource("MainGrid");
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            ColumnSpacing = 0;
            RowSpacing = 0;

            Resources.Add("IsFalse", new IsFalse());
            Resources.Add("GreaterThan", new GreaterThan());
            Resources.Add("Equal", new Equal());

            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Title banner
            var titleBanner = new BannerTitle
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ReloadVisible = true
            };
            Grid.SetRow(titleBanner, 0);
            Grid.SetColumn(titleBanner, 0);
            titleBanner.SetBinding(BannerTitle.ReloadCommandProperty, new Binding("RefreshCommand"));
            titleBanner.SetBinding(BannerTitle.LoadingProperty, new Binding("Reloading"));
            titleBanner.Title = Translate("survey.title", "My Tasks");
            Children.Add(titleBanner);

            // Offline banner
            var noNetworkBanner = new BannerNoNetwork
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(noNetworkBanner, 0);
            Grid.SetRow(noNetworkBanner, 1);
            noNetworkBanner.SetBinding(IsVisibleProperty,
                new Binding("HasInternet", converter: (IValueConverter)FindResource("IsFalse")));
            noNetworkBanner.SetValue(AtLeastHeightView.AtLeastProperty, 40d);
            noNetworkBanner.SetBinding(BannerNoNetwork.LinkCommandProperty, new Binding("OfflineCommand"));
            Children.Add(noNetworkBanner);

            // Search area
            var searchLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(searchLayout, 0);
            Grid.SetRow(searchLayout, 2);
            searchLayout.SetBinding(IsVisibleProperty,
                new Binding("ActivePollCount", converter: (IValueConverter)FindResource("GreaterThan"), converterParameter: "5"));

            var searchEntry = new SearchEntry
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 36,
                Margin = new Thickness(20, 10, 20, 5)
            };
            searchEntry.SetBinding(SearchEntry.TextProperty, new Binding("SearchText"));
            searchEntry.SetBinding(SearchEntry.TextChangedActionProperty, new Binding("OnSearchTextChanged"));
            searchLayout.Children.Add(searchEntry);

            var noMatchLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20),
                FontSize = 26
            };
            noMatchLabel.SetBinding(IsVisibleProperty,
                new Binding("FilteredCount", converter: (IValueConverter)FindResource("Equal"), converterParameter: "0"));
            noMatchLabel.Text = Translate("tasks.no_surveys", "No surveys available with that name");
            searchLayout.Children.Add(noMatchLabel);
            Children.Add(searchLayout);

            // No surveys message
            var noSurveysFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(20),
                Padding = new Thickness(10),
                CornerRadius = 15f
            };
            Grid.SetColumn(noSurveysFrame, 0);
            Grid.SetRow(noSurveysFrame, 3);
            noSurveysFrame.SetBinding(IsVisibleProperty,
                new Binding("ActivePollCount", converter: (IValueConverter)FindResource("Equal"), converterParameter: "0"));
            noSurveysFrame.BorderColor = (Color)FindResource("PrimaryGray");
            noSurveysFrame.BackgroundColor = (Color)FindResource("PrimaryWhite");

            var noSurveysGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ColumnSpacing = 10
            };
            noSurveysGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            noSurveysGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            noSurveysGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var logo = new AppLogo
            {
                Margin = new Thickness(10)
            };
            Grid.SetColumn(logo, 0);
            Grid.SetRow(logo, 0);
            logo.SetValue(AppLogo.SizeProperty, 60d);
            logo.BackgroundColor = (Color)FindResource("PrimaryDarkBlue");
            noSurveysGrid.Children.Add(logo);

            var noSurveysLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14
            };
            Grid.SetColumn(noSurveysLabel, 1);
            Grid.SetRow(noSurveysLabel, 0);
            noSurveysLabel.TextColor = (Color)FindResource("PrimaryBlack");
            noSurveysLabel.Text = Translate("tasks.error_no_surveys",
                "There are currently no surveys available for you. Please reach out to your manager or supervisor for support if there should be a survey available for you.");
            noSurveysGrid.Children.Add(noSurveysLabel);

            noSurveysFrame.Content = noSurveysGrid;
            Children.Add(noSurveysFrame);

            // Survey list
            var pollList = new ListView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                IsPullToRefreshEnabled = false,
                HasUnevenRows = true
            };
            Grid.SetColumn(pollList, 0);
            Grid.SetRow(pollList, 3);
            pollList.SetBinding(IsVisibleProperty,
                new Binding("ActivePollCount", converter: (IValueConverter)FindResource("GreaterThan"), converterParameter: "0"));
            pollList.SetBinding(ListView.ItemsSourceProperty, new Binding("FilteredPollList"));

            var pollTemplateLoader = new PollItemTemplate { root = this };
            var pollTemplate = new DataTemplate(pollTemplateLoader.LoadDataTemplate);
            pollTemplateLoader.parentValues = new object[] { pollTemplate, pollList, this };
            pollList.ItemTemplate = pollTemplate;
            Children.Add(pollList);

            // User info banner
            var userInfoBanner = new BannerUserInfo
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumn(userInfoBanner, 0);
            Grid.SetRow(userInfoBanner, 4);
            userInfoBanner.SetValue(AtLeastHeightView.AtLeastProperty, 40d);
            userInfoBanner.BackgroundColor = (Color)FindResource("SecondaryLightBlue");
            userInfoBanner.SetBinding(BannerUserInfo.EmailProperty, new Binding("Email"));
            userInfoBanner.SetBinding(BannerUserInfo.AppVersionProperty, new Binding("AppVersDisplay"));
            userInfoBanner.SetBinding(BannerUserInfo.AppVersionCommandProperty, new Binding("AppVersionTappedCommand"));
            userInfoBanner.SetBinding(BannerUserInfo.NotYouCommandProperty, new Binding("NotYouCommand"));
            Children.Add(userInfoBanner);
        }

        /// <summary>
        /// Keys in this grid's own Resources win over application-wide ones.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static string Translate(string key, string defaultText)
        {
            var translation = new TranslateString { Key = key, DefaultText = defaultText };
            // The markup extension is resolved directly with a null service provider.
            return (string)((IMarkupExtension)translation).ProvideValue(null);
        }
    }
}
