using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// A list of a search set that FilterBy narrows to the items IncludeInSearchFunc accepts for
    /// the search text; an empty text, or no function, shows the whole set.
    /// </summary>
    public class ListViewSearchable : ListView
    {
        private IEnumerable _searchSet;
        private string _searchText;

        /// <summary>
        /// Says whether an item matches the search text.
        /// </summary>
        public Func<object, string, bool> IncludeInSearchFunc { get; set; }

        /// <summary>
        /// Sets the items to search and shows them filtered by the current search text.
        /// </summary>
        public void SetSearchSet(IEnumerable searchSet)
        {
            _searchSet = searchSet;
            FilterBy(_searchText);
        }

        /// <summary>
        /// Shows the items of the search set that match the text.
        /// </summary>
        public void FilterBy(string searchText)
        {
            _searchText = searchText;
            if (_searchSet == null || string.IsNullOrEmpty(searchText) || IncludeInSearchFunc == null)
                ItemsSource = _searchSet;
            else
                ItemsSource = _searchSet.Cast<object>().Where(item => IncludeInSearchFunc(item, searchText)).ToList();
        }
    }
}
