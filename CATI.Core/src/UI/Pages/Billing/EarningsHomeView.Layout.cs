/*
 * Builds the earnings home screen in code as a five-row grid: title banner, offline notice,
 * transfer button and balance summary, then the history list and an empty-history panel sharing
 * the last row, each shown by its own binding. Data arrives through bindings on the binding
 * context, and colors and styles come from FindResource.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using GarmeRia.Device.Services;
using GarmeRia.KeyValueStorage;
using GarmeRia.Mobile.Web;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using GarmeRia.UI.PagesWithSubviews.Views;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
	public partial class EarningsHomeView : Grid
	{
		/// <summary>
		/// Set to this view so the info tap can bind to this view's own BindingContext command.
		/// </summary>
		private EarningsHomeView EarningsHome;

		public EarningsHomeView()
		{
			
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
			Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("EarningsHome", this);
			if (StyleId == null)
				StyleId = "EarningsHome";
			EarningsHome = this;

			// Row templates for the earnings list
			var titleHeader = new DataTemplate(LoadTitleHeaderTemplate);
			var sectionHeader = new DataTemplate(LoadSectionHeaderTemplate);
			var dateHeader = new DataTemplate(LoadDateHeaderTemplate);
			var creditItem = new DataTemplate(LoadCreditItemTemplate);
			var cashOutItem = new DataTemplate(LoadCashOutItemTemplate);

			var templateSelector = new EarningsHomeTemplateSelector
			{
				TitleHeader = titleHeader,
				SectionHeader = sectionHeader,
				DateHeader = dateHeader,
				CreditItem = creditItem,
				CashOutItem = cashOutItem
			};

			var templates = new ResourceDictionary();
			templates.Add("TitleHeader", titleHeader);
			templates.Add("SectionHeader", sectionHeader);
			templates.Add("DateHeader", dateHeader);
			templates.Add("CreditItem", creditItem);
			templates.Add("CashOutItem", cashOutItem);
			templates.Add("EarningsTemplateSelector", templateSelector);

			SetBinding(FlowDirectionProperty, new Binding("FlowDirection"));
			Style = (Style)FindResource("MainGrid");

			var isFalse = new IsFalse();
			Resources.Add("IsFalse", isFalse);
			Resources.Add("IsNull", new IsNull());
			Resources.Add("IsNotNullOrEmpty", new IsNotNullOrEmpty());
			Resources.Add("IsNullOrEmpty", new IsNullOrEmpty());
			Resources.Add(templates);

			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			// Title banner
			var banner = new BannerTitle
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				ReloadVisible = true
			};
			Grid.SetRow(banner, 0);
			Grid.SetColumn(banner, 0);
			banner.SetBinding(BannerTitle.ReloadCommandProperty, new Binding("RefreshCommand"));
			banner.SetBinding(BannerTitle.LoadingProperty, new Binding("Reloading"));
			banner.BackgroundColor = (Color)FindResource("TertiaryOrange");
			banner.TitleColor = (Color)FindResource("PrimaryWhite");
			banner.Title = ProvideText(new TranslateString { Key = "earnings.title", DefaultText = "My Earnings" });
			Children.Add(banner);

			// Offline notice
			var noNetworkBanner = new BannerNoNetwork();
			Grid.SetColumn(noNetworkBanner, 0);
			Grid.SetRow(noNetworkBanner, 1);
			noNetworkBanner.SetBinding(IsVisibleProperty, new Binding("HasInternet", converter: isFalse));
			noNetworkBanner.HorizontalOptions = LayoutOptions.Fill;
			noNetworkBanner.VerticalOptions = LayoutOptions.Start;
			noNetworkBanner.SetValue(AtLeastHeightView.AtLeastProperty, 40d);
			noNetworkBanner.SetBinding(BannerNoNetwork.LinkCommandProperty, new Binding("OfflineCommand"));
			Children.Add(noNetworkBanner);

			// Transfer funds button
			var transferButton = new Button
			{
				Margin = new Thickness(20, 15, 20, 5),
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};
			Grid.SetColumn(transferButton, 0);
			Grid.SetRow(transferButton, 2);
			transferButton.BackgroundColor = (Color)FindResource("SecondaryGreen");
			transferButton.TextColor = (Color)FindResource("PrimaryWhite");
			transferButton.Text = ProvideText(new TranslateString { Key = "earnings.transfer_funds", DefaultText = "Transfer Funds" });
			transferButton.SetBinding(Button.CommandProperty, new Binding("TransferFundsCommand"));
			var cannotCashOutTrigger = new DataTrigger(typeof(Button))
			{
				Binding = new Binding("CanCashOut"),
				Value = "False"
			};
			cannotCashOutTrigger.Setters.Add(new Setter
			{
				Property = BackgroundColorProperty,
				Value = FindResource("ButtonDisabledColor")
			});
			transferButton.Triggers.Add(cannotCashOutTrigger);
			Children.Add(transferButton);

			// Balance summary
			var summary = new EarningsSummary
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start
			};
			Grid.SetColumn(summary, 0);
			Grid.SetRow(summary, 3);
			summary.SetBinding(EarningsSummary.TotalBalanceProperty, new Binding("TotalBalance"));
			summary.SetBinding(EarningsSummary.TotalEarningsProperty, new Binding("TotalEarnings"));
			summary.SetValue(EarningsSummary.TotalTaxesIsVisibleProperty, false);
			Children.Add(summary);

			// Earnings history list
			var earningsList = new ListView(ListViewCachingStrategy.RecycleElement);
			Grid.SetColumn(earningsList, 0);
			Grid.SetRow(earningsList, 4);
			earningsList.SetBinding(IsVisibleProperty, new Binding("ListHasValues"));
			earningsList.HorizontalOptions = LayoutOptions.Fill;
			earningsList.VerticalOptions = LayoutOptions.Fill;
			earningsList.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
			earningsList.HasUnevenRows = true;
			earningsList.IsPullToRefreshEnabled = false;
			earningsList.SetBinding(ListView.ItemsSourceProperty, new Binding("ListItems"));
			earningsList.ItemTemplate = templateSelector;
			var infiniteScroll = new InfiniteScrollBehavior();
			infiniteScroll.SetBinding(InfiniteScrollBehavior.IsLoadingMoreProperty, new Binding("IsLoadingMoreItems"));
			earningsList.Behaviors.Add(infiniteScroll);
			Children.Add(earningsList);

			// Empty history notice
			var noItemsLayout = new StackLayout();
			noItemsLayout.SetBinding(IsVisibleProperty, new Binding("ShowNoItems"));
			Grid.SetColumn(noItemsLayout, 0);
			Grid.SetRow(noItemsLayout, 4);
			noItemsLayout.HorizontalOptions = LayoutOptions.Fill;
			noItemsLayout.VerticalOptions = LayoutOptions.Start;
			noItemsLayout.Spacing = 0;
			noItemsLayout.Margin = new Thickness(10, 0, 10, 0);

			var historyHeader = new ContentView
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start
			};
			historyHeader.BackgroundColor = (Color)FindResource("PrimaryWhite");
			historyHeader.Padding = new Thickness(6, 9, 6, 0);

			var historyHeaderGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			historyHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			historyHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var historyTitle = new Label();
			Grid.SetRow(historyTitle, 0);
			Grid.SetColumn(historyTitle, 0);
			historyTitle.Style = (Style)FindResource("TitleLabel");
			historyTitle.Padding = new Thickness(0);
			historyTitle.FontSize = 22;
			historyTitle.Text = "Earnings History";
			historyHeaderGrid.Children.Add(historyTitle);

			var infoButton = new ContentView();
			Grid.SetRow(infoButton, 0);
			Grid.SetColumn(infoButton, 1);
			infoButton.HorizontalOptions = LayoutOptions.Center;
			infoButton.VerticalOptions = LayoutOptions.Center;
			infoButton.Padding = new Thickness(0);
			infoButton.Margin = new Thickness(0);
			var infoTap = new TapGestureRecognizer();
			infoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EarningsInfoCommand", source: EarningsHome));
			infoButton.GestureRecognizers.Add(infoTap);

			var infoIcon = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(0),
				Margin = new Thickness(3),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 26
			};
			infoIcon.FontFamily = ProvideText(new TelriVexUICommonFontPath());
			infoIcon.TextColor = (Color)FindResource("PrimaryGeoPollBlue");
			infoIcon.Text = GarmeRia.UI.Common.Resources.Fonts.Font.QuestionCircle;
			infoButton.Content = infoIcon;
			historyHeaderGrid.Children.Add(infoButton);

			historyHeader.Content = historyHeaderGrid;
			noItemsLayout.Children.Add(historyHeader);

			var noHistoryFrame = new Frame
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(20),
				Padding = new Thickness(10),
				CornerRadius = 15
			};
			noHistoryFrame.BorderColor = (Color)FindResource("PrimaryGray");
			noHistoryFrame.BackgroundColor = (Color)FindResource("PrimaryWhite");

			var noHistoryGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				ColumnSpacing = 10
			};
			noHistoryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			noHistoryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			noHistoryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var logo = new AppLogo();
			Grid.SetColumn(logo, 0);
			Grid.SetRow(logo, 0);
			logo.Margin = new Thickness(10);
			logo.SetValue(AppLogo.SizeProperty, 60d);
			logo.BackgroundColor = (Color)FindResource("PrimaryDarkBlue");
			noHistoryGrid.Children.Add(logo);

			var noHistoryText = new LabelHtmlSimple();
			Grid.SetColumn(noHistoryText, 1);
			Grid.SetRow(noHistoryText, 0);
			noHistoryText.HorizontalOptions = LayoutOptions.Fill;
			noHistoryText.VerticalOptions = LayoutOptions.Center;
			noHistoryText.FontSize = 14;
			noHistoryText.TextColor = (Color)FindResource("PrimaryBlack");
			noHistoryText.Html = ProvideText(new TranslateHtml
			{
				Key = "earnings.no_history_html",
				DefaultText = "There are currently no earnings in your Earnings wallet.<br /><br />Please reach out to support@helpdesk.example if you require any support."
			});
			noHistoryGrid.Children.Add(noHistoryText);

			noHistoryFrame.Content = noHistoryGrid;
			noItemsLayout.Children.Add(noHistoryFrame);
			Children.Add(noItemsLayout);
		}

		// Row loaders for the template selector, each backed by the row template a sibling piece holds.
		private object LoadTitleHeaderTemplate() => CreateTitleItemTemplate().CreateContent();

		private object LoadSectionHeaderTemplate() => new SectionHeaderTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate();

		private object LoadDateHeaderTemplate() => CreateLinkItemTemplate().CreateContent();

		private object LoadCreditItemTemplate() => CreateEarningsItemCell();

		private object FindResource(string key)
		{
			// Local resources are checked before application-wide ones, and a key found in neither
			// returns null.
			if (Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}

		private static string ProvideText(IMarkupExtension extension)
		{
			return (string)extension.ProvideValue(null);
		}
	}
}
