/*
 * Grid-derived view whose constructor loads its layout from the paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
    public partial class ReconnectInterviewView : Grid
    {
        public ReconnectInterviewView()
        {
            InitializeComponent();
        }
    }
}
