/*
 * Wraps a search entry in a StackLayout and forwards each text change to the TextChangedAction
 * callback.
 */
using System;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public partial class SearchPopUp : StackLayout
    {
        public Action<string> TextChangedAction;

        public SearchPopUp()
        {
            InitializeComponent();

            SearchEntry.TextChanged += SearchEntry_TextChanged;
        }

        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skipped silently while no callback is assigned; sends the entry's current text.
            TextChangedAction?.Invoke(SearchEntry.Text);
        }
    }
}
