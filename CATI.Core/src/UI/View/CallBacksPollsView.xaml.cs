/*
 * Grid view whose contents come from its paired XAML markup.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
    public partial class CallBacksPollsView : Grid
    {
        public CallBacksPollsView()
        {
            // Builds the child views declared in that markup.
            InitializeComponent();
        }
    }
}
