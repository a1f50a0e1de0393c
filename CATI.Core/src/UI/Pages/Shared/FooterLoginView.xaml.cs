/*
 * Code-behind for a footer view, a Grid whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FooterLoginView : Grid
    {
        public FooterLoginView()
        {
            // Loads the matching XAML markup; without this call, that content is never created.
            InitializeComponent();
        }
    }
}
