/*
 * Code-behind whose constructor only loads the layout declared in its paired XAML file.
 */
using GarmeRia.Package.Translator;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewActionDialog
    {
        public InterviewActionDialog()
        {
            InitializeComponent();
        }
    }
}
