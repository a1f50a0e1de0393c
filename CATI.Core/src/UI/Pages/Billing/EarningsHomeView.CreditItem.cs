/*
 * Builds, in code, the item template for credit entries in the earnings list. Each item is a
 * tappable card whose grid shows a "Credit" caption, the gross amount, a "(failed)" marker, a
 * description, an info icon and a thin separator. The labels are bound to the item's
 * CurrencyGross, Text and Failed values. Tapping runs ItemSelectedCommand from the binding context
 * of the element named "EarningsHome", with the item as parameter. Colours are looked up through
 * the element tree's resources, and fonts and translated strings come from markup extensions
 * called directly.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing {
	[XamlFilePath("UI\\Pages\\Billing\\EarningsHomeView.xaml")]
	public partial class EarningsHomeView : Grid {
		Grid Shell;
		CollectionView ItemsListView;
		StackLayout NoCampaignsFound;
		Grid Footer;
		global::CATI.Core.Resources.Fonts.SourceSansProFontPath FooterTotalEarningsTitleLabel;
		Label FooterTotalEarningsValueLabel;
		global::CATI.Core.Resources.Fonts.SourceSansProFontPath NoEarningsFoundLabel;
		global::CATI.Core.Resources.Fonts.TelriVexUICommonFontPath NoEarningsFoundLabelIcon;

		DataTemplate CreateEarningsItemTemplate() {
			// The factory runs once per realised cell, so every cell gets its own views, gesture
			// recognizer and triggers.
			return new DataTemplate(CreateEarningsItemCell);
		}

		ViewCell CreateEarningsItemCell() {
			var card = new ContentView {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = GetResource<Color>("PrimaryWhite"),
				Padding = new Thickness(6, 6, 6, 0)
			};
			var tap = new TapGestureRecognizer();
			// The cell's own BindingContext is the list item, so the source is pinned to the named
			// element to reach the page-level command. The name is resolved once, when the cell is
			// built.
			tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemSelectedCommand", source: this.FindByName<object>("EarningsHome")));
			// The "." path passes the bound item itself as the command parameter.
			tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			card.GestureRecognizers.Add(tap);

			var grid = new Grid {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness(5, 0, 10, 0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			// Four columns: a star-sized caption or description, an auto-sized amount, a fixed
			// 90-unit failed marker and an auto-sized icon.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// The third row is 1 unit high and holds only the separator line.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

			var creditLabel = new Label {
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				HorizontalOptions = LayoutOptions.Fill,
				FontFamily = ProvideFontFamily(new global::CATI.Core.Resources.Fonts.SourceSansProFontPath()),
				FontSize = 16,
				TextColor = GetResource<Color>("PrimaryDarkBlue")
			};
			var creditText = new FormattedString();
			creditText.Spans.Add(new Span { Text = Translate("earnings.credit", "Credit") });
			creditLabel.FormattedText = creditText;
			// Greys the caption when the item is marked failed, in step with the amount and the
			// description.
			creditLabel.Triggers.Add(CreateFailedTrigger());
			grid.Children.Add(creditLabel, 0, 0);

			var amountLabel = new Label {
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Style = GetResource<Style>("TitleLabel"),
				FontSize = 16,
				TextColor = GetResource<Color>("PrimaryDarkBlue")
			};
			amountLabel.SetBinding(Label.TextProperty, new Binding("CurrencyGross"));
			amountLabel.Triggers.Add(CreateFailedTrigger());
			grid.Children.Add(amountLabel, 1, 0);

			var failedLabel = new Label {
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				HorizontalOptions = LayoutOptions.Center,
				FontFamily = ProvideFontFamily(new global::CATI.Core.Resources.Fonts.SourceSansProFontPath()),
				FontSize = 16,
				TextColor = GetResource<Color>("PrimaryGray"),
				Text = Translate("common.action_failed", "(failed)")
			};
			failedLabel.SetBinding(IsVisibleProperty, new Binding("Failed"));
			grid.Children.Add(failedLabel, 2, 0);

			var descriptionLabel = new Label {
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 16,
				FontFamily = ProvideFontFamily(new global::CATI.Core.Resources.Fonts.SourceSansProFontPath()),
				TextColor = GetResource<Color>("PrimaryQuaviVioBlue")
			};
			descriptionLabel.SetBinding(Label.TextProperty, new Binding("Text"));
			descriptionLabel.Triggers.Add(CreateFailedTrigger());
			// Columns 0–1 (right edge exclusive) on row 1, so the description sits under both the
			// caption and the amount.
			grid.Children.Add(descriptionLabel, 0, 2, 1, 2);

			var infoIcon = new Label {
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 20,
				FontFamily = ProvideFontFamily(new global::CATI.Core.Resources.Fonts.TelriVexUICommonFontPath()),
				TextColor = GetResource<Color>("PrimaryQuaviVioBlue"),
				Text = global::GarmeRia.UI.Common.Resources.Fonts.Font.InfoCircle
			};
			// Column 3 spanning rows 0–1, which centres the icon beside both text rows.
			grid.Children.Add(infoIcon, 3, 4, 0, 2);

			var separator = new ContentView {
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = GetResource<Color>("PrimaryGray")
			};
			// All four columns on the 1-unit row, drawing a full-width grey rule.
			grid.Children.Add(separator, 0, 4, 2, 3);

			card.Content = grid;
			return new ViewCell { View = card };
		}

		DataTrigger CreateFailedTrigger() {
			// Sets TextColor to PrimaryGray while the bound Failed value matches "True"; otherwise
			// the label keeps its own colour.
			var trigger = new DataTrigger(typeof(Label)) {
				Binding = new Binding("Failed"),
				Value = "True"
			};
			trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource<Color>("PrimaryGray") });
			return trigger;
		}

		T GetResource<T>(string key) {
			// Walks from this view up through its parents and takes the first VisualElement
			// resource dictionary that has the key. The cast throws if the stored value is not a
			// T.
			for (Element element = this; element != null; element = element.Parent) {
				if (element is VisualElement visual && visual.Resources.TryGetValue(key, out var value))
					return (T)value;
			}
			// Application-wide resources are used only when no element in the chain defines the
			// key.
			return (T)Application.Current.Resources[key];
		}

		static string ProvideFontFamily(IMarkupExtension fontPath) {
			// The font-path extension is called with a null service provider, and its result is
			// used as the font family name.
			return (string)fontPath.ProvideValue(null);
		}

		static string Translate(string key, string defaultText) {
			var translation = new global::GarmeRia.Package.Translator.TranslateString {
				Key = key,
				DefaultText = defaultText
			};
			// Looks up the key via the translator extension with a null service provider;
			// defaultText is what the extension is given for a missing translation.
			return (string)((IMarkupExtension)translation).ProvideValue(null);
		}
	}
}
