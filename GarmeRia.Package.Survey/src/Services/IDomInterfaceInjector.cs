using GarmeRia.Mobile.Web.Dom;

namespace GarmeRia.Package.Survey.Services
{
    /// <summary>
    /// Parts of the survey page the app replaces, by key (e.g. "footer", "translationData").
    /// </summary>
    public interface IDomInterfaceInjector
    {
        /// <summary>
        /// Whether the app replaces the part under key.
        /// </summary>
        bool HasOverride(string key);

        /// <summary>
        /// The app's replacement for the part under key.
        /// </summary>
        INode LoadOverride(string key);
    }
}
