using CATI.Core.Services;
using CATI.Core.UI.Pages;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;

namespace CATI.Core.UI.ViewModels
{
    /// <summary>
    /// Language screen on the login page; back returns to the login home body.
    /// </summary>
    public class LoginChangeLanguageViewModel : ChangeLanguageViewModelBase
    {
        // Private fields
        private LoginPageController LoginController => Page?.BindingContext as LoginPageController;
        private readonly IViewFactory _viewFactory;

        public LoginChangeLanguageViewModel(
            IViewFactory viewFactory,
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            ITranslator translator) : base(msgService, enumeratorService, networkService, surveySyncController, translator)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
        }

        public override void OnShow()
        {
            base.OnShow();
            // Customize the home screen
            LoginController.IsBackAvailable = true;
            // LoginController is used without a null check; this screen must be shown inside a
            // page whose binding context is a LoginPageController.
            LoginController.FooterViewModel.CustomView.IsVisible = false;
            LoginController.FooterViewModel.ShowSettings = false;
        }

        public override bool OnBackButton()
        {
            // Go to the login screen
            var view = _viewFactory.GetView<LoginHomeViewModel>();
            // Load the login home screen as the main screen of the login page
            PageController.LoadBody(view);
            // Return true if we got Android permitted back button
            return true;
        }
    }
}
