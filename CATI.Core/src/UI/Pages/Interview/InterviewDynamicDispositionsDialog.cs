/*
 * Code-behind for a XAML-compiled dialog deriving from DialogCatiBase; its constructor only builds
 * the view defined in markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GarmeRia.UI.PagesWithSubviews;
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Interview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewDynamicDispositionsDialog : DialogCatiBase
    {
        public InterviewDynamicDispositionsDialog() : base()
        {
            // Creates the XAML-declared elements and fills their named fields.
            InitializeComponent();
        }
    }
}
