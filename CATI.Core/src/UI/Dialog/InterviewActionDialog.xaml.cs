/*
 * Code-behind for a DialogCatiBase dialog whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewActionDialog : DialogCatiBase
    {
        public InterviewActionDialog()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
