/*
 * A Grid-based view that loads its XAML layout and exposes its hybrid web view to other code.
 */
using GarmeRia.Core;
using GarmeRia.Mobile.Web.Components;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlFilePath("UI/View/OperatorNdaView.xaml")]
    public partial class OperatorNdaView : Grid
    {
        /// <summary>
        /// Read-only accessor that lets code outside the view reach wvh.
        /// </summary>
        public WebViewHybrid WebView => wvh;

        public OperatorNdaView()
        {
            InitializeComponent();
        }
    }
}
