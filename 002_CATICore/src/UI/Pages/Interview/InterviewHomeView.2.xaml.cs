using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Interview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewHomeView : ContentView
    {
        public InterviewHomeView()
        {
            // Builds the compiled XAML tree; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
