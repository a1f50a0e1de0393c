/*
 * Code-behind for a XAML view whose markup is compiled ahead and loaded in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogTaxId
    {
        public DialogTaxId()
        {
            // Builds the view from the XAML markup; named elements stay null until this runs.
            InitializeComponent ();
        }
    }
}
