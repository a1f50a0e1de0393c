using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// An entry whose text is hidden as it is typed.
    /// </summary>
    public class EntryPassword : Entry
    {
        /// <summary>
        /// Creates a hidden-text entry.
        /// </summary>
        public EntryPassword()
        {
            IsPassword = true;
        }
    }
}
