/*
 * Settings page for changing the language whose back navigation depends on login state: the
 * constructor keeps the view factory and the authentication object, and OnBackButton uses both to
 * choose and load the page to return to, while the language handling comes from the base class.
 */
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Settings
{
	public class SettingsChangeLanguageViewModel : ChangeLanguageViewModelBase
	{
		/// <summary>
		/// The view factory
		/// </summary>
		private readonly IViewFactory _viewFactory;

		/// <summary>
		/// Authentication object
		/// </summary>
		private readonly Authentication _auth;

		/// <summary>
		/// Instantiate <see cref="SettingsChangeLanguageViewModel"/>
		/// </summary>
		/// <param name="info"></param>
		/// <param name="viewFactory"></param>
		/// <param name="msgService"></param>
		/// <param name="enumeratorService"></param>
		/// <param name="networkService"></param>
		/// <param name="translator"></param>
		/// <param name="surveySyncController"></param>
		/// <param name="auth"></param>
		public SettingsChangeLanguageViewModel(Info info, IViewFactory viewFactory, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, ITranslator translator, SurveySyncController surveySyncController, Authentication auth) :
			base(info, msgService, enumeratorService, networkService, surveySyncController, translator)
		{
			// Both checks make a missing dependency fail at construction, so OnBackButton can use
			// these fields without null checks.
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_auth = auth ?? throw new ArgumentNullException(nameof(auth));
		}

		public override bool OnBackButton()
		{
			View view;
			// Login state is read on every back press, so it decides the target at the moment the
			// user leaves, not when this view model was built.
			if (_auth.IsLoggedIn)
			{
				view = _viewFactory.GetView<SettingsUserProfileViewModel>();
			}
			else
			{
				view = _viewFactory.GetView<SettingsHomeViewModel>();
			}

			// The chosen view replaces the current body through the shared page controller.
			PageController.LoadBody(view);

			return true;
		}
	}
}
