/*
 * Grid subclass whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
    public partial class FooterView : Grid
    {
        public FooterView()
        {
            // Without this call, the grid stays empty.
            InitializeComponent();
        }
    }
}
