/*
 * Code-behind for a XAML-compiled page based on Shared.DialogCatiBase, adding nothing beyond
 * loading its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common;

using GarmeRia.UI.Common.Dialogs;

namespace CATI.Core.UI.Pages.Interview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewNotesDialog : Shared.DialogCatiBase
    {

        #region constructor
        public InterviewNotesDialog()
        {
            // Loads the XAML; named elements stay null until this runs.
            InitializeComponent();
        }

        #endregion
    }
}
