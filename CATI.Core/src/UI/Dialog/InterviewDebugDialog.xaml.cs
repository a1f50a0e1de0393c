/*
 * Compiled-XAML dialog extending DialogCatiBase, whose constructor only loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
 
namespace CATI.Core.UI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewDebugDialog : DialogCatiBase
    {
        public InterviewDebugDialog()
        {
            // Creates the XAML-declared controls and assigns their named fields.
            InitializeComponent();
        }
    }
}
