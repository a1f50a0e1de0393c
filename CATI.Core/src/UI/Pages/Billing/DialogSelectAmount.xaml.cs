/*
 * Code-behind whose constructor builds the layout declared in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSelectAmount : Shared.DialogCatiBase
    {
        public DialogSelectAmount()
        {
            // Until this runs, fields for named XAML elements stay null.
            InitializeComponent();
        }
    }
}
