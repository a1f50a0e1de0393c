/*
 * Code-behind for a Grid view whose XAML markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityCheckInterviewIntroView : Grid
    {
        public QualityCheckInterviewIntroView()
        {
            // Creates the child elements declared in the markup inside this Grid.
            InitializeComponent();
        }
    }
}
