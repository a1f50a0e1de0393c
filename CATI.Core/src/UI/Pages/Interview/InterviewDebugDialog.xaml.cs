/*
 * Code-behind for the debug dialog; its constructor only loads the layout defined in the dialog's
 * XAML.
 */
using CATI.Core.UI.Pages.Interview;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.UI.Common.Dialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewDebugDialog : DialogCatiBase
    {
        public InterviewDebugDialog()
        {
            InitializeComponent();
        }
    }
}
