/*
 * Code-behind for a Xamarin.Forms view whose layout is declared in XAML.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
    public partial class CallBackInterviewIntroView
    {
        public CallBackInterviewIntroView()
        {
            // Builds the XAML-declared controls, so they exist only after this call.
            InitializeComponent();
        }
    }
}
