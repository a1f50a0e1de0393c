namespace GarmeRia.UI.PagesWithSubviews.ViewModels
{
    /// <summary>
    /// One action offered by a mock dialog (a dialog that stands in for a step still to be built).
    /// </summary>
    public class MockActionItem
    {
    }
}
