/*
 * Code-behind for a dialog built on DialogCatiBase, whose constructor only loads its compiled XAML
 * layout.
 */
using CATI.Core.Models;
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeRia.Package.Translator;


namespace CATI.Core.UI.Pages.Interview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewLanguageProblemDialog : DialogCatiBase
    {


        public InterviewLanguageProblemDialog()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();

        }
    }
}
