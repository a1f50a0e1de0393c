/*
 * Code-behind for a Xamarin.Forms view whose content is declared in markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Login
{
    public partial class ProfileInfoGenericView : ContentView
    {
        public ProfileInfoGenericView()
        {
            // Loads the markup-defined controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
