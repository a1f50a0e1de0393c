/*
 * Builds the view from its XAML markup, then binds it to a new ProfileInfoHistoryViewModel per
 * instance.
 */
namespace CATI.Core.UI.View
{

    public partial class ProfileInfoHistoryView : Xamarin.Forms.ContentView
    {
        public ProfileInfoHistoryView()
        {
            InitializeComponent();

            this.BindingContext = new ProfileInfoHistoryViewModel();
        }
    }
}
