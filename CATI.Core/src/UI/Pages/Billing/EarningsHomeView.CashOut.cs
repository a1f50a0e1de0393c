/*
 * Builds in code the list cell for one cash-out row: a white card holding a grid of four columns
 * and three rows, with gross and net titles and amounts, a failed marker, an info icon and a thin
 * separator. The amounts and the marker's visibility are bound to the row item's CurrencyGross,
 * CurrencyNet and Failed. A tap is bound to the ItemSelectedCommand on the BindingContext of the
 * element named EarningsHome, and the row item is passed as the command parameter. CashOutLabel
 * supplies the shared setup for the titles and the net amount.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
    public partial class EarningsHomeView : Grid
    {
        /// <summary>
        /// The cash-out row of the earnings list, built in code from the row of
        /// EarningsHomeView.xaml: gross and net amounts, the failed marker and the info icon; a tap
        /// runs the page's ItemSelectedCommand with the row's item.
        /// </summary>
        private object LoadCashOutItemTemplate()
        {
            // The card has no bottom padding, so the separator in the grid's last row sits on the
            // card's lower edge.
            var card = new ContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = GetResource<Color>("PrimaryWhite"),
                Padding = new Thickness(6, 6, 6, 0)
            };
            var tap = new TapGestureRecognizer();
            // The source is the element named EarningsHome, not the cell, so the path reaches
            // through that element's BindingContext to the page view model's command rather than
            // looking on the row item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemSelectedCommand", source: this.FindByName<object>("EarningsHome")));
            // The path "." passes the whole row item, which ItemSelectedCommand casts to
            // EarningsItem; any other object arrives as null and is ignored.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            card.GestureRecognizers.Add(tap);

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(5, 0, 10, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // Column 0 stretches for the titles, column 1 fits the amounts, column 2 is fixed at
            // 90 so the amounts do not shift as the failed marker shows or hides, and column 3
            // fits the icon.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Row 2 is one unit high and holds only the separator line.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var grossTitle = CashOutLabel(GetResource<Color>("PrimaryDarkBlue"));
            grossTitle.Text = Translate("earnings.cash_out_gross", "Cash Out (Gross)");
            grid.Children.Add(grossTitle, 0, 0);

            // The gross amount is styled apart from CashOutLabel: centred, TitleLabel style and
            // red text, but it still gets its own failed trigger.
            var grossValue = new Label
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = GetResource<Style>("TitleLabel"),
                FontSize = 16,
                TextColor = GetResource<Color>("PrimaryRed")
            };
            grossValue.SetBinding(Label.TextProperty, new Binding("CurrencyGross"));
            grossValue.Triggers.Add(CreateFailedTrigger());
            grid.Children.Add(grossValue, 1, 0);

            var netTitle = CashOutLabel(GetResource<Color>("PrimaryDarkBlue"));
            netTitle.Text = Translate("earnings.cash_out_net", "Cash Out (Net)");
            grid.Children.Add(netTitle, 0, 1);

            var netValue = CashOutLabel(GetResource<Color>("PrimaryDarkBlue"));
            netValue.SetBinding(Label.TextProperty, new Binding("CurrencyNet"));
            grid.Children.Add(netValue, 1, 1);

            var failedLabel = new Label
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = ProvideFontFamily(new global::CATI.Core.Resources.Fonts.SourceSansProFontPath()),
                FontSize = 16,
                TextColor = GetResource<Color>("PrimaryGray"),
                Text = Translate("common.action_failed", "(failed)")
            };
            // The marker is visible only while the item's Failed is true.
            failedLabel.SetBinding(IsVisibleProperty, new Binding("Failed"));
            grid.Children.Add(failedLabel, 2, 0);

            var infoIcon = new Label
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                FontFamily = ProvideFontFamily(new global::CATI.Core.Resources.Fonts.TelriVexUICommonFontPath()),
                TextColor = GetResource<Color>("PrimaryGeoPollBlue"),
                Text = global::GarmeRia.UI.Common.Resources.Fonts.Font.InfoCircle
            };
            // Right and bottom are exclusive here, so the icon takes column 3 across rows 0 and 1.
            grid.Children.Add(infoIcon, 3, 4, 0, 2);

            var separator = new ContentView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = GetResource<Color>("PrimaryGray")
            };
            // The separator spans columns 0 to 3 in row 2, which draws a full-width line one unit
            // high.
            grid.Children.Add(separator, 0, 4, 2, 3);

            card.Content = grid;
            // The card is wrapped in a ViewCell, the cell type a list template yields.
            return new ViewCell { View = card };
        }

        /// <summary>
        /// A 16-point label of the row that turns grey when the cash-out failed.
        /// </summary>
        private Label CashOutLabel(Color textColor)
        {
            var label = new Label
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill,
                FontFamily = ProvideFontFamily(new global::CATI.Core.Resources.Fonts.SourceSansProFontPath()),
                FontSize = 16,
                TextColor = textColor
            };
            // CreateFailedTrigger is called once per label, so no trigger object is attached to
            // two labels.
            label.Triggers.Add(CreateFailedTrigger());
            return label;
        }
    }
}
