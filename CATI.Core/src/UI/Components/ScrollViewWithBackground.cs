using Xamarin.Forms;

namespace CATI.Core.UI.Components
{
    /// <summary>
    /// Class derived from <c>ScrollView</c> base class with an extra background image
    /// the background image is placed in the second row of the layout, behind the main content,
    /// you must specify Source and Body values
    /// Usage example:
    /// <code>
    /// var customScroll = new ScrollViewWithBackground();
    /// customScroll.Source = new FileImageSource(); // specify the path for the image
    /// customScroll.Body = new Label{ Text="Example" };
    /// Content = customScroll;
    /// </code>
    /// </summary>
    public class ScrollViewWithBackground : ScrollView
    {
        /// <summary>
        /// Sized to its content inside the scroll view, so a long body makes the whole grid, and
        /// the background with it, scroll together.
        /// </summary>
        Grid _grid;
        ContentView _mainView;
        Image _background;

        public ScrollViewWithBackground()
        {
            _grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ColumnDefinitions =
                {
                    // Column with the width equal to 100%
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(30) },
                    
                    // This cell determine background position
                    new RowDefinition { Height = new GridLength(450) },
                    
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // AspectFill fills the whole 450-unit cell and crops any overflow, so the image is
            // never letterboxed.
            _background = new Image
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Aspect = Aspect.AspectFill
            };

            // Row 1 starts below the 30-unit first row, so the image spans from 30 to 480 units
            // below the top of the scrolled content.
            _grid.Children.Add(_background, 0, 1);

            _mainView = new ContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
            
            // The last two indices are exclusive, so this covers column 0 and rows 0 to 2, the
            // full height above, over and below the image. It is added after the background, so it
            // is drawn on top of it.
            _grid.Children.Add(_mainView, 0, 1, 0, 3);

            this.Content = _grid;
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        // Property changed for Source attribute.
        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var me = (ScrollViewWithBackground)bindable;
            var value = (ImageSource)newValue;

            me._background.Source = value;
        }

        public View Body
        {
            get { return (View)GetValue(BodyProperty); }
            set { SetValue(BodyProperty, value); }
        }

        // Property changed for Body attribute.
        private static void OnBodyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast holds because the property change handler is only registered on properties
            // of this class.
            var me = (ScrollViewWithBackground)bindable;
            var value = (View)newValue;
            
            // A null value empties the content view and leaves the background showing alone.
            me._mainView.Content = value;
        }

        // Source and Body both have the binding support
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(
                propertyName: "Source",
                returnType: typeof(ImageSource),
                declaringType: typeof(ScrollViewWithBackground),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnSourceChanged
            );

        /// <summary>
        /// The default is null, so nothing is shown over the image until a value is set or bound.
        /// </summary>
        public static readonly BindableProperty BodyProperty =
            BindableProperty.Create(
                propertyName: "Body",
                returnType: typeof(View),
                declaringType: typeof(ScrollViewWithBackground),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnBodyChanged
            );
        
    }
}
