using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Interview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewPageLocvoxDialog : Shared.DialogCatiBase
    {
        /// <summary>
        /// The text and the cancel command bind to InterviewPageLocvoxDialogModel.
        /// </summary>
        public InterviewPageLocvoxDialog()
        {
            InitializeComponent();
        }
    }
}
