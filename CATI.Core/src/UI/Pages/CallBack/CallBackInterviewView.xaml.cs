
/*
 * Defines a Grid view whose children are built from its XAML markup.
 */
namespace CATI.Core.UI.Pages.CallBack
{
    public partial class CallBackInterviewView : Xamarin.Forms.Grid
    {
        public CallBackInterviewView()
        {
            InitializeComponent();
        }
    }
}
