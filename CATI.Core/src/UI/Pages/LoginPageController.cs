/*
 * Decides what the login page's body and footer show. StartingBody either resumes the profile
 * configuration step for a signed-in user or shows the login home view. The footer's settings
 * command swaps the body for settings home and remembers the view model of the body it replaced.
 * OnBackButton later uses that view model to restore the earlier body. The constructor registers
 * this controller with the profile config service, and the footer's back button is kept in step
 * with IsBackAvailable.
 */
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.ViewModels;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Authentication;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages {

    public class LoginPageController : CatiHeaderBodyFooterPageController {
        public EnumeratorProfileConfigService ProfileConfigService { get; }
        private LoginData _loginData = new LoginData();
        private readonly Authentication _auth;
        public FooterLoginViewModel FooterViewModel { get; private set; }
        public LoginData LoginData {
            get { return _loginData; }
            set {
                SetProperty(ref _loginData, value);
            }
        }
        /// <summary>
        /// The view model of the body that was showing when settings opened. The settings command
        /// sets it, and OnBackButton reads it and then clears it.
        /// </summary>
        public ViewModelBase SettingsBackViewModelBase { get; private set; }
        private readonly IViewFactory _viewFactory;
        private readonly ILocationService _locationService;
        public LoginPageController(IInversionOfControl ioc) : base(ioc) {
            this._auth = ioc.Get<Authentication>();
            this._viewFactory = ioc.Get<IViewFactory>();
            _locationService = (ILocationService)ioc.TryGet(typeof(ILocationService));
            ProfileConfigService = ioc.Get<EnumeratorProfileConfigService>();
            // The service gets a reference to this controller before any body is built, so the
            // steps it hands out can call back into the controller.
            ProfileConfigService.SetLoginPageController(this);
        }
        public override void OnAppearing() {
            base.OnAppearing();
        }

        public override Xamarin.Forms.View StartingBody() {
            // A signed-in user with a pending step resumes that step. A signed-in user with no
            // step is treated as an inconsistent state: both the user id and the token are
            // cleared, and the user falls through to the same login home view a signed-out user
            // sees.
            if (this._auth.IsLoggedIn) {
                if (ProfileConfigService.HasNextStep)
                    return ProfileConfigService.GetNextStep();
                else {
                    Log.Critical("LoginPage loaded with a person logged in but there doesn't appear to be a reason why.  Logging end user out and starting fresh.");
                    _auth.ClearUserId();
                    _auth.ClearToken();
                    return _viewFactory.GetView<LoginHomeViewModel>();
                }
            } else {
                return _viewFactory.GetView<LoginHomeViewModel>();
            }
        }

        public override Xamarin.Forms.View StartingFooter() {
            // The lambda configures the footer's view model while GetView builds the view,
            // attaching the settings command before the view is returned.
            Xamarin.Forms.View view = (Xamarin.Forms.View)this._viewFactory.GetView<FooterLoginViewModel>(
                        vm => {
                            vm.SettingsCommand = new Command(() => {
                                // The current body's view model has to be captured before LoadBody
                                // replaces it, or the back button would have nothing to restore.
                                if (Body.BindingContext is ViewModelBase viewModelBase)
                                    SettingsBackViewModelBase = viewModelBase;
                                else
                                    Log.Error("The current Body.BindingContext is not a ViewModelBase");

                                Xamarin.Forms.View v = _viewFactory.GetView<SettingsHomeViewModel>();
                                LoadBody(v);

                                // The footer switches into back mode and hides settings, plus any
                                // custom view, while settings home is shown.
                                FooterViewModel.IsBackAvailable = true;
                                FooterViewModel.ShowSettings = false;
                                if (this.FooterViewModel.CustomView != null)
                                    this.FooterViewModel.CustomView.IsVisible = false;
                            });
                        });
            // The command reads FooterViewModel only when it runs, so setting the field after
            // GetView returns still comes before any click.
            FooterViewModel = view.BindingContext as FooterLoginViewModel;
            return view;
        }

        public override void OnPropertyHasChanged(string propertyName) {
            base.OnPropertyHasChanged(propertyName);
            // The base controller's back availability is copied onto the footer, so the footer's
            // back button follows the controller state.
            if (propertyName == nameof(this.IsBackAvailable))
                FooterViewModel.ShowBack = IsBackAvailable;
        }

        public override bool OnBackButton() {
            // Only leaving settings home is handled here. Every other body uses the base
            // behaviour.
            if (Body is UI.View.SettingsHomeView) {
                // SettingsBackViewModelBase stays null if the body had no ViewModelBase; the
                // starting body is loaded in that case.
                Xamarin.Forms.View v;
                if (SettingsBackViewModelBase != null) {
                    // A fresh view is built for the saved view model's type and the same instance
                    // is re-attached, so the state it held before settings opened carries over.
                    v = _viewFactory.GetAssociatedView(SettingsBackViewModelBase.GetType());
                    v.BindingContext = SettingsBackViewModelBase;
                } else
                    v = StartingBody();
                // Cleared so a later trip into settings cannot restore an outdated body.
                SettingsBackViewModelBase = null;
                LoadBody(v);
                FooterViewModel.ShowSettings = true;
                return true;
            } else {
                return base.OnBackButton();
            }
        }

    }
}
