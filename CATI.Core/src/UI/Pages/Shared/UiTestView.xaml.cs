/*
 * A Grid view whose layout comes from its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeRia.UI.Common.ExtensionsXaml;

namespace CATI.Core.UI.Pages.Shared
{
    public partial class UiTestView : Grid
    {
        public UiTestView()
        {
            // Builds the XAML children; they don't exist before this call.
            InitializeComponent();
        }
    }
}
