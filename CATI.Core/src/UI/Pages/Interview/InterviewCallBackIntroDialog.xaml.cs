/*
 * Code-behind for a dialog page based on DialogCatiBase, whose layout comes from compiled XAML.
 */
using CATI.Core.UI.Pages.Shared;
using GarmeRia.UI.PagesWithSubviews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Interview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewCallBackIntroDialog : DialogCatiBase
    {
        public InterviewCallBackIntroDialog()
        {
            // Creates the XAML-declared controls; named elements stay null until it runs.
            InitializeComponent();
        }
    }
}
