using GarmeRia.UI.Common.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeveloperRecordingView : ContentView
    {
        /// <summary>
        /// Sets no BindingContext, so every binding uses the one inherited from its parent.
        /// </summary>
        public DeveloperRecordingView()
        {
            InitializeComponent();
        }
    }
}
