// Stand-in for the Xamarin.Forms.Extended.InfiniteScrolling package (not served): the loader
// contract that InfiniteScrollBehavior drives.
using System.Threading.Tasks;

namespace Xamarin.Forms.Extended
{
    /// <summary>
    /// A list source that can fetch its next page.
    /// </summary>
    public interface IInfiniteScrollLoader
    {
        /// <summary>
        /// Whether another page may be fetched.
        /// </summary>
        bool CanLoadMore { get; }

        /// <summary>
        /// Fetches and appends the next page.
        /// </summary>
        Task LoadMoreAsync();
    }
}
