/*
 * Code-behind for a XAML-compiled view rooted in a Grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityCheckPollsView : Grid
    {
        public QualityCheckPollsView()
        {
            // Builds the children declared in the XAML markup.
            InitializeComponent();
        }
    }
}
