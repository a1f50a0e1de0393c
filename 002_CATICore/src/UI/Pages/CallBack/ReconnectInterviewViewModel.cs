using GarmeRia.UI.Common.Commands;
using GarmeRia.UI.Common.ViewModels;
using GarmeRia.UI.PagesWithSubviews.ViewModels;

using CATI.Core.UI.Dialogs;

namespace CATI.Core.UI.Pages.CallBack
{
    /// <summary>
    /// Shared model passed to the subviews; it holds no state of its own.
    /// </summary>
    public class ReconnectInterviewCommonModel : NotifyBase
    {
    }

    public class ReconnectInterviewViewModel : BasePageViewModelWithSubViews<ReconnectInterviewCommonModel, ReconnectInterviewActionTypes>
    {
        #region Constructors

        public ReconnectInterviewViewModel()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Only LandingPage acts here, by leaving the page through the back command; every other
        /// value falls through without effect.
        /// </summary>
        protected override void OpenSubtype(ReconnectInterviewActionTypes p_enumSubType, BaseViewModel p_viewModelToOpen)
        {
            switch (p_enumSubType)
            {
                case ReconnectInterviewActionTypes.LandingPage:
                    this.GoBackCommand.Execute(null);
                    break;
                case ReconnectInterviewActionTypes.SetAppointment:
                    break;
                default:
                    break;
            }
        }

        #endregion Methods
    }
}
