/*
 * Code-behind for a Xamarin.Forms Grid whose content is declared in the linked XAML file.
 */
using GarmeRia.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlFilePath("UI/View/DeveloperView.xaml")]
    public partial class DeveloperView : Grid
    {
        public DeveloperView()
        {
            // Builds the grid's children from that XAML markup.
            InitializeComponent();
        }
    }
}
