using Xamarin.Forms;

namespace CATI.Core.UI.Components
{
    /// <summary>
    /// The app's logo (the launcher icon) in a square of Size on its background colour.
    /// </summary>
    public class AppLogo : ContentView
    {
        /// <summary>Backs Size.</summary>
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(
            nameof(Size), typeof(double), typeof(AppLogo), 60d,
            propertyChanged: (b, o, n) => ((AppLogo)b).Resize((double)n));

        /// <summary>
        /// Shows the icon at the default size.
        /// </summary>
        public AppLogo()
        {
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
            Content = new Image { Source = "icon", Aspect = Aspect.AspectFit };
            Resize(Size);
        }

        /// <summary>The width and height of the logo.</summary>
        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        private void Resize(double size)
        {
            WidthRequest = size;
            HeightRequest = size;
        }
    }
}
