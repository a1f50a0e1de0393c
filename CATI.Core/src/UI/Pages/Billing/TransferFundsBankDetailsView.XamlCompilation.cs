using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferFundsBankDetailsView : Grid
    {
    }
}
