/*
 * Code-behind for a compiled-XAML dialog derived from DialogCatiBase.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewCallBackIntroDialog : DialogCatiBase
    {
        public InterviewCallBackIntroDialog()
        {
            // Builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
