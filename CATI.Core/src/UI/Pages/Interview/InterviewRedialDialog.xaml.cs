/*
 * Code-behind for a compiled XAML redial dialog that adds no logic beyond building its declared
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GarmeRia.UI.Common.Dialogs;

using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Interview
{
    // Inherit from GarmeRia's DialogBox. 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewRedialDialog : DialogCatiBase
    {
        public InterviewRedialDialog()
        {
            // Builds the controls declared in the XAML markup; without this call the dialog would
            // render empty.
            InitializeComponent();
        }
    }
}
