using CATI.Core.UI.ViewModel;
using GarmeRia.Device;
using GarmeRia.Error;
using GarmeRia.Error.Creation;
using GarmeRia.Error.ErrorId;
using GarmeRia.FileSystem.Impl;
using GarmeRia.InversionOfControl.Common.Component.Resolve;
using GarmeRia.Notify.UI.Impl.Material.AlertDialog;
using GarmeRia.Resource.Access.Impl;
using GarmeRia.Resource.Access.Impl.Asset.Id;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlFilePath("UI/View/DeveloperView.xaml")]
    public partial class DeveloperView : Grid
    {
        public DeveloperView()
        {
            // InitializeComponent loads the layout from DeveloperView.xaml; named child elements
            // stay null until it has run, so keep it first.
            InitializeComponent();
        }
    }
}
