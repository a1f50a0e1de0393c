/*
 * Draws a bordered search box inside a frame, with the search text or placeholder on the left, an
 * icon on the right, and a tap recognizer covering the whole view. Most visuals reach the child
 * labels and the frame through bindings whose source is the view itself. The text label's content
 * and colour are instead pushed by ShowText on every change of the text, the placeholder or either
 * colour.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// A bordered box that shows the search Text (or the Placeholder while there is none) and an
    /// icon; tapping it runs TappedCommand, which opens the search.
    /// </summary>
    public class SearchAction : ContentView
    {
        /// <summary>Backs Text.</summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(SearchAction), propertyChanged: (b, o, n) => ((SearchAction)b).ShowText());

        /// <summary>Backs Placeholder.</summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            nameof(Placeholder), typeof(string), typeof(SearchAction), propertyChanged: (b, o, n) => ((SearchAction)b).ShowText());

        /// <summary>Backs TextColor.</summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(SearchAction), Color.Default, propertyChanged: (b, o, n) => ((SearchAction)b).ShowText());

        /// <summary>Backs PlaceholderColor.</summary>
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(
            nameof(PlaceholderColor), typeof(Color), typeof(SearchAction), Color.Gray, propertyChanged: (b, o, n) => ((SearchAction)b).ShowText());

        /// <summary>Backs FontSize.</summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize), typeof(double), typeof(SearchAction), 14d);

        /// <summary>Backs BorderColor.</summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor), typeof(Color), typeof(SearchAction), Color.Default);

        /// <summary>Backs IconText.</summary>
        public static readonly BindableProperty IconTextProperty = BindableProperty.Create(
            nameof(IconText), typeof(string), typeof(SearchAction), GarmeRia.UI.Common.Resources.Fonts.Font.Search);

        /// <summary>Backs IconFontFamily.</summary>
        public static readonly BindableProperty IconFontFamilyProperty = BindableProperty.Create(
            nameof(IconFontFamily), typeof(string), typeof(SearchAction));

        /// <summary>Backs TappedCommand.</summary>
        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(
            nameof(TappedCommand), typeof(ICommand), typeof(SearchAction));

        /// <summary>
        /// This is the only child kept as a field, because ShowText sets its text and colour
        /// directly instead of through bindings.
        /// </summary>
        private readonly Label _text;

        /// <summary>
        /// Lays out the box.
        /// </summary>
        public SearchAction()
        {
            _text = new Label { VerticalTextAlignment = TextAlignment.Center };
            // Font size applies to the text label only; the icon keeps the default size of a
            // label.
            _text.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
            var icon = new Label { VerticalTextAlignment = TextAlignment.Center };
            icon.SetBinding(Label.TextProperty, new Binding(nameof(IconText), source: this));
            // IconFontFamily has no default, so IconText is drawn in the label's default font
            // unless a family holding the glyph is given.
            icon.SetBinding(Label.FontFamilyProperty, new Binding(nameof(IconFontFamily), source: this));
            // The icon follows TextColor even while the placeholder shows in PlaceholderColor.
            icon.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            var grid = new Grid();
            // The text takes the remaining width and the icon column sizes to its glyph, which
            // keeps the icon at the right edge.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(_text, 0, 0);
            grid.Children.Add(icon, 1, 0);
            // Padding is 10 at the left and right and 5 at the top and bottom. The frame draws the
            // border, coloured through BorderColor.
            var frame = new Frame { Padding = new Thickness(10, 5), HasShadow = false, Content = grid };
            frame.SetBinding(Frame.BorderColorProperty, new Binding(nameof(BorderColor), source: this));
            Content = frame;
            // The recognizer is added to the view itself, so a tap anywhere on the frame, labels
            // included, runs TappedCommand. The command is bound, so a later change of
            // TappedCommand takes effect without rebuilding.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TappedCommand), source: this));
            GestureRecognizers.Add(tap);
            // Property-changed callbacks run only on changes, not for defaults, so this call
            // applies the starting state once; the label begins in the Gray PlaceholderColor.
            ShowText();
        }

        /// <summary>The search text.</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>Shown while there is no search text.</summary>
        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        /// <summary>The colour of the search text and icon.</summary>
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>The colour of the placeholder.</summary>
        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }

        /// <summary>The size of the text.</summary>
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        /// <summary>The colour of the border.</summary>
        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        /// <summary>The icon glyph.</summary>
        public string IconText
        {
            get => (string)GetValue(IconTextProperty);
            set => SetValue(IconTextProperty, value);
        }

        /// <summary>The icon's font family.</summary>
        public string IconFontFamily
        {
            get => (string)GetValue(IconFontFamilyProperty);
            set => SetValue(IconFontFamilyProperty, value);
        }

        /// <summary>Run when the box is tapped.</summary>
        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        /// <summary>
        /// Reruns through the callbacks on Text, Placeholder, TextColor and PlaceholderColor, so
        /// the label's text and colour change together.
        /// </summary>
        private void ShowText()
        {
            // Null and "" both count as empty and show the placeholder, while a single space
            // counts as text and shows in TextColor.
            var empty = string.IsNullOrEmpty(Text);
            _text.Text = empty ? Placeholder : Text;
            _text.TextColor = empty ? PlaceholderColor : TextColor;
        }
    }
}
