/*
 * Builds the case log home screen in code as a five-row grid: title banner, offline banner,
 * project filter, a shared row for the empty-state frame or the case list, then a user info
 * banner. All bindings resolve by property name against the inherited binding context, and the
 * empty frame and list each toggle on CaseLogCount.
 */
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;
using GarmeRia.Package.Translator;
using Xamarin.Forms.Xaml;
using GarmeRia.UI.Common.Resources.Fonts;
using CATI.Core.Resources.Fonts;
using GarmeRia.UI.Common.ViewModels;
using CATI.Core.UI.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.Extended;

namespace CATI.Core.UI.Pages.CaseLog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaseLogHomeView : Grid
	{
        private Grid HomeViewCurrent;

        public CaseLogHomeView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("HomeViewCurrent", this);
            if (StyleId == null)
            {
                StyleId = "HomeViewCurrent";
            }
            HomeViewCurrent = this;

            this.SetBinding(FlowDirectionProperty, new Binding("FlowDirection"));
            Style = GetStaticResource<Style>("MainGrid");
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            ColumnSpacing = 0;
            RowSpacing = 0;

            var isFalse = new IsFalse();
            var greaterThan = new GreaterThan();
            var equal = new Equal();
            var formatAsLocalString = new FormatAsLocalString();
            Resources.Add("IsFalse", isFalse);
            Resources.Add("GreaterThan", greaterThan);
            Resources.Add("Equal", equal);
            Resources.Add("FormatAsLocalString", formatAsLocalString);

            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Title banner
            var bannerTitle = new BannerTitle
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ReloadVisible = true
            };
            Grid.SetRow(bannerTitle, 0);
            Grid.SetColumn(bannerTitle, 0);
            bannerTitle.SetBinding(BannerTitle.ReloadCommandProperty, new Binding("SyncDataCommand"));
            bannerTitle.SetBinding(BannerTitle.LoadingProperty, new Binding("Reloading"));
            bannerTitle.Title = Translate("caselog.caselog", "Case Log");
            Children.Add(bannerTitle);

            // Offline banner
            var bannerNoNetwork = new BannerNoNetwork();
            Grid.SetColumn(bannerNoNetwork, 0);
            Grid.SetRow(bannerNoNetwork, 1);
            bannerNoNetwork.SetBinding(IsVisibleProperty, new Binding("HasInternet", converter: isFalse));
            bannerNoNetwork.HorizontalOptions = LayoutOptions.Fill;
            bannerNoNetwork.VerticalOptions = LayoutOptions.Start;
            bannerNoNetwork.SetValue(AtLeastHeightView.AtLeastProperty, 40d);
            bannerNoNetwork.SetBinding(BannerNoNetwork.LinkCommandProperty, new Binding("OfflineCommand"));
            Children.Add(bannerNoNetwork);

            // Project filter
            var searchAction = new SearchAction();
            Grid.SetColumn(searchAction, 0);
            Grid.SetRow(searchAction, 2);
            searchAction.SetBinding(IsVisibleProperty, new Binding("CaseLogCount", converter: greaterThan, converterParameter: "0"));
            searchAction.HorizontalOptions = LayoutOptions.Fill;
            searchAction.VerticalOptions = LayoutOptions.Start;
            searchAction.HeightRequest = 36;
            searchAction.Margin = new Thickness(20, 10, 20, 5);
            searchAction.Placeholder = Translate("caselog.filter_project", "Filter Project");
            searchAction.IconFontFamily = (string)((IMarkupExtension)new TelriVexUICommonFontPath()).ProvideValue(null);
            searchAction.SetValue(SearchAction.IconTextProperty, GarmeRia.UI.Common.Resources.Fonts.Font.DownSmall);
            searchAction.SetBinding(SearchAction.TextProperty, new Binding("SelectedProject.PublicName"));
            searchAction.TextColor = GetStaticResource<Color>("PrimaryBlack");
            searchAction.SetBinding(SearchAction.TappedCommandProperty, new Binding("SearchCommand"));
            Children.Add(searchAction);

            // Empty state
            var emptyFrame = new Frame();
            Grid.SetColumn(emptyFrame, 0);
            Grid.SetRow(emptyFrame, 3);
            emptyFrame.SetBinding(IsVisibleProperty, new Binding("CaseLogCount", converter: equal, converterParameter: "0"));
            emptyFrame.HorizontalOptions = LayoutOptions.Fill;
            emptyFrame.VerticalOptions = LayoutOptions.Start;
            emptyFrame.Margin = new Thickness(20);
            emptyFrame.Padding = new Thickness(10);
            emptyFrame.CornerRadius = 15f;
            emptyFrame.BorderColor = GetStaticResource<Color>("PrimaryGray");
            emptyFrame.BackgroundColor = GetStaticResource<Color>("PrimaryWhite");

            var emptyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ColumnSpacing = 10
            };
            emptyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            emptyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            emptyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var appLogo = new AppLogo();
            Grid.SetColumn(appLogo, 0);
            Grid.SetRow(appLogo, 0);
            appLogo.Margin = new Thickness(10);
            appLogo.SetValue(AppLogo.SizeProperty, 60d);
            appLogo.BackgroundColor = GetStaticResource<Color>("PrimaryDarkBlue");
            emptyGrid.Children.Add(appLogo);

            var emptyLabel = new Label();
            Grid.SetColumn(emptyLabel, 1);
            Grid.SetRow(emptyLabel, 0);
            emptyLabel.HorizontalOptions = LayoutOptions.Fill;
            emptyLabel.VerticalOptions = LayoutOptions.Center;
            emptyLabel.FontSize = 14;
            emptyLabel.TextColor = GetStaticResource<Color>("PrimaryBlack");
            emptyLabel.Text = Translate("caselog.no_surveys_completed", "There are currently no surveys completed.");
            emptyGrid.Children.Add(emptyLabel);

            emptyFrame.Content = emptyGrid;
            Children.Add(emptyFrame);

            // Case list
            var caseLogList = new ListView(ListViewCachingStrategy.RecycleElement);
            Grid.SetColumn(caseLogList, 0);
            Grid.SetRow(caseLogList, 3);
            caseLogList.SetBinding(IsVisibleProperty, new Binding("CaseLogCount", converter: greaterThan, converterParameter: "0"));
            caseLogList.HorizontalOptions = LayoutOptions.Fill;
            caseLogList.VerticalOptions = LayoutOptions.Fill;
            caseLogList.SetBinding(ListView.ItemsSourceProperty, new Binding("FilteredCaseLogList"));
            caseLogList.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
            caseLogList.IsPullToRefreshEnabled = false;
            caseLogList.HasUnevenRows = true;

            var infiniteScroll = new InfiniteScrollBehavior();
            infiniteScroll.SetBinding(InfiniteScrollBehavior.IsLoadingMoreProperty, new Binding("IsWorking"));
            caseLogList.Behaviors.Add(infiniteScroll);

            var itemTemplateLoader = new CaseLogItemTemplate();
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { itemTemplate, caseLogList, this };
            itemTemplateLoader.root = this;
            caseLogList.ItemTemplate = itemTemplate;

            var loadingFooter = new Grid
            {
                Padding = new Thickness(6)
            };
            loadingFooter.SetBinding(IsVisibleProperty, new Binding("IsWorking"));
            var hiddenTrigger = new Trigger(typeof(Grid))
            {
                Property = IsVisibleProperty,
                Value = false
            };
            hiddenTrigger.Setters.Add(new Setter { Property = HeightRequestProperty, Value = 0d });
            loadingFooter.Triggers.Add(hiddenTrigger);

            var loadingLabel = new Label
            {
                Text = Translate("dialog.loading", "Loading..."),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            loadingFooter.Children.Add(loadingLabel);
            caseLogList.Footer = loadingFooter;
            Children.Add(caseLogList);

            // User info banner
            var bannerUserInfo = new BannerUserInfo();
            Grid.SetColumn(bannerUserInfo, 0);
            Grid.SetRow(bannerUserInfo, 4);
            bannerUserInfo.SetValue(AtLeastHeightView.AtLeastProperty, 40d);
            bannerUserInfo.HorizontalOptions = LayoutOptions.Fill;
            bannerUserInfo.VerticalOptions = LayoutOptions.End;
            bannerUserInfo.BackgroundColor = GetStaticResource<Color>("SecondaryLightBlue");
            bannerUserInfo.SetBinding(BannerUserInfo.EmailProperty, new Binding("Email"));
            bannerUserInfo.SetBinding(BannerUserInfo.ReleaseNameProperty, new Binding("AppReleaseString"));
            bannerUserInfo.SetBinding(BannerUserInfo.ReleaseNumberProperty, new Binding("AppReleaseNumber"));
            bannerUserInfo.SetBinding(BannerUserInfo.AppVersionCommandProperty, new Binding("AppVersionTappedCommand"));
            bannerUserInfo.SetBinding(BannerUserInfo.NoVersionCommandProperty, new Binding("NoVersionCommand"));
            bannerUserInfo.SetBinding(BannerUserInfo.NotYouCommandProperty, new Binding("NotYouCommand"));
            Children.Add(bannerUserInfo);
        }

        /// <summary>
        /// Looks the key up in the application-wide resources, so it must exist there and hold a T,
        /// or the lookup or cast throws.
        /// </summary>
        private static T GetStaticResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key, string defaultText)
        {
            var translation = new TranslateString
            {
                Key = key,
                DefaultText = defaultText
            };
            // Called with a null service provider, outside any XAML context.
            return (string)((IMarkupExtension)translation).ProvideValue(null);
        }
    }
}
