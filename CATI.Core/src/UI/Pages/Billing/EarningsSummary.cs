/*
 * Shows up to three caption-and-amount rows (earnings, taxes, balance), whose amounts and
 * visibility are bindable properties. Each property's change callback copies the new value into a
 * private label or row, and the getters read only the bindable store. Field initializers build the
 * labels before the constructor body wraps each one in a two-column row and stacks the rows. The
 * amounts arrive as formatted strings, and nothing here parses or formats numbers.
 */
using GarmeRia.Package.Translator;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
    /// <summary>
    /// The earnings figures of the transfer screens: total earnings, taxes due and balance, one
    /// row each, every row shown only while its IsVisible flag is set.
    /// </summary>
    public class EarningsSummary : ContentView
    {
        /// <summary>Backs TotalEarnings.</summary>
        public static readonly BindableProperty TotalEarningsProperty = BindableProperty.Create(
            nameof(TotalEarnings), typeof(string), typeof(EarningsSummary), null,
            propertyChanged: (b, o, n) => ((EarningsSummary)b)._earnings.Text = (string)n);

        /// <summary>Backs TotalEarningsIsVisible.</summary>
        public static readonly BindableProperty TotalEarningsIsVisibleProperty = BindableProperty.Create(
            nameof(TotalEarningsIsVisible), typeof(bool), typeof(EarningsSummary), true,
            propertyChanged: (b, o, n) => ((EarningsSummary)b)._earningsRow.IsVisible = (bool)n);

        /// <summary>Backs TotalTaxes.</summary>
        public static readonly BindableProperty TotalTaxesProperty = BindableProperty.Create(
            nameof(TotalTaxes), typeof(string), typeof(EarningsSummary), null,
            propertyChanged: (b, o, n) => ((EarningsSummary)b)._taxes.Text = (string)n);

        /// <summary>Backs TotalTaxesIsVisible.</summary>
        public static readonly BindableProperty TotalTaxesIsVisibleProperty = BindableProperty.Create(
            nameof(TotalTaxesIsVisible), typeof(bool), typeof(EarningsSummary), true,
            propertyChanged: (b, o, n) => ((EarningsSummary)b)._taxesRow.IsVisible = (bool)n);

        /// <summary>Backs TotalBalance.</summary>
        public static readonly BindableProperty TotalBalanceProperty = BindableProperty.Create(
            nameof(TotalBalance), typeof(string), typeof(EarningsSummary), null,
            propertyChanged: (b, o, n) => ((EarningsSummary)b)._balance.Text = (string)n);

        /// <summary>Backs TotalBalanceIsVisible.</summary>
        public static readonly BindableProperty TotalBalanceIsVisibleProperty = BindableProperty.Create(
            nameof(TotalBalanceIsVisible), typeof(bool), typeof(EarningsSummary), true,
            propertyChanged: (b, o, n) => ((EarningsSummary)b)._balanceRow.IsVisible = (bool)n);

        /// <summary>
        /// Field initializers run before the constructor body, so these labels already exist when
        /// Row places them, and each label sits in exactly one row grid.
        /// </summary>
        private readonly Label _earnings = new Label { HorizontalTextAlignment = TextAlignment.End };
        private readonly Label _taxes = new Label { HorizontalTextAlignment = TextAlignment.End };
        private readonly Label _balance = new Label { HorizontalTextAlignment = TextAlignment.End, FontAttributes = FontAttributes.Bold };
        /// <summary>
        /// The row grids are kept so that the IsVisible callbacks can hide a whole row, caption
        /// included, and not just the amount label.
        /// </summary>
        private readonly View _earningsRow;
        private readonly View _taxesRow;
        private readonly View _balanceRow;

        /// <summary>
        /// Lays out the three rows.
        /// </summary>
        public EarningsSummary()
        {
            // Captions are looked up once here and stored as plain label text, and nothing shown
            // here refreshes them later.
            _earningsRow = Row(Translate.GetTranslation("earnings.total_earnings", "Total Earnings"), _earnings);
            _taxesRow = Row(Translate.GetTranslation("earnings.total_taxes", "Taxes Due"), _taxes);
            _balanceRow = Row(Translate.GetTranslation("earnings.total_balance", "Balance"), _balance);
            // The order of Children fixes the top-to-bottom order. A row whose IsVisible is false
            // takes no space in the StackLayout, so the remaining rows close up, 5 units apart.
            Content = new StackLayout { Spacing = 5, Children = { _earningsRow, _taxesRow, _balanceRow } };
        }

        /// <summary>The total earnings, formatted.</summary>
        public string TotalEarnings
        {
            // Because the value lives in bindable storage, a binding on TotalEarnings reaches the
            // label through the change callback. That callback runs only when the value actually
            // changes, so setting the same string twice does nothing.
            get => (string)GetValue(TotalEarningsProperty);
            set => SetValue(TotalEarningsProperty, value);
        }

        /// <summary>Whether the earnings row shows.</summary>
        public bool TotalEarningsIsVisible
        {
            // Defaults to true, like the row's own IsVisible. The callback runs only on a change,
            // so the row stays visible until false is set.
            get => (bool)GetValue(TotalEarningsIsVisibleProperty);
            set => SetValue(TotalEarningsIsVisibleProperty, value);
        }

        /// <summary>The taxes due, formatted.</summary>
        public string TotalTaxes
        {
            get => (string)GetValue(TotalTaxesProperty);
            set => SetValue(TotalTaxesProperty, value);
        }

        /// <summary>Whether the taxes row shows.</summary>
        public bool TotalTaxesIsVisible
        {
            get => (bool)GetValue(TotalTaxesIsVisibleProperty);
            set => SetValue(TotalTaxesIsVisibleProperty, value);
        }

        /// <summary>The balance, formatted.</summary>
        public string TotalBalance
        {
            get => (string)GetValue(TotalBalanceProperty);
            set => SetValue(TotalBalanceProperty, value);
        }

        /// <summary>Whether the balance row shows.</summary>
        public bool TotalBalanceIsVisible
        {
            get => (bool)GetValue(TotalBalanceIsVisibleProperty);
            set => SetValue(TotalBalanceIsVisibleProperty, value);
        }

        /// <summary>
        /// The star column gives the caption all the width the auto column leaves, and the auto
        /// column is only as wide as the amount text. The amount therefore sits at the right edge,
        /// and End alignment keeps a wrapped amount right-aligned too.
        /// </summary>
        private static View Row(string title, Label value)
        {
            var row = new Grid { ColumnSpacing = 10 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.Children.Add(new Label { Text = title }, 0, 0);
            row.Children.Add(value, 1, 0);
            return row;
        }
    }
}
