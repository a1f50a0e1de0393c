using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing {
    [XamlFilePath ( "UI\\Pages\\Billing\\EarningsHomeView.xaml" )]
    public partial class EarningsHomeView : Grid {
        [GeneratedCode ( "Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0" )]
        private Grid EarningsHome;

        public EarningsHomeView () {
            InitializeComponent ();
        }
    }
}
