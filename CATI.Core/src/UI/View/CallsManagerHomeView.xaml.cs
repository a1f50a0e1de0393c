/*
 * Grid view whose layout is built entirely from its compiled XAML markup.
 */
using CATI.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallsManagerHomeView : Grid
    {
        public CallsManagerHomeView()
        {
            // Loads the XAML-declared children; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
