namespace CATI.Core.UI.View
{
    using CATI.Core.UI.ViewModel;

    public partial class ProfileInfoHistoryView : Xamarin.Forms.ContentView
    {
        public ProfileInfoHistoryView()
        {
            InitializeComponent();

            // BindingContext is set after InitializeComponent, so XAML bindings resolve against
            // this view model.
            this.BindingContext = new ProfileInfoHistoryViewModel();
        }
    }
}
