/*
 * Grid-based view whose constructor loads its child layout from the paired XAML markup.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    public partial class CallBacksPollsView : Grid
    {
        public CallBacksPollsView()
        {
            InitializeComponent();
        }
    }
}
