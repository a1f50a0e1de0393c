using Xamarin.Forms;

namespace GarmeRia.UI.Common.Dialogs
{
    /// <summary>
    /// A dialog frame with three parts stacked: Title at the top, Body in the middle and Nav (the
    /// buttons) at the bottom; each part is any view and may be left empty.
    /// </summary>
    public class DialogBox : ContentView
    {
        /// <summary>Backs Title.</summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(View), typeof(DialogBox), propertyChanged: (b, o, n) => ((DialogBox)b).Place((View)o, (View)n, 0));

        /// <summary>Backs Body.</summary>
        public static readonly BindableProperty BodyProperty = BindableProperty.Create(
            nameof(Body), typeof(View), typeof(DialogBox), propertyChanged: (b, o, n) => ((DialogBox)b).Place((View)o, (View)n, 1));

        /// <summary>Backs Nav.</summary>
        public static readonly BindableProperty NavProperty = BindableProperty.Create(
            nameof(Nav), typeof(View), typeof(DialogBox), propertyChanged: (b, o, n) => ((DialogBox)b).Place((View)o, (View)n, 2));

        private readonly Grid _parts;

        /// <summary>
        /// Lays out the three rows.
        /// </summary>
        public DialogBox()
        {
            _parts = new Grid { RowSpacing = 0 };
            _parts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _parts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _parts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Content = new Frame { Padding = 0, HasShadow = true, Content = _parts };
        }

        /// <summary>The top part.</summary>
        public View Title
        {
            get => (View)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>The middle part.</summary>
        public View Body
        {
            get => (View)GetValue(BodyProperty);
            set => SetValue(BodyProperty, value);
        }

        /// <summary>The bottom part, for the buttons.</summary>
        public View Nav
        {
            get => (View)GetValue(NavProperty);
            set => SetValue(NavProperty, value);
        }

        private void Place(View oldView, View newView, int row)
        {
            if (oldView != null)
                _parts.Children.Remove(oldView);
            if (newView != null)
                _parts.Children.Add(newView, 0, row);
        }
    }
}
