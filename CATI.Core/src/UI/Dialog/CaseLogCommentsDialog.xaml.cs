/*
 * Code-behind for a dialog whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaseLogCommentsDialog : DialogCatiBase
    {
        public CaseLogCommentsDialog()
        {
            // Builds the XAML-declared controls, which are unset until this runs.
            InitializeComponent();
        }
    }
}
