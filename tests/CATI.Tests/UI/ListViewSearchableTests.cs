using System.Linq;
using GarmeRia.UI.Common.Components;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// The project pickers filter their list by the search text through IncludeInSearchFunc; an
    /// empty search shows every item again.
    /// </summary>
    public class ListViewSearchableTests
    {
        [Fact]
        public void FilterByKeepsTheItemsTheSearchFunctionAcceptsAndEmptyTextShowsAll()
        {
            Support.TestPlatformServices.Init();
            var list = new ListViewSearchable { IncludeInSearchFunc = (item, text) => ((string)item).Contains(text) };
            list.SetSearchSet(new[] { "Kenya poll", "Nigeria poll", "Kenya census" });

            list.FilterBy("Kenya");
            Assert.Equal(new[] { "Kenya poll", "Kenya census" }, list.ItemsSource.Cast<string>());

            list.SetSearchSet(new[] { "Kenya 2", "Ghana" });
            Assert.Equal(new[] { "Kenya 2" }, list.ItemsSource.Cast<string>());

            list.FilterBy("");
            Assert.Equal(new[] { "Kenya 2", "Ghana" }, list.ItemsSource.Cast<string>());
        }
    }
}
