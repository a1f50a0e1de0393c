/*
 * Declares a dialog derived from DialogCatiBase whose content comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Interview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewLanguageProblemCallBackConfirmDialog : CATI.Core.UI.Pages.Shared.DialogCatiBase
    {
        /// <summary>
        /// InitializeComponent builds the XAML-defined elements; without it the dialog would have
        /// no content.
        /// </summary>
        public InterviewLanguageProblemCallBackConfirmDialog() => InitializeComponent();
    }
}
