namespace GarmeRia.Mobile.Web.Models
{
    /// <summary>
    /// Where a RawFile is read from.
    /// </summary>
    public enum FileInputSource
    {
        /// <summary>A resource bundled with the app.</summary>
        Asset
    }
}
