/*
 * Builds this view from its XAML at runtime, then stores the element named TransferFundsSelect in
 * its field.
 */
namespace CATI.Core.UI.Pages.Billing
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class TransferFundsMethodSelectView : Grid
    {

        void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TransferFundsMethodSelectView));
            // This lookup must follow LoadFromXaml, which creates the named elements it searches.
            TransferFundsSelect = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "TransferFundsSelect");
        }
    }
}
