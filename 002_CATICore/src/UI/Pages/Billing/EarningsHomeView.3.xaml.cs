using GarmeRia.UI.Pages;
using GarmeRia.UI.Common.ImplementationCore.FrameworkPartials.xamarin;
using GarmeRia.UI.PagesWithSubviews.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFileAndClassName(typeof(EarningsHomeView), "UI/Pages/Billing/EarningsHomeView.xaml", "CATI.Core.UI.Pages.Billing.EarningsHomeView")]
    public partial class EarningsHomeView : Grid
    {
    }
}
