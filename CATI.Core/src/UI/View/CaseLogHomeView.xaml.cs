/*
 * Grid view whose layout comes from its paired XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlFilePath("UI/View/CaseLogHomeView.xaml")]
    public partial class CaseLogHomeView : Grid
    {
        /// <summary>
        /// Without InitializeComponent, the children declared in the XAML never load.
        /// </summary>
        public CaseLogHomeView() => InitializeComponent();
    }
}
