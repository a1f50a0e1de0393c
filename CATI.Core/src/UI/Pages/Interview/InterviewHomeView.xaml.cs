/*
 * Xamarin.Forms content view whose child controls are built from its paired XAML markup by
 * InitializeComponent.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewHomeView : ContentView
    {
        public InterviewHomeView()
        {
            InitializeComponent();
        }
    }
}
