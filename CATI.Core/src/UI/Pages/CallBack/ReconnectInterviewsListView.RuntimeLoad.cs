/*
 * Loads this grid's child views from its XAML markup at runtime, then keeps a reference to the
 * inner grid named in that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("UI\\Pages\\CallBack\\ReconnectInterviewsListView.xaml")]
    public partial class ReconnectInterviewsListView : global::Xamarin.Forms.Grid {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Grid ReconnectInterviewsList;

        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::CATI.Core.UI.Pages.CallBack.ReconnectInterviewsListView));
            // Must follow LoadFromXaml, because the named element only exists once the markup has
            // built it.
            ReconnectInterviewsList = this.FindByName<global::Xamarin.Forms.Grid>("ReconnectInterviewsList");
        }
    }
}
