/*
 * Builds, in code, the list section header cell for the earnings page: a white padded ContentView
 * holding a two-column grid with a title and a question-circle glyph. The title shows the item's
 * Text, and tapping the glyph runs EarningsInfoCommand from the binding context of the element
 * named EarningsHome. Resources are looked up in parentValues first and then in application
 * resources. Named elements are looked up in the parents' name scopes. Set parentValues before
 * calling LoadDataTemplate, or only application resources are found.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CATI.Core.UI.Pages.Billing
{
	public partial class EarningsHomeView : Grid
	{
		private sealed partial class SectionHeaderTemplate
		{
			/// <summary>
			/// The list is searched in order for both resources and name scopes. When it is null,
			/// lookups skip straight to application resources or return null.
			/// </summary>
			internal object[] parentValues;
			internal EarningsHomeView root;

			internal object LoadDataTemplate()
			{
				var viewCell = new ViewCell();
				NameScope.SetNameScope(viewCell, new NameScope());

				var nodes = new ContentView();
				nodes.HorizontalOptions = LayoutOptions.Fill;
				nodes.VerticalOptions = LayoutOptions.Start;
				nodes.BackgroundColor = (Color)FindResource("PrimaryWhite");
				nodes.Padding = new Thickness(6, 9, 6, 0);

				var grid = new Grid();
				grid.HorizontalOptions = LayoutOptions.Fill;
				grid.VerticalOptions = LayoutOptions.Fill;
				grid.RowSpacing = 0;
				grid.ColumnSpacing = 0;
				// The Auto column takes the title's width, and the Star column takes the rest, so
				// the glyph centres in the leftover space.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var earningsHomeTitle = new Label();
				Grid.SetRow(earningsHomeTitle, 0);
				Grid.SetColumn(earningsHomeTitle, 0);
				earningsHomeTitle.Style = (Style)FindResource("TitleLabel");
				earningsHomeTitle.Padding = new Thickness(0);
				earningsHomeTitle.FontSize = 22;
				// The binding has no source, so Text is read from the cell's own binding context.
				earningsHomeTitle.SetBinding(Label.TextProperty, new Binding("Text"));
				grid.Children.Add(earningsHomeTitle);

				var redCircleHolder = new ContentView();
				Grid.SetRow(redCircleHolder, 0);
				Grid.SetColumn(redCircleHolder, 1);
				redCircleHolder.HorizontalOptions = LayoutOptions.Center;
				redCircleHolder.VerticalOptions = LayoutOptions.Center;
				redCircleHolder.Padding = new Thickness(0);
				redCircleHolder.Margin = new Thickness(0);

				var infoTap = new TapGestureRecognizer();
				// The command source is found once, when the template loads, through the parents'
				// name scopes rather than the cell's context.
				infoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EarningsInfoCommand", source: FindByName("EarningsHome")));
				redCircleHolder.GestureRecognizers.Add(infoTap);

				var redCircleLabel = new Label();
				redCircleLabel.HorizontalOptions = LayoutOptions.Center;
				redCircleLabel.VerticalOptions = LayoutOptions.Center;
				redCircleLabel.Padding = new Thickness(0);
				redCircleLabel.Margin = new Thickness(3);
				redCircleLabel.HorizontalTextAlignment = TextAlignment.Center;
				redCircleLabel.VerticalTextAlignment = TextAlignment.Center;
				redCircleLabel.FontSize = 26;
				redCircleLabel.FontFamily = (string)new global::CATI.Core.Resources.Fonts.TelriVexUICommonFontPath().ProvideValue(null);
				redCircleLabel.TextColor = (Color)FindResource("PrimaryQuaviVioBlue");
				redCircleLabel.Text = global::GarmeRia.UI.Common.Resources.Fonts.Font.QuestionCircle;

				redCircleHolder.Content = redCircleLabel;
				grid.Children.Add(redCircleHolder);
				nodes.Content = grid;
				viewCell.View = nodes;
				return viewCell;
			}

			private object FindResource(string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						// Parents are searched in list order, so the first element holding the
						// key wins.
						if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
							return value;
					}
				}
				// Application resources are consulted only after every parent misses.
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				// A missing key throws, so the casts at the call sites never receive null from
				// here.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}

			private object FindByName(string name)
			{
				if (parentValues == null)
					return null;
				foreach (var parent in parentValues)
				{
					if (parent is BindableObject bindable)
					{
						// Parents with no name scope are skipped through ?., and the first match
						// wins.
						var found = NameScope.GetNameScope(bindable)?.FindByName(name);
						if (found != null)
							return found;
					}
				}
				return null;
			}
		}
	}
}
