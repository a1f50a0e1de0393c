/*
 * Base view model with a bindable FlowDirection, seeded from Translate.FlowDirection at
 * construction.
 */
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class CatiViewModelBase : ViewModelBase
    {
        #region Backing Properties

        private FlowDirection _flowDirection;
        #endregion

        #region Constructor

        public CatiViewModelBase()
        {
            // Read only once here; after a language change a subclass must assign it again, as
            // ChangeLanguageViewModelBase does.
            FlowDirection = Translate.FlowDirection;
        }

        #endregion
        #region Property Bindings

        public FlowDirection FlowDirection
        {
            get => _flowDirection;
            set
            {
                SetProperty(ref _flowDirection, value);
            }
        }
        #endregion
    }
}
