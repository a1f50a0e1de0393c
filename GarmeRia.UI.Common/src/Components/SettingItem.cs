/*
 * Builds a settings row once in the constructor. The grid's first row holds an icon, the wrapping
 * text and a forward arrow, and its second row is a thin line across all three columns. Every
 * colour, the texts and the column spacing reach their child views through bindings whose source
 * is the row itself, so later changes show without more code.
 */
using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// A settings row: an icon, the text and a forward arrow, over a bottom border; taps come
    /// through the row's own GestureRecognizers.
    /// </summary>
    public class SettingItem : ContentView
    {
        /// <summary>Backs Text.</summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(SettingItem));

        /// <summary>Backs TextColor.</summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(SettingItem), Color.Default);

        /// <summary>Backs IconText.</summary>
        public static readonly BindableProperty IconTextProperty = BindableProperty.Create(
            nameof(IconText), typeof(string), typeof(SettingItem));

        /// <summary>Backs IconColor.</summary>
        public static readonly BindableProperty IconColorProperty = BindableProperty.Create(
            nameof(IconColor), typeof(Color), typeof(SettingItem), Color.Default);

        /// <summary>Backs IconSpacing.</summary>
        public static readonly BindableProperty IconSpacingProperty = BindableProperty.Create(
            nameof(IconSpacing), typeof(double), typeof(SettingItem), 10d);

        /// <summary>Backs NextColor.</summary>
        public static readonly BindableProperty NextColorProperty = BindableProperty.Create(
            nameof(NextColor), typeof(Color), typeof(SettingItem), Color.Default);

        /// <summary>Backs BorderColor.</summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor), typeof(Color), typeof(SettingItem), Color.LightGray);

        /// <summary>
        /// Lays out the row.
        /// </summary>
        public SettingItem()
        {
            // Unlike in a font-icon box, no font family is set on this label, so IconText uses
            // whatever font the label otherwise gets.
            var icon = new Label { VerticalTextAlignment = TextAlignment.Center };
            icon.SetBinding(Label.TextProperty, new Binding(nameof(IconText), source: this));
            icon.SetBinding(Label.TextColorProperty, new Binding(nameof(IconColor), source: this));
            // Word wrapping lets long text grow the row's height in the star column while the icon
            // and arrow keep their widths.
            var text = new Label { VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
            text.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            text.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            // The arrow glyph is fixed; only its colour is bindable.
            var next = new Label { Text = GarmeRia.UI.Common.Resources.Fonts.Font.ForwardIcon, VerticalTextAlignment = TextAlignment.Center };
            next.SetBinding(Label.TextColorProperty, new Binding(nameof(NextColor), source: this));
            // This is a one-unit high line whose colour comes from BorderColor, which is light
            // gray unless set.
            var border = new BoxView { HeightRequest = 1 };
            border.SetBinding(BoxView.ColorProperty, new Binding(nameof(BorderColor), source: this));

            // The padding of 10 on every side insets the line too, so it stops 10 short of the
            // left and right edges and sits 10 above the bottom. RowSpacing 0 puts the line right
            // under the content row.
            var grid = new Grid { Padding = new Thickness(10), RowSpacing = 0 };
            // Column spacing applies between all three columns, so IconSpacing also separates the
            // text from the arrow.
            grid.SetBinding(Grid.ColumnSpacingProperty, new Binding(nameof(IconSpacing), source: this));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The columns are auto, star and auto: the icon and arrow size to their glyphs and the
            // text takes the rest.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Both rows size to their content, so the row's height is the tallest label plus the
            // line and the padding.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(icon, 0, 0);
            grid.Children.Add(text, 1, 0);
            grid.Children.Add(next, 2, 0);
            // Left 0, right 3, top 1, bottom 2: the line spans all three columns in the second
            // row.
            grid.Children.Add(border, 0, 3, 1, 2);
            Content = grid;
        }

        /// <summary>The row's text.</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>The colour of the text.</summary>
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>The icon glyph shown before the text.</summary>
        public string IconText
        {
            get => (string)GetValue(IconTextProperty);
            set => SetValue(IconTextProperty, value);
        }

        /// <summary>The colour of the icon.</summary>
        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        /// <summary>The space between the icon, the text and the arrow.</summary>
        public double IconSpacing
        {
            get => (double)GetValue(IconSpacingProperty);
            set => SetValue(IconSpacingProperty, value);
        }

        /// <summary>The colour of the forward arrow.</summary>
        public Color NextColor
        {
            get => (Color)GetValue(NextColorProperty);
            set => SetValue(NextColorProperty, value);
        }

        /// <summary>The colour of the bottom border.</summary>
        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }
}
