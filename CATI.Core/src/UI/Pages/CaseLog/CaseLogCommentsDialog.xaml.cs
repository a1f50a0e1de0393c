/*
 * Code-behind for a dialog based on DialogCatiBase, whose constructor just loads its XAML-compiled
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CaseLog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaseLogCommentsDialog : Shared.DialogCatiBase
    {
        public CaseLogCommentsDialog()
        {
            // Builds the controls declared in XAML; their named fields stay null until this runs.
            InitializeComponent();
        }
    }
}
