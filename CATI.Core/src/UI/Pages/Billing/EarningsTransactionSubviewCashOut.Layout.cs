/*
 * Builds the cash-out detail grid in code: shared styles first, then eleven auto-height rows bound
 * to the binding context.
 */
using CATI.Core.Resources.Fonts;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing {
    public partial class EarningsTransactionSubviewCashOut : Grid {

        void InitializeComponent() {
            var resources = new ResourceDictionary();
            var toLocal = new UtcToLocal();
            var notNullOrEmpty = new IsNotNullOrEmpty();
            Resources = resources;
            resources.Add("ToLocal", toLocal);
            resources.Add("NotNullOrEmpty", notNullOrEmpty);

            var rowTitleLabel = new Style(typeof(Label));
            rowTitleLabel.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            rowTitleLabel.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            rowTitleLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            rowTitleLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            rowTitleLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            rowTitleLabel.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = ProvideFont(new SourceSansProBoldFontPath()) });
            rowTitleLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Application.Current.Resources["PrimaryDarkBlue"] });
            resources.Add("RowTitleLabel", rowTitleLabel);

            var rowDataLabel = new Style(typeof(Label));
            rowDataLabel.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            rowDataLabel.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            rowDataLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            rowDataLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            rowDataLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            rowDataLabel.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = ProvideFont(new SourceSansProFontPath()) });
            rowDataLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Application.Current.Resources["PrimaryDarkBlue"] });
            resources.Add("RowDataLabel", rowDataLabel);

            var transLineItemStyle = new Style(typeof(TransactionLineItem));
            transLineItemStyle.Setters.Add(new Setter { Property = TransactionLineItem.TextColorProperty, Value = Application.Current.Resources["PrimaryDarkBlue"] });
            transLineItemStyle.Setters.Add(new Setter { Property = TransactionLineItem.TitleFontSizeProperty, Value = 16d });
            transLineItemStyle.Setters.Add(new Setter { Property = TransactionLineItem.TitleFontFamilyProperty, Value = ProvideFont(new SourceSansProFontPath()) });
            transLineItemStyle.Setters.Add(new Setter { Property = TransactionLineItem.DataFontSizeProperty, Value = 16d });
            transLineItemStyle.Setters.Add(new Setter { Property = TransactionLineItem.DataFontFamilyProperty, Value = ProvideFont(new SourceSansProFontPath()) });
            resources.Add("TransLineItemStyle", transLineItemStyle);

            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Start;
            ColumnSpacing = 6d;
            RowSpacing = 6d;
            Resources = resources;

            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            for (int row = 0; row < 11; row++)
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var typeTitle = new Label();
            Grid.SetRow(typeTitle, 0);
            Grid.SetColumn(typeTitle, 0);
            typeTitle.Style = rowTitleLabel;
            typeTitle.Text = Translate("earnings.type", "Type:");
            Children.Add(typeTitle);

            var typeData = new Label();
            Grid.SetRow(typeData, 0);
            Grid.SetColumn(typeData, 1);
            typeData.Style = rowDataLabel;
            typeData.Text = Translate("earnings.cash_out", "Cash Out");
            Children.Add(typeData);

            var transactionIdLabel = new Label();
            Grid.SetRow(transactionIdLabel, 1);
            Grid.SetColumn(transactionIdLabel, 0);
            Grid.SetColumnSpan(transactionIdLabel, 2);
            transactionIdLabel.Style = rowTitleLabel;
            var transactionIdText = new FormattedString();
            var transactionIdCaption = new Span { Text = Translate("earnings.transaction_id", "Transaction ID:") };
            transactionIdText.Spans.Add(transactionIdCaption);
            var separator = new Span();
            separator.SetValue(Span.TextProperty, " ");
            transactionIdText.Spans.Add(separator);
            var transactionIdValue = new Span();
            transactionIdValue.FontFamily = ProvideFont(new SourceSansProFontPath());
            transactionIdValue.SetValue(Span.FontSizeProperty, 16d);
            transactionIdValue.SetBinding(Span.TextProperty, new Binding("Item.Id"));
            transactionIdText.Spans.Add(transactionIdValue);
            transactionIdLabel.FormattedText = transactionIdText;
            Children.Add(transactionIdLabel);

            var dateTitle = new Label();
            Grid.SetRow(dateTitle, 2);
            Grid.SetColumn(dateTitle, 0);
            dateTitle.Style = rowTitleLabel;
            dateTitle.Text = Translate("caselog.date", "Date:");
            Children.Add(dateTitle);

            var dateData = new Label();
            Grid.SetRow(dateData, 2);
            Grid.SetColumn(dateData, 1);
            dateData.Style = rowDataLabel;
            dateData.SetBinding(Label.TextProperty, new Binding("Item.CreatedDateTime", converter: toLocal, stringFormat: "{0:yyyy/MM/dd}"));
            Children.Add(dateData);

            var statusTitle = new Label();
            Grid.SetRow(statusTitle, 3);
            Grid.SetColumn(statusTitle, 0);
            statusTitle.Style = rowTitleLabel;
            statusTitle.Text = Translate("common.status", "Status:");
            Children.Add(statusTitle);

            var statusData = new Label();
            Grid.SetRow(statusData, 3);
            Grid.SetColumn(statusData, 1);
            statusData.Style = rowDataLabel;
            statusData.SetBinding(Label.TextProperty, new Binding("State"));
            var pendingTrigger = new DataTrigger(typeof(Label));
            pendingTrigger.Binding = new Binding("Pending");
            pendingTrigger.Value = "True";
            pendingTrigger.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = ProvideFont(new SourceSansProBoldFontPath()) });
            pendingTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Application.Current.Resources["PrimaryRed"] });
            statusData.Triggers.Add(pendingTrigger);
            Children.Add(statusData);

            var modeTitle = new Label();
            Grid.SetRow(modeTitle, 4);
            Grid.SetColumn(modeTitle, 0);
            modeTitle.Style = rowTitleLabel;
            modeTitle.Text = Translate("earnings.trasaction_mode", "Transaction Mode:");
            Children.Add(modeTitle);

            var modeData = new Label();
            Grid.SetRow(modeData, 4);
            Grid.SetColumn(modeData, 1);
            modeData.Style = rowDataLabel;
            modeData.SetBinding(Label.TextProperty, new Binding("PaymentType"));
            Children.Add(modeData);

            var taxesTitle = new Label();
            Grid.SetRow(taxesTitle, 5);
            Grid.SetColumn(taxesTitle, 0);
            taxesTitle.Style = rowTitleLabel;
            taxesTitle.Text = Translate("earnings.taxes", "Taxes:");
            Children.Add(taxesTitle);

            var taxesData = new Label();
            Grid.SetRow(taxesData, 5);
            Grid.SetColumn(taxesData, 1);
            taxesData.Style = rowDataLabel;
            taxesData.SetBinding(Label.TextProperty, new Binding("TaxStatus"));
            Children.Add(taxesData);

            var taxTypesTitle = new Label();
            Grid.SetRow(taxTypesTitle, 6);
            Grid.SetColumn(taxTypesTitle, 0);
            taxTypesTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowTaxes"));
            taxTypesTitle.Style = rowTitleLabel;
            taxTypesTitle.Text = Translate("earnings.tax_types", "Tax Types:");
            Children.Add(taxTypesTitle);

            var taxTypesLayout = new StackLayout();
            Grid.SetRow(taxTypesLayout, 6);
            Grid.SetColumn(taxTypesLayout, 1);
            taxTypesLayout.HorizontalOptions = LayoutOptions.Fill;
            taxTypesLayout.VerticalOptions = LayoutOptions.Start;
            Children.Add(taxTypesLayout);

            var detailsTitle = new Label();
            Grid.SetRow(detailsTitle, 7);
            Grid.SetColumn(detailsTitle, 0);
            Grid.SetColumnSpan(detailsTitle, 2);
            detailsTitle.Style = rowTitleLabel;
            detailsTitle.Text = Translate("settings.support_details", "Details");
            Children.Add(detailsTitle);

            var detailsLayout = new StackLayout();
            Grid.SetColumn(detailsLayout, 0);
            Grid.SetColumnSpan(detailsLayout, 2);
            Grid.SetRow(detailsLayout, 8);
            detailsLayout.Margin = new Thickness(0d);
            detailsLayout.Padding = new Thickness(0d);
            detailsLayout.Spacing = 0d;

            var grossItem = new TransactionLineItem();
            grossItem.Style = transLineItemStyle;
            grossItem.HorizontalOptions = LayoutOptions.Fill;
            grossItem.VerticalOptions = LayoutOptions.Start;
            grossItem.Title = Translate("earnings.transfer_amount_gross", "Transfer Amount (Gross):");
            grossItem.SetBinding(TransactionLineItem.DataProperty, new Binding("TransferGross"));
            grossItem.DataFontFamily = ProvideFont(new SourceSansProBoldFontPath());
            detailsLayout.Children.Add(grossItem);

            var feesLayout = new StackLayout();
            feesLayout.Margin = new Thickness(0d);
            feesLayout.Padding = new Thickness(0d);
            feesLayout.Spacing = 0d;
            feesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("TransactionFees"));
            var feeTemplate = new DataTemplate();
            var feeTemplateLoader = new TransactionFeeItemTemplate {
                root = this,
                parentValues = new object[] { feeTemplate, feesLayout, detailsLayout, this }
            };
            ((Xamarin.Forms.Internals.IDataTemplate)feeTemplate).LoadTemplate = feeTemplateLoader.LoadDataTemplate;
            feesLayout.SetValue(BindableLayout.ItemTemplateProperty, feeTemplate);
            detailsLayout.Children.Add(feesLayout);

            var divider = new ContentView();
            divider.HorizontalOptions = LayoutOptions.Fill;
            divider.VerticalOptions = LayoutOptions.Start;
            divider.HeightRequest = 1d;
            divider.BackgroundColor = (Color)Application.Current.Resources["SecondaryGray"];
            detailsLayout.Children.Add(divider);

            var netItem = new TransactionLineItem();
            netItem.Style = transLineItemStyle;
            netItem.HorizontalOptions = LayoutOptions.Fill;
            netItem.VerticalOptions = LayoutOptions.Start;
            netItem.Title = Translate("earnings.transfer_amount_net", "Transfer Amount (Net):");
            netItem.SetBinding(TransactionLineItem.DataProperty, new Binding("TransferNet"));
            detailsLayout.Children.Add(netItem);
            Children.Add(detailsLayout);

            var commentsTitle = new Label();
            commentsTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("Item.Comments", converter: notNullOrEmpty));
            Grid.SetColumn(commentsTitle, 0);
            Grid.SetColumnSpan(commentsTitle, 2);
            Grid.SetRow(commentsTitle, 9);
            commentsTitle.Style = rowTitleLabel;
            commentsTitle.Text = Translate("caselog.comments", "Comments:");
            Children.Add(commentsTitle);

            var commentsData = new LabelHtmlSimple();
            commentsData.SetBinding(VisualElement.IsVisibleProperty, new Binding("Item.Comments", converter: notNullOrEmpty));
            Grid.SetColumn(commentsData, 0);
            Grid.SetColumnSpan(commentsData, 2);
            Grid.SetRow(commentsData, 10);
            commentsData.Style = rowDataLabel;
            commentsData.SetBinding(Label.TextProperty, new Binding("Item.Comments"));
            Children.Add(commentsData);
        }

        /// <summary>
        /// Runs the translation markup extension with a null service provider, supplying the key
        /// and its fallback text.
        /// </summary>
        static string Translate(string key, string defaultText) {
            return (string)((IMarkupExtension)new TranslateString { Key = key, DefaultText = defaultText }).ProvideValue(null);
        }

        static string ProvideFont(IMarkupExtension fontPath) {
            return (string)fontPath.ProvideValue(null);
        }
    }
}
