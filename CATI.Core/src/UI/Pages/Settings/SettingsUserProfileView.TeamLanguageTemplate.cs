/*
 * Builds the item template for a list of cultures: each item is a grid whose top row shows the
 * bound culture text in a styled box and whose second row is a thin full-width separator. A nested
 * loader class produces one item's content by calling the template factory on its owning view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Settings
{
    public partial class SettingsUserProfileView : Xamarin.Forms.Grid
    {
        private DataTemplate CreateCultureTemplate()
        {
            // The lambda runs once for each item the template is realized for, so every item gets
            // its own fresh grid, box, label and separator.
            return new DataTemplate(() =>
            {
                var container = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    RowSpacing = 2.5,
                    ColumnSpacing = 5d
                };
                // Three equal star columns share the width left after spacing; at 300 units wide,
                // two 5-unit gaps leave 290, so each column gets about 96.7.
                container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Auto rows take the height of their tallest child, so the separator row ends up 1
                // unit tall.
                container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var cultureBox = new Grid
                {
                    Style = (Style)FindStaticResource("QuestionBox")
                };
                Grid.SetRow(cultureBox, 0);
                Grid.SetColumn(cultureBox, 0);
                // Spanning two of the three columns, the box takes about two thirds of the width,
                // e.g. 96.7 + 5 + 96.7 ≈ 198.3 at 300 wide.
                Grid.SetColumnSpan(cultureBox, 2);

                var cultureLabel = new Label
                {
                    Style = (Style)FindStaticResource("QuestionText"),
                    TextColor = (Color)FindStaticResource("PrimaryBlack")
                };
                // The path is resolved against each item's BindingContext, so items must expose a
                // CultureDisplay member for text to appear.
                cultureLabel.SetBinding(Label.TextProperty, "CultureDisplay");
                cultureBox.Children.Add(cultureLabel);
                container.Children.Add(cultureBox);

                var separator = new ContentView
                {
                    HeightRequest = 1d,
                    Margin = new Thickness(0d),
                    BackgroundColor = (Color)FindStaticResource("PrimaryWhite")
                };
                Grid.SetRow(separator, 1);
                Grid.SetColumn(separator, 0);
                // Unlike the culture box, the separator spans all three columns, so it runs the
                // full row width.
                Grid.SetColumnSpan(separator, 3);
                container.Children.Add(separator);

                return container;
            });
        }

        // Loader for the team-languages list the main view binds, backed by CreateCultureTemplate.
        private sealed class TeamLanguageTemplate
        {
            internal object[] parentValues;
            internal SettingsUserProfileView root;

            /// <summary>
            /// root must be assigned before this is called, or the call throws a
            /// NullReferenceException; each call builds a new template and a new content tree.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateCultureTemplate().CreateContent();
        }
    }
}
