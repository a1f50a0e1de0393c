/*
 * Grid view code-behind that loads its XAML and exposes the hybrid web view wvh as WebView.
 */
using Xamarin.Forms;
using GarmeRia.Mobile.Web.Components;

namespace CATI.Core.UI.Pages.Login
{
    public partial class OperatorNdaView : Grid
    {
        public WebViewHybrid WebView { get => wvh; }

        public OperatorNdaView()
        {
            InitializeComponent();
        }
    }
}
