/*
 * Code-behind for a XAML view; its constructor only loads the markup-defined components.
 */
namespace CATI.Core.UI.Pages.CallBack
{
    public partial class CallBackInterviewIntroView
    {
        public CallBackInterviewIntroView()
        {
            InitializeComponent();
        }
    }
}
