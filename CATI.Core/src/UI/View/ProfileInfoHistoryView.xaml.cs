/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in the paired XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlFilePath("UI/View/ProfileInfoHistoryView.xaml")]
    public partial class ProfileInfoHistoryView : ContentView
    {
        public ProfileInfoHistoryView()
        {
            // Loads the XAML layout; named elements are null until this runs.
            InitializeComponent ();
        }
    }
}
