/*
 * A grid whose layout is declared in XAML, compiled at build time, with no logic beyond building
 * that layout when constructed.
 */
using GarmeRia.UI.Common;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using CATI.Core.UI.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferFundsMethodDetailsView : Grid
    {
        public TransferFundsMethodDetailsView()
        {
            // Builds the children declared in the paired XAML, so named elements stay null until
            // this call returns.
            InitializeComponent();
        }
    }
}
