/*
 * Shows one caption on the left and one value on the right, exposing the text, a shared colour and
 * each side's font as bindable properties that a Style or binding can set. Each property's change
 * callback writes the new value into one of the two private labels, except TextColor, which goes
 * to both, and the getters read only the bindable store. The cash-out fee rows use this control by
 * applying a line-item style and binding Title and Data to a line-item model.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
    /// <summary>
    /// One caption and value row of a transaction's detail panel: the title on the left, the data
    /// on the right, each with its own font.
    /// </summary>
    public class TransactionLineItem : ContentView
    {
        /// <summary>Backs Title.</summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(string), typeof(TransactionLineItem), null,
            propertyChanged: (b, o, n) => ((TransactionLineItem)b)._title.Text = (string)n);

        /// <summary>Backs Data.</summary>
        public static readonly BindableProperty DataProperty = BindableProperty.Create(
            nameof(Data), typeof(string), typeof(TransactionLineItem), null,
            propertyChanged: (b, o, n) => ((TransactionLineItem)b)._data.Text = (string)n);

        /// <summary>Backs TextColor.</summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(TransactionLineItem), Color.Default,
            propertyChanged: (b, o, n) =>
            {
                // One colour goes to both labels, so this property can't give the caption and the
                // value different colours. Until TextColor moves off Color.Default, the callback
                // never runs and the labels keep their own colour.
                var item = (TransactionLineItem)b;
                item._title.TextColor = (Color)n;
                item._data.TextColor = (Color)n;
            });

        /// <summary>Backs TitleFontSize.</summary>
        public static readonly BindableProperty TitleFontSizeProperty = BindableProperty.Create(
            nameof(TitleFontSize), typeof(double), typeof(TransactionLineItem), -1d,
            propertyChanged: (b, o, n) => ((TransactionLineItem)b)._title.FontSize = (double)n);

        /// <summary>Backs TitleFontFamily.</summary>
        public static readonly BindableProperty TitleFontFamilyProperty = BindableProperty.Create(
            nameof(TitleFontFamily), typeof(string), typeof(TransactionLineItem), null,
            propertyChanged: (b, o, n) => ((TransactionLineItem)b)._title.FontFamily = (string)n);

        /// <summary>Backs DataFontSize.</summary>
        public static readonly BindableProperty DataFontSizeProperty = BindableProperty.Create(
            nameof(DataFontSize), typeof(double), typeof(TransactionLineItem), -1d,
            propertyChanged: (b, o, n) => ((TransactionLineItem)b)._data.FontSize = (double)n);

        /// <summary>Backs DataFontFamily.</summary>
        public static readonly BindableProperty DataFontFamilyProperty = BindableProperty.Create(
            nameof(DataFontFamily), typeof(string), typeof(TransactionLineItem), null,
            propertyChanged: (b, o, n) => ((TransactionLineItem)b)._data.FontFamily = (string)n);

        /// <summary>
        /// The caption starts at the left. The value is pushed right both as a view and as text, so
        /// a value that wraps still lines up with the right edge.
        /// </summary>
        private readonly Label _title = new Label { HorizontalOptions = LayoutOptions.Start };
        private readonly Label _data = new Label { HorizontalOptions = LayoutOptions.End, HorizontalTextAlignment = TextAlignment.End };

        /// <summary>
        /// Lays the caption and the value out side by side.
        /// </summary>
        public TransactionLineItem()
        {
            // The star column gets whatever width the auto-sized value column leaves, so a long
            // value narrows the caption, which may then wrap.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
            };
            grid.Children.Add(_title, 0, 0);
            grid.Children.Add(_data, 1, 0);
            Content = grid;
        }

        /// <summary>The caption.</summary>
        public string Title
        {
            // Bound to the model's Title in the fee rows; the callback copies the string into the
            // caption label, and null leaves it empty.
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>The value shown beside the caption.</summary>
        public string Data
        {
            get => (string)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        /// <summary>The colour of both texts.</summary>
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>The caption's font size.</summary>
        public double TitleFontSize
        {
            // This returns the stored value, not the label's size. With the default of -1 the
            // label keeps its own size, because the callback runs only when a different value is
            // set.
            get => (double)GetValue(TitleFontSizeProperty);
            set => SetValue(TitleFontSizeProperty, value);
        }

        /// <summary>The caption's font.</summary>
        public string TitleFontFamily
        {
            get => (string)GetValue(TitleFontFamilyProperty);
            set => SetValue(TitleFontFamilyProperty, value);
        }

        /// <summary>The value's font size.</summary>
        public double DataFontSize
        {
            get => (double)GetValue(DataFontSizeProperty);
            set => SetValue(DataFontSizeProperty, value);
        }

        /// <summary>The value's font.</summary>
        public string DataFontFamily
        {
            get => (string)GetValue(DataFontFamilyProperty);
            set => SetValue(DataFontFamilyProperty, value);
        }
    }
}
