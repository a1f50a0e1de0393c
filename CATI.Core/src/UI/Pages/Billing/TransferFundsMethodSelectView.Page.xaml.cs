/*
 * Code-behind for a Grid view whose layout is declared in XAML and compiled at build time; the
 * constructor only loads that markup.
 */
using GarmeRia.Messaging.Common;
using GarmeRia.Network.Common;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.Resources.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferFundsMethodSelectView : Grid
    {
        public TransferFundsMethodSelectView()
        {
            // Builds the elements declared in the XAML, so named elements are usable only after
            // this call.
            InitializeComponent();
        }
    }
}
