using System;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// An entry for search text that runs TextChangedAction on every change.
    /// </summary>
    public class SearchEntry : Entry
    {
        /// <summary>
        /// Backs TextChangedAction.
        /// </summary>
        public static readonly BindableProperty TextChangedActionProperty = BindableProperty.Create(
            nameof(TextChangedAction), typeof(Action<object, TextChangedEventArgs>), typeof(SearchEntry));

        /// <summary>
        /// Hooks the text changes.
        /// </summary>
        public SearchEntry()
        {
            TextChanged += (sender, args) => TextChangedAction?.Invoke(sender, args);
        }

        /// <summary>
        /// Run with the entry and the change each time the text changes.
        /// </summary>
        public Action<object, TextChangedEventArgs> TextChangedAction
        {
            get => (Action<object, TextChangedEventArgs>)GetValue(TextChangedActionProperty);
            set => SetValue(TextChangedActionProperty, value);
        }
    }
}
