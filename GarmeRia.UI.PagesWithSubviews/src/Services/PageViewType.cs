namespace GarmeRia.UI.PagesWithSubviews.Services
{
    /// <summary>
    /// The subview slots of a page, by the key a controller loads them under.
    /// </summary>
    public enum PageViewType
    {
        /// <summary>The main content of the page.</summary>
        Body = 1,

        /// <summary>Shown over the whole page while the controller is busy.</summary>
        LoadingOverlay = 2,

        /// <summary>A dialog shown over the whole page.</summary>
        Alert = 3,

        /// <summary>The bar above the body.</summary>
        Header = 4,

        /// <summary>The bar below the body.</summary>
        Footer = 5
    }
}
