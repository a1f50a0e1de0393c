/*
 * Grid view whose content comes wholly from its build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallBackInterviewVerifyView : Grid
    {
        public CallBackInterviewVerifyView()
        {
            // Without this call the XAML-declared children are never created.
            InitializeComponent();
        }
    }
}
