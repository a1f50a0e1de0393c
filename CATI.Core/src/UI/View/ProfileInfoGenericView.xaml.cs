/*
 * Code-behind for a Xamarin.Forms view whose content is defined in XAML.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.View {
    public partial class ProfileInfoGenericView : ContentView {
        public ProfileInfoGenericView() {
            // Builds the XAML-declared children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
