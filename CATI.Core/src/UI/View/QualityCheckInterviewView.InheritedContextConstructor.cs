/*
 * Supplies the parameterless constructor for this XAML-compiled Grid view, which builds the layout
 * declared in its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CATI.Core.Resources.Fonts.CATI;

using GarmeRia.Mobile.Web;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityCheckInterviewView : Grid
    {
        public QualityCheckInterviewView()
        {
            // Named elements from the markup stay null until this call runs.
            InitializeComponent();
        }
    }
}
