using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// An entry in a border; while HasError is true the border and text take the error colours
    /// and, with ShowErrorWarning, a warning mark shows beside the text.
    /// </summary>
    public class EntryBordered : ContentView
    {
        /// <summary>Backs Text.</summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(EntryBordered), null, BindingMode.TwoWay);

        /// <summary>Backs Placeholder.</summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            nameof(Placeholder), typeof(string), typeof(EntryBordered));

        /// <summary>Backs TextColor.</summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(EntryBordered), Color.Default, propertyChanged: Restyle);

        /// <summary>Backs BorderColor.</summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor), typeof(Color), typeof(EntryBordered), Color.Gray, propertyChanged: Restyle);

        /// <summary>Backs ErrorTextColor.</summary>
        public static readonly BindableProperty ErrorTextColorProperty = BindableProperty.Create(
            nameof(ErrorTextColor), typeof(Color), typeof(EntryBordered), Color.Red, propertyChanged: Restyle);

        /// <summary>Backs ErrorBorderColor.</summary>
        public static readonly BindableProperty ErrorBorderColorProperty = BindableProperty.Create(
            nameof(ErrorBorderColor), typeof(Color), typeof(EntryBordered), Color.Red, propertyChanged: Restyle);

        /// <summary>Backs HasError.</summary>
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(
            nameof(HasError), typeof(bool), typeof(EntryBordered), false, propertyChanged: Restyle);

        /// <summary>Backs ShowErrorWarning.</summary>
        public static readonly BindableProperty ShowErrorWarningProperty = BindableProperty.Create(
            nameof(ShowErrorWarning), typeof(bool), typeof(EntryBordered), false, propertyChanged: Restyle);

        /// <summary>The entry inside the border.</summary>
        protected readonly Entry Entry;

        /// <summary>The border.</summary>
        protected readonly Frame Border;

        private readonly Label _warning;

        /// <summary>
        /// Lays out the entry in its border.
        /// </summary>
        public EntryBordered()
        {
            Entry = new Entry { HorizontalOptions = LayoutOptions.Fill };
            Entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            Entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
            _warning = new Label { Text = "!", FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(Entry, 0, 0);
            grid.Children.Add(_warning, 1, 0);
            Border = new Frame { Padding = new Thickness(5, 0), HasShadow = false, Content = grid };
            Content = Border;
            Restyle(this, null, null);
        }

        /// <summary>The text typed.</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>Shown while there is no text.</summary>
        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        /// <summary>The colour of the text without an error.</summary>
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>The colour of the border without an error.</summary>
        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        /// <summary>The colour of the text and warning with an error.</summary>
        public Color ErrorTextColor
        {
            get => (Color)GetValue(ErrorTextColorProperty);
            set => SetValue(ErrorTextColorProperty, value);
        }

        /// <summary>The colour of the border with an error.</summary>
        public Color ErrorBorderColor
        {
            get => (Color)GetValue(ErrorBorderColorProperty);
            set => SetValue(ErrorBorderColorProperty, value);
        }

        /// <summary>Whether the text is in error.</summary>
        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        /// <summary>Whether an error also shows the warning mark.</summary>
        public bool ShowErrorWarning
        {
            get => (bool)GetValue(ShowErrorWarningProperty);
            set => SetValue(ShowErrorWarningProperty, value);
        }

        private static void Restyle(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (EntryBordered)bindable;
            view.Entry.TextColor = view.HasError ? view.ErrorTextColor : view.TextColor;
            view.Border.BorderColor = view.HasError ? view.ErrorBorderColor : view.BorderColor;
            view._warning.TextColor = view.ErrorTextColor;
            view._warning.IsVisible = view.HasError && view.ShowErrorWarning;
        }
    }
}
