// Stand-in for the Xamarin.Forms.Extended.InfiniteScrolling package (not served): a collection
// that appends the pages its OnLoadMore function fetches.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.Extended
{
    /// <summary>
    /// An observable list that grows one page at a time through OnLoadMore, for as long as
    /// OnCanLoadMore allows (always, when it is not set).
    /// </summary>
    public class InfiniteScrollCollection<T> : ObservableCollection<T>, IInfiniteScrollLoader
    {
        /// <summary>
        /// Fetches the next page.
        /// </summary>
        public Func<Task<IEnumerable<T>>> OnLoadMore { get; set; }

        /// <summary>
        /// Says whether another page may be fetched.
        /// </summary>
        public Func<bool> OnCanLoadMore { get; set; }

        /// <summary>
        /// Whether a page is being fetched.
        /// </summary>
        public bool IsLoadingMore { get; private set; }

        /// <summary>
        /// True when OnLoadMore is set, no page is being fetched and OnCanLoadMore allows it.
        /// </summary>
        public bool CanLoadMore => OnLoadMore != null && !IsLoadingMore && (OnCanLoadMore?.Invoke() ?? true);

        /// <summary>
        /// Fetches the next page and appends its items; does nothing when CanLoadMore is false.
        /// </summary>
        public async Task LoadMoreAsync()
        {
            if (!CanLoadMore)
                return;
            IsLoadingMore = true;
            try
            {
                var items = await OnLoadMore();
                if (items != null)
                {
                    foreach (var item in items)
                        Add(item);
                }
            }
            finally
            {
                IsLoadingMore = false;
            }
        }
    }
}
