/*
 * Search bar layout that passes its entry's full current text to an optional callback on each
 * edit.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPopUp : StackLayout
    {
        public Action<string> TextChangedAction;
        public SearchPopUp()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates SearchEntry from the XAML.
            SearchEntry.TextChanged += SearchEntry_TextChanged;
        }

        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Does nothing while TextChangedAction is unset.
            TextChangedAction?.Invoke(SearchEntry.Text);
        }
    }
}
