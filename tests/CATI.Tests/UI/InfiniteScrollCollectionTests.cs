/*
 * Drives InfiniteScrollCollection with a five-item source paged two at a time, where OnLoadMore
 * skips what the list already holds. Pages of 2, 2 and 1 fill it, and the extra calls must leave
 * it equal to the source. After Clear, a false OnCanLoadMore keeps LoadMoreAsync from adding
 * anything.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Extended;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// The case log list grows page by page through OnLoadMore until OnCanLoadMore says no.
    /// </summary>
    public class InfiniteScrollCollectionTests
    {
        [Fact]
        public async Task LoadsPagesUntilOnCanLoadMoreSaysNo()
        {
            var source = Enumerable.Range(1, 5).ToList();
            var list = new InfiniteScrollCollection<int>();
            list.OnLoadMore = () => Task.FromResult<IEnumerable<int>>(source.Skip(list.Count).Take(2).ToList());
            list.OnCanLoadMore = () => list.Count < source.Count;

            for (var i = 0; i < 5; i++)
                await list.LoadMoreAsync();

            Assert.Equal(source, list);

            list.Clear();
            list.OnCanLoadMore = () => false;
            await list.LoadMoreAsync();
            Assert.Empty(list);
        }
    }
}
