/*
 * Builds one culture row for the profile settings grid in code, with styles and colours looked up
 * by key. CreateCultureItemTemplate lays out a label box and a thin separator, and FindResource
 * resolves each key from this view, then its ancestors, then the application.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.View.ViewModel;
using GarmeRia.Mobile.Web.Database;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
   
    public partial class SettingsUserProfileView: Grid
    {
        /// <summary>
        /// Loads the XAML markup tied to SettingsUserProfileView into this instance at runtime.
        /// </summary>
        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(SettingsUserProfileView));
        }

        private Grid CreateCultureItemTemplate()
        {
            var container = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 2.5,
                ColumnSpacing = 5
            };
            // Three equal star columns and three auto rows; only rows 0 and 1 get children, so the
            // third row stays empty.
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var cultureBox = new Grid();
            Grid.SetRow(cultureBox, 0);
            Grid.SetColumn(cultureBox, 0);
            // Covers columns 0 and 1, leaving the third column of row 0 empty.
            Grid.SetColumnSpan(cultureBox, 2);
            cultureBox.Style = (Style)FindResource("QuestionBox");

            var cultureLabel = new Label();
            cultureLabel.Style = (Style)FindResource("QuestionText");
            // The text comes from CultureDisplay on the binding context that the label inherits.
            cultureLabel.SetBinding(Label.TextProperty, "CultureDisplay");
            // Colour keys must resolve, because unboxing a null lookup result into the Color
            // struct throws.
            cultureLabel.TextColor = (Color)FindResource("PrimaryBlack");
            cultureBox.Children.Add(cultureLabel);
            container.Children.Add(cultureBox);

            var separator = new ContentView
            {
                HeightRequest = 1,
                Margin = new Thickness(0)
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumn(separator, 0);
            // A bar one unit tall stretching across all three columns.
            Grid.SetColumnSpan(separator, 3);
            separator.BackgroundColor = (Color)FindResource("PrimaryWhite");
            container.Children.Add(separator);

            return container;
        }

        private object FindResource(string key)
        {
            object value;
            // Walks up from this view through its parents, so the nearest dictionary holding the
            // key wins over outer ones.
            for (Element element = this; element != null; element = element.Parent)
            {
                var visualElement = element as VisualElement;
                if (visualElement != null && visualElement.Resources != null && visualElement.Resources.TryGetValue(key, out value))
                    return value;
            }

            // Application resources are checked only after no ancestor matched.
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            // When no dictionary has the key, the Style casts simply produce null styles.
            return null;
        }
    }
}
