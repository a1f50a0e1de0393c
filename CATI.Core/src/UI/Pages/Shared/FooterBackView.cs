/*
 * Code-behind for a Grid whose children and layout are declared in the paired XAML, compiled at
 * build time.
 */
using GarmeRia.UI.Common.Resources.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FooterBackView : Grid
    {
        public FooterBackView()
        {
            // Builds the XAML-declared children; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
