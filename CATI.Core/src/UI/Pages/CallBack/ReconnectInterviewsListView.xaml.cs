/*
 * Grid-based Xamarin.Forms view whose child elements come from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
    public partial class ReconnectInterviewsListView : Grid
    {
        public ReconnectInterviewsListView()
        {
            // Builds the XAML-declared children, which stay unset until this runs.
            InitializeComponent();
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
    }
}
