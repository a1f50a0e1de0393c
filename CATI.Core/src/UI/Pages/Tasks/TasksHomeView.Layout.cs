/*
 * Builds the tasks home grid in code: title banner, offline banner, search area, then row 3 shared
 * by a no-surveys notice (ActivePollCount 0) and the poll list (above 0), and a user-info footer.
 * Every control binds by property name to the inherited binding context.
 */
using CATI.Core.UI.Components;
using GarmeRia.Core;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Tasks
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TasksHomeView : Grid
  {
    private Grid HomeViewCurrent;

    private void InitializeComponent()
    {
      INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
      NameScope.SetNameScope(this, nameScope);
      nameScope.RegisterName("HomeViewCurrent", this);
      HomeViewCurrent = this;

      this.SetBinding(FlowDirectionProperty, "FlowDirection");
      Style = GetStaticResource<Style>("MainGrid");
      HorizontalOptions = LayoutOptions.FillAndExpand;
      VerticalOptions = LayoutOptions.FillAndExpand;
      ColumnSpacing = 0;
      RowSpacing = 0;

      var isFalse = new IsFalse();
      var greaterThan = new GreaterThan();
      var equal = new Equal();
      Resources.Add("IsFalse", isFalse);
      Resources.Add("GreaterThan", greaterThan);
      Resources.Add("Equal", equal);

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
        VerticalOptions = LayoutOptions.Start
      };
      Grid.SetRow(bannerTitle, 0);
      Grid.SetColumn(bannerTitle, 0);
      bannerTitle.SetValue(BannerTitle.ExclaimVisibleProperty, false);
      bannerTitle.ReloadVisible = true;
      bannerTitle.SetBinding(BannerTitle.ReloadCommandProperty, "RefreshCommand");
      bannerTitle.SetBinding(BannerTitle.LoadingProperty, "Reloading");
      bannerTitle.Title = Translate("survey.title", "My Tasks");
      Children.Add(bannerTitle);

      // Offline banner
      var bannerNoNetwork = new BannerNoNetwork();
      Grid.SetColumn(bannerNoNetwork, 0);
      Grid.SetRow(bannerNoNetwork, 1);
      bannerNoNetwork.SetBinding(IsVisibleProperty, new Binding("HasInternet", converter: isFalse));
      bannerNoNetwork.HorizontalOptions = LayoutOptions.Fill;
      bannerNoNetwork.VerticalOptions = LayoutOptions.Start;
      bannerNoNetwork.SetValue(AtLeastHeightView.AtLeastProperty, 40d);
      bannerNoNetwork.SetBinding(BannerNoNetwork.LinkCommandProperty, "OfflineCommand");
      Children.Add(bannerNoNetwork);

      // Search area
      var searchLayout = new StackLayout();
      Grid.SetColumn(searchLayout, 0);
      Grid.SetRow(searchLayout, 2);
      searchLayout.SetBinding(IsVisibleProperty, new Binding("ActivePollCount", converter: greaterThan, converterParameter: "5"));
      searchLayout.HorizontalOptions = LayoutOptions.Fill;
      searchLayout.VerticalOptions = LayoutOptions.Start;

      var searchEntry = new SearchEntry
      {
        VerticalOptions = LayoutOptions.Start,
        HorizontalOptions = LayoutOptions.Fill,
        HeightRequest = 36,
        Margin = new Thickness(20, 10, 20, 5)
      };
      searchEntry.SetBinding(SearchEntry.TextProperty, "SearchText");
      searchEntry.SetBinding(SearchEntry.TextChangedActionProperty, "OnSearchTextChanged");
      searchLayout.Children.Add(searchEntry);

      var noMatchLabel = new Label
      {
        HorizontalOptions = LayoutOptions.Fill,
        VerticalOptions = LayoutOptions.Start,
        HorizontalTextAlignment = TextAlignment.Center
      };
      noMatchLabel.SetBinding(IsVisibleProperty, new Binding("FilteredCount", converter: equal, converterParameter: "0"));
      noMatchLabel.Margin = new Thickness(20);
      noMatchLabel.FontSize = 26;
      noMatchLabel.Text = Translate("tasks.no_surveys", "No surveys available with that name");
      searchLayout.Children.Add(noMatchLabel);
      Children.Add(searchLayout);

      // No surveys notice
      var noSurveysFrame = new Frame();
      Grid.SetColumn(noSurveysFrame, 0);
      Grid.SetRow(noSurveysFrame, 3);
      noSurveysFrame.SetBinding(IsVisibleProperty, new Binding("ActivePollCount", converter: equal, converterParameter: "0"));
      noSurveysFrame.HorizontalOptions = LayoutOptions.Fill;
      noSurveysFrame.VerticalOptions = LayoutOptions.Start;
      noSurveysFrame.Margin = new Thickness(20);
      noSurveysFrame.Padding = new Thickness(10);
      noSurveysFrame.CornerRadius = 15f;
      noSurveysFrame.BorderColor = GetStaticResource<Color>("PrimaryGray");
      noSurveysFrame.BackgroundColor = GetStaticResource<Color>("PrimaryWhite");

      var noSurveysGrid = new Grid
      {
        HorizontalOptions = LayoutOptions.Fill,
        VerticalOptions = LayoutOptions.Start,
        ColumnSpacing = 10
      };
      noSurveysGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      noSurveysGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
      noSurveysGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

      var appLogo = new AppLogo();
      Grid.SetColumn(appLogo, 0);
      Grid.SetRow(appLogo, 0);
      appLogo.Margin = new Thickness(10);
      appLogo.SetValue(AppLogo.SizeProperty, 60d);
      appLogo.BackgroundColor = GetStaticResource<Color>("PrimaryDarkBlue");
      noSurveysGrid.Children.Add(appLogo);

      var noSurveysLabel = new Label();
      Grid.SetColumn(noSurveysLabel, 1);
      Grid.SetRow(noSurveysLabel, 0);
      noSurveysLabel.HorizontalOptions = LayoutOptions.Fill;
      noSurveysLabel.VerticalOptions = LayoutOptions.Center;
      noSurveysLabel.FontSize = 14;
      noSurveysLabel.TextColor = GetStaticResource<Color>("PrimaryBlack");
      noSurveysLabel.Text = Translate("tasks.error_no_surveys", "There are currently no surveys available for you. Please reach out to your manager or supervisor for support if there should be a survey available for you.");
      noSurveysGrid.Children.Add(noSurveysLabel);

      noSurveysFrame.Content = noSurveysGrid;
      Children.Add(noSurveysFrame);

      // Survey list
      var pollList = new ListView();
      Grid.SetColumn(pollList, 0);
      Grid.SetRow(pollList, 3);
      pollList.SetBinding(IsVisibleProperty, new Binding("ActivePollCount", converter: greaterThan, converterParameter: "0"));
      pollList.HorizontalOptions = LayoutOptions.Fill;
      pollList.VerticalOptions = LayoutOptions.Fill;
      pollList.SetBinding(ListView.ItemsSourceProperty, "FilteredPollList");
      pollList.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
      pollList.IsPullToRefreshEnabled = false;
      pollList.HasUnevenRows = true;
      var templateLoader = new TaskItemTemplate { root = this };
      pollList.ItemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
      Children.Add(pollList);

      // User info footer
      var bannerUserInfo = new BannerUserInfo();
      Grid.SetColumn(bannerUserInfo, 0);
      Grid.SetRow(bannerUserInfo, 4);
      bannerUserInfo.SetValue(AtLeastHeightView.AtLeastProperty, 40d);
      bannerUserInfo.HorizontalOptions = LayoutOptions.Fill;
      bannerUserInfo.VerticalOptions = LayoutOptions.End;
      bannerUserInfo.BackgroundColor = GetStaticResource<Color>("SecondaryLightBlue");
      bannerUserInfo.SetBinding(BannerUserInfo.EmailProperty, "Email");
      bannerUserInfo.SetBinding(BannerUserInfo.ReleaseNameProperty, "AppReleaseString");
      bannerUserInfo.SetBinding(BannerUserInfo.ReleaseNumberProperty, "AppReleaseNumber");
      bannerUserInfo.SetBinding(BannerUserInfo.AppVersionCommandProperty, "AppVersionTappedCommand");
      bannerUserInfo.SetBinding(BannerUserInfo.NoVersionCommandProperty, "NoVersionCommand");
      bannerUserInfo.SetBinding(BannerUserInfo.NotYouCommandProperty, "NotYouCommand");
      Children.Add(bannerUserInfo);
    }

    // Loader for the poll list, backed by the PollCardTemplate row template in TasksHomeView.PollCardTemplate.cs.
    private sealed class TaskItemTemplate
    {
      internal object[] parentValues;
      internal TasksHomeView root;

      /// <summary>
      /// Each list row gets this view as root and parent value.
      /// </summary>
      internal object LoadDataTemplate() => new PollCardTemplate { parentValues = new object[] { root }, root = root }.LoadDataTemplate();
    }

    private static T GetStaticResource<T>(string key)
    {
      return (T)Application.Current.Resources[key];
    }

    private static string Translate(string key, string defaultText)
    {
      var translation = new TranslateString { Key = key, DefaultText = defaultText };
      // The translation is resolved with no service provider.
      return (string)((IMarkupExtension)translation).ProvideValue(null);
    }
  }
}
