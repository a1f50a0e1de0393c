using System.Collections;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// A phone number entry with a country code picker before it; SelectedCountryCode is the
    /// index of the chosen code in CountryCodes (-1 for none).
    /// </summary>
    public class EntryPhone : ContentView
    {
        /// <summary>Backs Text.</summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(EntryPhone), null, BindingMode.TwoWay);

        /// <summary>Backs Placeholder.</summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            nameof(Placeholder), typeof(string), typeof(EntryPhone));

        /// <summary>Backs CountryCodes.</summary>
        public static readonly BindableProperty CountryCodesProperty = BindableProperty.Create(
            nameof(CountryCodes), typeof(IList), typeof(EntryPhone));

        /// <summary>Backs SelectedCountryCode.</summary>
        public static readonly BindableProperty SelectedCountryCodeProperty = BindableProperty.Create(
            nameof(SelectedCountryCode), typeof(int), typeof(EntryPhone), -1, BindingMode.TwoWay);

        /// <summary>
        /// Lays out the picker and the entry.
        /// </summary>
        public EntryPhone()
        {
            var picker = new Picker();
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(CountryCodes), source: this));
            picker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(SelectedCountryCode), BindingMode.TwoWay, source: this));
            var entry = new Entry { Keyboard = Keyboard.Telephone };
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.Children.Add(picker, 0, 0);
            grid.Children.Add(entry, 1, 0);
            Content = grid;
        }

        /// <summary>The number typed.</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>Shown while there is no number.</summary>
        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        /// <summary>The country codes to pick from.</summary>
        public IList CountryCodes
        {
            get => (IList)GetValue(CountryCodesProperty);
            set => SetValue(CountryCodesProperty, value);
        }

        /// <summary>The index of the chosen country code.</summary>
        public int SelectedCountryCode
        {
            get => (int)GetValue(SelectedCountryCodeProperty);
            set => SetValue(SelectedCountryCodeProperty, value);
        }
    }
}
