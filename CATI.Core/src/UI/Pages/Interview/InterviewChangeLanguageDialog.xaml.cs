/*
 * Dialog page derived from DialogCatiBase whose constructor only loads its XAML-declared layout.
 */
using Xamarin.Forms;
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewChangeLanguageDialog : DialogCatiBase
    {
        public InterviewChangeLanguageDialog()
        {
            // Builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
