// Stand-in for Xamarin.CommunityToolkit.Markup.GridRowsColumns (named by a static using only).
namespace Xamarin.CommunityToolkit.Markup
{
    /// <summary>
    /// Helpers for grid rows and columns.
    /// </summary>
    public static class GridRowsColumns
    {
    }
}
