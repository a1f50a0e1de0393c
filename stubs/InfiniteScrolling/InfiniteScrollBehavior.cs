// Stand-in for the Xamarin.Forms.Extended.InfiniteScrolling package (not served): a ListView
// behaviour that loads the next page when the last item appears.
using System.Collections;

namespace Xamarin.Forms.Extended
{
    /// <summary>
    /// When the list's last item appears and its ItemsSource is an IInfiniteScrollLoader that can
    /// load more, loads the next page; IsLoadingMore is true meanwhile.
    /// </summary>
    public class InfiniteScrollBehavior : Behavior<ListView>
    {
        /// <summary>
        /// Backs IsLoadingMore; written by the behaviour, so bindings read it.
        /// </summary>
        public static readonly BindableProperty IsLoadingMoreProperty = BindableProperty.Create(
            nameof(IsLoadingMore), typeof(bool), typeof(InfiniteScrollBehavior), false, BindingMode.OneWayToSource);

        private ListView _listView;

        /// <summary>
        /// Whether a page is being loaded.
        /// </summary>
        public bool IsLoadingMore
        {
            get => (bool)GetValue(IsLoadingMoreProperty);
            private set => SetValue(IsLoadingMoreProperty, value);
        }

        /// <summary>
        /// Follows the list's binding context and watches its items appear.
        /// </summary>
        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            _listView = bindable;
            SetBinding(BindingContextProperty, new Binding(nameof(BindingContext), source: bindable));
            bindable.ItemAppearing += OnItemAppearing;
        }

        /// <summary>
        /// Stops watching the list.
        /// </summary>
        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemAppearing -= OnItemAppearing;
            RemoveBinding(BindingContextProperty);
            _listView = null;
            base.OnDetachingFrom(bindable);
        }

        private async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (!(_listView?.ItemsSource is IList items) || items.Count == 0)
                return;
            if (!Equals(items[items.Count - 1], e.Item))
                return;
            if (!(items is IInfiniteScrollLoader loader) || !loader.CanLoadMore)
                return;
            IsLoadingMore = true;
            try
            {
                await loader.LoadMoreAsync();
            }
            finally
            {
                IsLoadingMore = false;
            }
        }
    }
}
