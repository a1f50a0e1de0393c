/*
 * Grid view whose content and layout are defined in compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FooterBackView : Grid
    {
        public FooterBackView()
        {
            // Builds the XAML-declared children.
            InitializeComponent();
        }
    }
}
