/*
 * Provides the language settings screen on top of ChangeLanguageViewModelBase, and only decides
 * where the back button leads. A logged-in user goes back to the user profile settings, and anyone
 * else goes back to the settings home.
 */
using System;
using GarmeRia.Messaging.Common.Services;
using CATI.Core.Services;
using GarmeRia.Device.Services;
using GarmeRia.Package.Translator;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.UI.PagesWithSubviews.Services;

namespace CATI.Core.UI.ViewModels
{
    public class SettingsChangeLanguageViewModel : ChangeLanguageViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly Authentication _auth;

        public SettingsChangeLanguageViewModel(
                    IViewFactory viewFactory,
			        IMessagingService msgService,
                    EnumeratorService enumeratorService,
                    NetworkService networkService,
                    ITranslator translator,
                    SurveySyncController surveySyncController,
                    Authentication auth)
			: base(msgService, enumeratorService, networkService,surveySyncController, translator)
		{
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));
		}

        public override bool OnBackButton ()
        {
            Xamarin.Forms.View loggedOutVm;

            // IsLoggedIn is read at each back press rather than stored, so the target follows the
            // login state at that moment.
            if (this._auth.IsLoggedIn)
            {
                loggedOutVm = this._viewFactory.GetView<SettingsUserProfileViewModel>();
            }
            else
            {
                loggedOutVm = this._viewFactory.GetView<SettingsHomeViewModel>();
            }
            this.PageController.LoadBody(loggedOutVm);
            return true;
        }
    }
}
