/*
 * View model base that sets FlowDirection from the translator's current flow direction at
 * construction, so bound views follow the active language's text direction.
 */
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public class CatiViewModelBase : ViewModelBase
    {
        private FlowDirection _flowDirection;

        public CatiViewModelBase()
        {
            FlowDirection = Translate.FlowDirection;
        }

        public FlowDirection FlowDirection
        {
            get => _flowDirection;
            // Settable after construction. Updates go through SetProperty like the other bindable
            // properties.
            set => SetProperty(ref _flowDirection, value);
        }
    }
}
