/*
 * Builds, in code, a four-row grid: a re-contact title banner, a bar with the bound poll title, an
 * offline banner shown while HasInternet is false, and a list of re-contact interviews filling the
 * remaining height.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using GarmeRia.UI.Common.Resources;
using GarmeRia.UI.Common.Resources.Fonts;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using GarmeRia.Package.Translator;
using CATI.Core.Resources.Fonts;
using GarmeRia.Core;
using CATI.Core.UI.Components;

namespace CATI.Core.UI.Pages.CallBack
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReconnectInterviewsListView : Grid
    {

        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ReconnectInterviewsList", this);
            if (StyleId == null)
            {
                StyleId = "ReconnectInterviewsList";
            }
            ReconnectInterviewsList = this;

            this.SetBinding(FlowDirectionProperty, new Binding("FlowDirection"));
            Style = GetStaticResource("MainGrid") as Style;

            var isFalse = new IsFalse();
            Resources.Add("IsFalse", isFalse);
            Resources.Add("IsNotNull", new IsNotNull());
            Resources.Add("IsNull", new IsNull());

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Title banner
            var titleBanner = new BannerTitle
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ReloadVisible = false
            };
            Grid.SetRow(titleBanner, 0);
            Grid.SetColumn(titleBanner, 0);
            var recontactTitle = new TranslateString { Key = "survey.recontact", DefaultText = "Re-Contact" };
            titleBanner.Title = (string)((IMarkupExtension)recontactTitle).ProvideValue(null);
            Children.Add(titleBanner);

            // Poll title
            var pollTitleContainer = new ContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = (Color)GetStaticResource("PrimaryQuaviVioBlue")
            };
            Grid.SetRow(pollTitleContainer, 1);
            Grid.SetColumn(pollTitleContainer, 0);

            var pollTitleHeight = new AtLeastHeightView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            pollTitleHeight.SetValue(AtLeastHeightView.AtLeastProperty, 40d);

            var pollTitleLabel = new Label
            {
                Margin = new Thickness(10d, 5d),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = (string)((IMarkupExtension)new SourceSansProBoldFontPath()).ProvideValue(null),
                TextColor = (Color)GetStaticResource("PrimaryWhite")
            };
            pollTitleLabel.SetBinding(Label.TextProperty, new Binding("Poll.Title"));

            pollTitleHeight.SetValue(AtLeastHeightView.BodyProperty, pollTitleLabel);
            pollTitleContainer.Content = pollTitleHeight;
            Children.Add(pollTitleContainer);

            // Offline banner
            var noNetworkBanner = new BannerNoNetwork();
            Grid.SetRow(noNetworkBanner, 2);
            Grid.SetColumn(noNetworkBanner, 0);
            noNetworkBanner.SetBinding(IsVisibleProperty, new Binding("HasInternet", converter: isFalse));
            noNetworkBanner.HorizontalOptions = LayoutOptions.Fill;
            noNetworkBanner.VerticalOptions = LayoutOptions.Start;
            noNetworkBanner.SetValue(AtLeastHeightView.AtLeastProperty, 40d);
            noNetworkBanner.SetBinding(BannerNoNetwork.LinkCommandProperty, new Binding("OfflineCommand"));
            Children.Add(noNetworkBanner);

            // Interviews to re-contact
            var reconnectList = new ListView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true
            };
            Grid.SetRow(reconnectList, 3);
            Grid.SetColumn(reconnectList, 0);
            reconnectList.SetBinding(ListView.ItemsSourceProperty, new Binding("ReconnectModels"));
            reconnectList.ItemTemplate = new DataTemplate(CreateReconnectItem);
            Children.Add(reconnectList);
        }

        // Row loader for the list, backed by the ReconnectInterviewTemplate row in a sibling piece.
        private object CreateReconnectItem() => new ReconnectInterviewTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate();

        private object GetStaticResource(string key)
        {
            // Checks this grid's resources before the application's, so a local key hides an
            // application-wide one.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            // A missing key yields null, and callers that cast the result to Color would then
            // throw.
            return null;
        }
    }
}
