using Plugin.Permissions;

using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Login
{
    /// <summary>
    /// Example view for prposes like Settings page or Login
    /// </summary>
    public partial class ProfileInfoGenericView : ContentView
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public ProfileInfoGenericView()
        {
            // Loads the markup layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
