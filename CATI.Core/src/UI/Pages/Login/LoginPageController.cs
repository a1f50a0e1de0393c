using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Settings;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Authentication;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Login
{
    public class LoginPageController : CatiHeaderBodyFooterPageController
    {
        #region Private Fields
        private readonly Authentication _auth;
        private readonly IViewFactory _viewFactory;
        private readonly ILocationService _locationService;
        #endregion
        #region Public Fields
        public EnumeratorProfileConfigService ProfileConfigService { get; }
        public FooterLoginViewModel FooterViewModel { get; private set; }
        /// <summary>
        /// The data shared by the login views (email, user type) lives here, so it survives when
        /// body views are swapped.
        /// </summary>
        public LoginData LoginData { get => _loginData; set => SetProperty(ref _loginData, value); }
        public ViewModelBase SettingsBackViewModelBase { get; private set; }
        #endregion
        #region Private Fields
        private LoginData _loginData = new LoginData();
        #endregion
        public LoginPageController(IInversionOfControl ioc) : base(ioc) 
        {
            // services
            _auth = ioc.Get<Authentication>();
            _viewFactory = ioc.Get<IViewFactory>();
            // TryGet lets the service be absent, so the field can be null.
            _locationService = (ILocationService)ioc.TryGet(typeof(ILocationService));
            ProfileConfigService = ioc.Get<EnumeratorProfileConfigService>();
            // we need to set up our profileConfigService to get our views
            ProfileConfigService.SetLoginPageController(this);
            
        }

        #region Overrides
        public override void OnAppearing()
        {
            base.OnAppearing();
        }
        public override View StartingBody()
        {
            // Being logged in on this page means an unfinished profile step; with no step left,
            // the session is cleared so the user starts over from email entry.
            if (_auth.IsLoggedIn)
            {
                // load whatever page specified by profile service
                // this will be because the app closed leaving off somewhere in the profile process
			    if (ProfileConfigService.HasNextStep)
                {
				    return ProfileConfigService.GetNextStep();
			    }
			    else
                {
				    Log.Critical("LoginPage loaded with a person logged in but there doesn't appear to be a reason why.  Logging end user out and starting fresh.");
				    _auth.ClearUserId();
				    _auth.ClearToken();
				    return _viewFactory.GetView<LoginHomeViewModel>();
			    }
            }
            else
            {
                return _viewFactory.GetView<LoginHomeViewModel>();
            }
        }

        public override View StartingFooter()
        {   
            // In this page's case we need to do some custom settings work to hide and show the view
            // we have to do it this way because the 1st page body is attached to this code as well.
            var footerView = _viewFactory.GetView<FooterLoginViewModel>(vm =>
                vm.SettingsCommand = new Command(() =>
                {
                    // Keeps the body view model so the back button can rebuild the same view with
                    // its state after settings closes.
                    if (Body.BindingContext is ViewModelBase bodyVm)
                    {
                        SettingsBackViewModelBase = bodyVm;
                    }
                    else
                    {
                        Log.Error($"The current Body.BindingContext is not a {nameof(ViewModelBase)}");
                    }

                    View view = _viewFactory.GetView<SettingsHomeViewModel>();
                    LoadBody(view);
                    FooterViewModel.IsBackAvailable = true;
                    FooterViewModel.ShowSettings = false;
                    // hide the lang button
                    if (FooterViewModel.CustomView != null)
                    {
                        // The language button would otherwise stay in the footer while settings is
                        // open; OnBackButton turns settings back on and shows the button
                        // again.
                        FooterViewModel.CustomView.IsVisible = false;
                    }
                }));
            // Set only when the footer is built, so code that reads FooterViewModel before
            // StartingFooter runs gets null.
            FooterViewModel = footerView.BindingContext as FooterLoginViewModel;
            return footerView;
        }
        #endregion
        #region Watcher Methods
        public override void OnPropertyHasChanged(string propertyName)
        {
            base.OnPropertyHasChanged(propertyName);
            // show or hide our back button
            if (propertyName == nameof(IsBackAvailable))
            {
                FooterViewModel.ShowBack = IsBackAvailable;
            }
        }
        #endregion
        public override bool OnBackButton()
        {
            if (Body is SettingsHomeView)
            {
                // SettingsBackViewModelBase stays null if the body's context was not a
                // ViewModelBase; the starting body is loaded in that case.
                View view;
                if (SettingsBackViewModelBase != null)
                {
                    view = _viewFactory.GetAssociatedView(SettingsBackViewModelBase.GetType());
                    view.BindingContext = SettingsBackViewModelBase;
                }
                else
                {
                    view = StartingBody();
                }
                SettingsBackViewModelBase = null;
                LoadBody(view);
                // inverse the settings controls to appear as they should
                FooterViewModel.ShowSettings = true;
                FooterViewModel.IsBackAvailable = IsBackAvailable;
                if (FooterViewModel.CustomView != null)
                {
                    FooterViewModel.CustomView.IsVisible = true;
                }
                return true;
            }
            return base.OnBackButton();
        }
    }
}
