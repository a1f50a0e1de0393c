namespace GarmeRia.UI.Common.Helpers
{
    /// <summary>
    /// Names used when reading the simple HTML of labels.
    /// </summary>
    public static class HtmlHelper
    {
        /// <summary>
        /// The attribute of a link tag that holds its address.
        /// </summary>
        public const string ATTRIBUTE_HREF = "href";
    }
}
