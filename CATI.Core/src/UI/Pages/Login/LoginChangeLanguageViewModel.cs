/*
 * Login-flow version of the change-language body view. Whenever it is shown, it switches on the
 * login page's back action and hides the footer's custom view and settings button. Pressing back
 * swaps the page body to the login home view, which the view factory supplies.
 */
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.Pages.Login
{
    public class LoginChangeLanguageViewModel : ChangeLanguageViewModelBase
    {
        private readonly IViewFactory _viewFactory;

        /// <summary>
        /// Null when there is no page or its binding context is not a LoginPageController. OnShow
        /// dereferences it directly, so this view assumes it is hosted in a login page.
        /// </summary>
        private LoginPageController LoginController => Page?.BindingContext as LoginPageController;

        public LoginChangeLanguageViewModel(Info info, IViewFactory viewFactory, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, ITranslator translator)
            : base(info, msgService, enumeratorService, networkService, surveySyncController, translator)
        {
            _viewFactory = viewFactory ?? throw new System.ArgumentNullException(nameof(viewFactory));
        }

        public override void OnShow()
        {
            base.OnShow();
            LoginController.IsBackAvailable = true;
            LoginController.FooterViewModel.CustomView.IsVisible = false;
            LoginController.FooterViewModel.ShowSettings = false;
        }

        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<LoginHomeViewModel>();
            // Returning true after loading the login home body reports the back press as handled
            // by this view.
            PageController.LoadBody(view);
            return true;
        }
    }
}
