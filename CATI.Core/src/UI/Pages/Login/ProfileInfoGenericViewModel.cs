/*
 * Drives a registration profile step of the login flow, where the user picks gender, country,
 * region, work availability and one or more roles before moving on to the languages step. On
 * appearing it builds the fixed option lists and then restores earlier answers from the enumerator
 * service's EnumeratorInfo; on disappearing or on Continue it writes them back. On showing, if the
 * login data has no location yet, it checks the location permission off the UI thread, fetches a
 * position, stores it in the login controller's data and sends a reverse-geocoding request whose
 * countries and cities fill the country and region pickers. Each picker pairs a source collection
 * with a selection index, and its display text, colour and IsFormFilledOut are re-notified
 * whenever either changes. IsBusy is shared by the location steps so that they do not run twice at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Extensions;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Models;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using static CATI.Core.UI.Components.QuickTranslate;


namespace CATI.Core.UI.Pages.Login
{
    /// <summary>
    /// Each picker keeps an index into its source collection, where -1 means nothing is chosen.
    /// Country and region also keep a text value and an edit flag, so they can hold a value that is
    /// not in their list.
    /// </summary>
    public class ProfileInfoGenericViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly EnumeratorService _enumeratorService;
        private readonly IDeviceService _deviceService;
        private readonly ILocationService _locationService;
        private readonly IRestService _restService;
        private readonly IHttpService _httpService;
        private readonly IAuthenticationSettings _authSetting;
        /// <summary>
        /// Supplies the ApiEndpoint and AuthProvider used by the reverse-geocoding request in
        /// ReverseGeoLocationAsync.
        /// </summary>
        private readonly GarmeRia.Network.Common.Models.INetworkSettings _networkSettings;

        /// <summary>
        /// Is null when Page is null or its BindingContext is some other type. OnShow and
        /// GetLocationAsync dereference it directly, so they need the page to be bound to a
        /// LoginPageController.
        /// </summary>
        private LoginPageController LoginController => Page?.BindingContext as LoginPageController;

        /// <summary>
        /// The permission set checked before asking for the position, both in
        /// CheckLocationServiceAsync and in ActivateLocationServicesAsync.
        /// </summary>
        private Permission[] Permissions = new Permission[] { Permission.LocationWhenInUse };

        /// <summary>
        /// When set to true, the next OnShow clears it and runs the location check without touching
        /// the back button or the footer.
        /// </summary>
        public bool DoLocationCheck { get; set; } = false;

        public ICommand ContinueCommand { get; }
        public ICommand RolesTappedCommand { get; }

        private ObservableCollection<KeyTranslation> _genderSource;


        /// <summary>
        /// Replacing the list re-notifies the derived gender values, because the same index can
        /// become valid or invalid against a list of a different length.
        /// </summary>
        public ObservableCollection<KeyTranslation> GenderSource
        {
            get => _genderSource;
            set
            {
                if (SetProperty(ref _genderSource, value))
                {
                    NotifyWatchers(nameof(GenderDisplay));
                    NotifyWatchers(nameof(GenderTextColor));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }

        /// <summary>
        /// The derived text and colour read the backing field directly, so they are only refreshed
        /// through the notifications sent here.
        /// </summary>
        public int GenderSelection
        {
            get => _genderSelection;
            set
            {
                if (SetProperty(ref _genderSelection, value))
                {
                    NotifyWatchers(nameof(GenderDisplay));
                    NotifyWatchers(nameof(GenderTextColor));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        private int _genderSelection = -1;

        /// <summary>
        /// Returns the chosen item's Translation, or CommonSelect while the index is out of range.
        /// With the three items built in OnAppearing, index 1 gives the "common.female" text, while
        /// -1 or 3 give CommonSelect.
        /// </summary>
        public string GenderDisplay
        {
            get
            {
                if (_genderSelection < 0 || _genderSelection >= (_genderSource?.Count ?? 0))
                {
                    return CommonSelect;
                }
                return _genderSource[_genderSelection].Translation;
            }
        }
        /// <summary>
        /// Gray marks a field with no valid choice yet, and black marks a field that has one. The
        /// range test is the same one GenderDisplay uses.
        /// </summary>
        public Color GenderTextColor
        {
            get
            {
                if (_genderSelection < 0 || _genderSelection >= (_genderSource?.Count ?? 0))
                {
                    return AppResourceConstants.PrimaryGray;
                }
                return AppResourceConstants.PrimaryBlack;
            }
        }
        /// <summary>
        /// Starts out as an empty collection and is filled in place by ProcessStreetDataOptions.
        /// Because the list is filled with Add and never replaced there, the setter's notifications
        /// do not fire for it.
        /// </summary>
        private ObservableCollection<KeyTranslation> _countrySource = new ObservableCollection<KeyTranslation>();
        public ObservableCollection<KeyTranslation> CountrySource
        {
            get => _countrySource;
            set
            {
                if (SetProperty(ref _countrySource, value))
                {
                    NotifyWatchers(nameof(CountryDisplay));
                    NotifyWatchers(nameof(CountryTextColor));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }

        /// <summary>
        /// A change here is also handled in OnPropertyHasChanged, which copies the chosen item into
        /// Country or switches to edit mode.
        /// </summary>
        public int CountrySelection
        {
            get => _countrySelection;
            set
            {
                if (SetProperty(ref _countrySelection, value))
                {
                    NotifyWatchers(nameof(CountryDisplay));
                    NotifyWatchers(nameof(CountryTextColor));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        private int _countrySelection = -1;

        public Color CountryTextColor
        {
            get
            {
                if (_countrySelection < 0 || _countrySelection >= (_countrySource?.Count ?? 0))
                {
                    return AppResourceConstants.PrimaryGray;
                }
                return AppResourceConstants.PrimaryBlack;
            }
        }
        /// <summary>
        /// Shows empty text in edit mode, so the free Country value is not overlaid by the picker
        /// label. Otherwise it follows the same index-range rule as GenderDisplay.
        /// </summary>
        public string CountryDisplay
        {
            get
            {
                if (CountryEdit)
                {
                    return string.Empty;
                }
                if (_countrySelection < 0 || _countrySelection >= (_countrySource?.Count ?? 0))
                {
                    return CommonSelect;
                }
                return _countrySource[_countrySelection].Translation;
            }
        }
        /// <summary>
        /// This text, not CountrySelection, is what IsFormFilledOut and SaveFormData use. It is set
        /// from the picker in OnPropertyHasChanged, from geocoding data, or from saved
        /// EnumeratorInfo.
        /// </summary>
        public string Country
        {
            get => _country;
            set
            {
                if (SetProperty(ref _country, value))
                {
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        private string _country = null;
        /// <summary>
        /// True when the country is held as free text rather than as a list choice. LoadFormData,
        /// ProcessStreetDataOptions and choosing the "Other" entry all set it to true.
        /// </summary>
        public bool CountryEdit
        {
            get => _countryEdit;
            set
            {
                if (SetProperty(ref _countryEdit, value))
                {
                    NotifyWatchers(nameof(CountryDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        private bool _countryEdit = false;

        /// <summary>
        /// Filled in place with cities from ProcessStreetDataOptions. Each city is used as both key
        /// and translation.
        /// </summary>
        private ObservableCollection<KeyTranslation> _regionSource = new ObservableCollection<KeyTranslation>();
        public ObservableCollection<KeyTranslation> RegionSource
        {
            get => _regionSource;
            set
            {
                if (SetProperty(ref _regionSource, value))
                {
                    NotifyWatchers(nameof(RegionDisplay));
                    NotifyWatchers(nameof(RegionTextColor));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }

        /// <summary>
        /// A change here is handled in OnPropertyHasChanged in the same way as CountrySelection.
        /// </summary>
        public int RegionSelection
        {
            get => _regionSelection;
            set
            {
                if (SetProperty(ref _regionSelection, value))
                {
                    NotifyWatchers(nameof(RegionDisplay));
                    NotifyWatchers(nameof(RegionTextColor));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        private int _regionSelection = -1;

        public Color RegionTextColor
        {
            get
            {
                if (_regionSelection < 0 || _regionSelection >= (_regionSource?.Count ?? 0))
                {
                    return AppResourceConstants.PrimaryGray;
                }
                return AppResourceConstants.PrimaryBlack;
            }
        }
        /// <summary>
        /// Works like CountryDisplay: empty in edit mode, CommonSelect for an index out of range,
        /// otherwise the item's Translation.
        /// </summary>
        public string RegionDisplay
        {
            get
            {
                if (RegionEdit)
                {
                    return string.Empty;
                }
                if (_regionSelection < 0 || _regionSelection >= (_regionSource?.Count ?? 0))
                {
                    return CommonSelect;
                }
                return _regionSource[_regionSelection].Translation;
            }
        }
        /// <summary>
        /// The region text that is checked for completeness and saved. It is set the same way as
        /// Country.
        /// </summary>
        public string Region
        {
            get => _region;
            set
            {
                if (SetProperty(ref _region, value))
                {
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        private string _region = null;
        /// <summary>
        /// The region counterpart of CountryEdit, with the same triggers.
        /// </summary>
        public bool RegionEdit
        {
            get => _regionEdit;
            set
            {
                if (SetProperty(ref _regionEdit, value))
                {
                    NotifyWatchers(nameof(RegionDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        private bool _regionEdit = false;

        /// <summary>
        /// Set in OnAppearing from a translation. It serves as the question text under which the
        /// availability answer is stored and looked up in EnumeratorInfo's registration questions.
        /// </summary>
        private string _availabilityQuestion = null;
        public string AvailabilityQuestion
        {
            get => _availabilityQuestion;
            set => SetProperty(ref _availabilityQuestion, value);
        }

        private ObservableCollection<KeyTranslation> _availabilitySource;
        public ObservableCollection<KeyTranslation> AvailabilitySource
        {
            get => _availabilitySource;
            set
            {
                if (SetProperty(ref _availabilitySource, value))
                {
                    NotifyWatchers(nameof(AvailabilityDisplay));
                    NotifyWatchers(nameof(AvailabilityTextColor));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }

        public int AvailabilitySelection
        {
            get => _availabilitySelection;
            set
            {
                if (SetProperty(ref _availabilitySelection, value))
                {
                    NotifyWatchers(nameof(AvailabilityDisplay));
                    NotifyWatchers(nameof(AvailabilityTextColor));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        private int _availabilitySelection = -1;

        /// <summary>
        /// Follows the same index-range rule as GenderDisplay, applied to the availability list.
        /// </summary>
        public string AvailabilityDisplay
        {
            get
            {
                if (_availabilitySelection < 0 || _availabilitySelection >= (_availabilitySource?.Count ?? 0))
                {
                    return CommonSelect;
                }
                return _availabilitySource[_availabilitySelection].Translation;
            }
        }
        public Color AvailabilityTextColor
        {
            get
            {
                if (_availabilitySelection < 0 || _availabilitySelection >= (_availabilitySource?.Count ?? 0))
                {
                    return AppResourceConstants.PrimaryGray;
                }
                return AppResourceConstants.PrimaryBlack;
            }
        }

        private ObservableCollection<RoleItem> _roleSource;
        /// <summary>
        /// Replacing the list rebuilds the role text from _selectedItems, not from the new list. A
        /// fresh list therefore shows the previous selection until DoneAction or LoadFormData
        /// captures the selection again.
        /// </summary>
        public ObservableCollection<RoleItem> RoleSource
        {
            get => _roleSource;
            set
            {
                if (SetProperty(ref _roleSource, value))
                {
                    UpdateRoleDisplay();
                }
            }
        }
        /// <summary>
        /// A snapshot of the selected roles, taken by DoneAction and LoadFormData. RoleDisplay,
        /// RoleTextColor and IsFormFilledOut all count this list.
        /// </summary>
        private List<RoleItem> _selectedItems = new List<RoleItem>();

        /// <summary>
        /// Shows CommonSelect while no role has been captured. Otherwise it shows the joined text
        /// cached by UpdateRoleDisplay.
        /// </summary>
        public string RoleDisplay
        {
            get
            {
                if (_selectedItems?.Count <= 0)
                {
                    return CommonSelect;
                }
                return _roleDisplay;
            }
        }
        /// <summary>
        /// Joins the KeyTranslation of every captured item that is still selected, separated by ",
        /// ". For example, items A and B give "A, B", and if A was deselected after the snapshot
        /// the result is just "B". It then notifies the three role-dependent properties.
        /// </summary>
        private void UpdateRoleDisplay()
        {
            _roleDisplay = null;
            foreach (var item in _selectedItems)
            {
                if (item.IsSelected)
                {
                    if (!string.IsNullOrEmpty(_roleDisplay))
                    {
                        _roleDisplay = $"{_roleDisplay}, ";
                    }
                    _roleDisplay = $"{_roleDisplay}{item.KeyTranslation}";
                }
            }
            NotifyWatchers(nameof(RoleDisplay));
            NotifyWatchers(nameof(RoleTextColor));
            NotifyWatchers(nameof(IsFormFilledOut));
        }
        private string _roleDisplay;

        public Color RoleTextColor
        {
            get
            {
                if (_selectedItems?.Count <= 0)
                {
                    return AppResourceConstants.PrimaryGray;
                }
                return AppResourceConstants.PrimaryBlack;
            }
        }
        /// <summary>
        /// Is set by ContinueAction when the form is incomplete. Nothing in this class clears it.
        /// </summary>
        public string ContinueErrorText
        {
            get => _continueErrorText;
            set => SetProperty(ref _continueErrorText, value);
        }
        private string _continueErrorText;

        /// <summary>
        /// All five sections must have a value. Country and region are judged by their text, so a
        /// free-typed value counts, while a picker index with no copied text does not.
        /// </summary>
        public bool IsFormFilledOut
        {
            get
            {
                return
                    _genderSelection > -1 &&
                    !string.IsNullOrEmpty(_country) &&
                    !string.IsNullOrEmpty(_region) &&
                    _availabilitySelection > -1 &&
                    _selectedItems?.Count > 0
                ;
            }
        }

        /// <summary>
        /// Every injected dependency except the ones passed only to the base is checked for null,
        /// and a null one throws ArgumentNullException.
        /// </summary>
        public ProfileInfoGenericViewModel(Info info, IViewFactory viewFactory, IMessagingService msgService, EnumeratorService enumeratorService, GarmeRia.Device.Services.NetworkService networkService, GarmeRia.Package.Survey.Services.SurveySyncController surveySyncController,
            IDeviceService deviceService, ILocationService locationService, IRestService restService, IHttpService httpService, IAuthenticationSettings authSettings, GarmeRia.Network.Common.Models.INetworkSettings networkSettings) :
            base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _locationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _httpService = httpService ?? throw new ArgumentNullException(nameof(httpService));
            _authSetting = authSettings ?? throw new ArgumentNullException(nameof(authSettings));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));

            // Both commands take no parameter and run their actions on the calling thread.
            ContinueCommand = new Command(() => ContinueAction());
            RolesTappedCommand = new Command(() => RolesTappedAction());
        }

        /// <summary>
        /// Rebuilds the gender, availability and role lists on every appearance, then restores the
        /// saved answers. LoadFormData must run after the lists exist, because it looks up keys and
        /// indexes in them. The new role items start unselected until LoadFormData marks them.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            GenderSource = new ObservableCollection<KeyTranslation> {
                new KeyTranslation(0, "Male", Translate.GetTranslation("common.male", "Male")),
                new KeyTranslation(1, "Female", Translate.GetTranslation("common.female", "Female")),
                new KeyTranslation(2, "Other", Translate.GetTranslation("common.other", "Other"))
            };

            AvailabilityQuestion = Translate.GetTranslation("login.profile_availability", "Are you available to work FULL-TIME or PART-TIME?");
            AvailabilitySource = new ObservableCollection<KeyTranslation> {
                new KeyTranslation(0, "Full", Translate.GetTranslation("common.full_time", "Full-time")),
                new KeyTranslation(1, "Part", Translate.GetTranslation("common.part_time", "Part-time")),
                new KeyTranslation(2, "Either", Translate.GetTranslation("common.either", "Both / either"))
            };

            RoleSource = new ObservableCollection<RoleItem> {
                new RoleItem(0, "Operator", Translate.GetTranslation("login.profile_operator", "Operator"), Translate.GetTranslation("login.profile_operator_desc", "Operator: the one calling and conducting interview"), false),
                new RoleItem(1, "Supervisor", Translate.GetTranslation("login.profile_supervisor", "Supervisor"), Translate.GetTranslation("login.profile_supervisor_desc", "Supervisor: the one managing the operators"), false),
                new RoleItem(2, "Manager", Translate.GetTranslation("login.profile_manager", "Manager"), Translate.GetTranslation("login.profile_manager_desc", "Manager: responsible for managing both the supervisor and operators"), false)
            };

            LoadFormData();
        }
        /// <summary>
        /// Both branches run the location check only while the login data has no location. IsBusy
        /// is set to false first so that the check's busy guard lets it through. The work runs off
        /// the UI thread, and its dialogs are posted back to the UI thread.
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();

            if (DoLocationCheck)
            {
                DoLocationCheck = false;
                if (LoginController.LoginData.Location == null)
                {
                    IsBusy = false;
                    ThreadHelper.RunOffUiThread(async () => await CheckLocationServiceAsync());
                }
            }
            else if (!IsBusy)
            {
                // This path runs on a normal show when no location work is in progress. It turns
                // off the back button and removes any custom footer view.
                LoginController.IsBackAvailable = false;
                LoginController.FooterViewModel.CustomView = null;
                if (LoginController.LoginData.Location == null)
                {
                    IsBusy = false;
                    ThreadHelper.RunOffUiThread(async () => await CheckLocationServiceAsync());
                }
            }
        }
        /// <summary>
        /// Turns a picker choice into the text value. Picking the entry keyed "Other" switches to
        /// edit mode instead of copying a value. While edit mode is on, selection changes are
        /// ignored. The base handler runs after the switch.
        /// </summary>
        public override void OnPropertyHasChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(CountrySelection):
                    if (!CountryEdit)
                    {
                        // Indexes the list with the new selection directly.
                        // ProcessStreetDataOptions sets a selection only when its index is greater
                        // than -1 or Country is empty.
                        var country = CountrySource[CountrySelection];
                        if (country.Key.Equals("Other"))
                        {
                            CountryEdit = true;
                        }
                        else
                        {
                            Country = country?.Translation;
                        }
                    }
                    break;
                case nameof(RegionSelection):
                    if (!RegionEdit)
                    {
                        var region = RegionSource[RegionSelection];
                        if (region.Key.Equals("Other"))
                        {
                            RegionEdit = true;
                        }
                        else
                        {
                            Region = region?.Translation;
                        }
                    }
                    break;
            }
            base.OnPropertyHasChanged(propertyName);
        }
        /// <summary>
        /// Returns true for every back press, with no per-case handling here.
        /// </summary>
        public override bool OnBackButton()
        {
            return true;
        }
        /// <summary>
        /// Saves before the base runs, so answers survive leaving the page by any route, not only
        /// through Continue.
        /// </summary>
        public override void OnDisappearing()
        {
            SaveFormData();
            base.OnDisappearing();
        }
        /// <summary>
        /// Checks the permission off the UI thread, then shows one of two dialogs on the UI thread.
        /// IsBusy is cleared in finally once the dialog has been posted, not when it closes, so the
        /// dialog callbacks can start GetLocationAsync.
        /// </summary>
        private async Task CheckLocationServiceAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    var hasPermissions = await _deviceService.HasPermissionsAsync(Permissions);
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        if (hasPermissions)
                        {
                            HasLocationMessage();
                        }
                        else
                        {
                            GetLocationMessage();
                        }
                    });
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// The accept callback tries to activate location services, and both other callbacks show
        /// the permission-settings prompt.
        /// </summary>
        private void GetLocationMessage()
        {
            Alerts.ShowAcceptDenyWarnDialog(Page, Translate.GetTranslation("dialog.translation_services", "Location Services"), Translate.GetTranslation("dialog.gps_settings_html", "To match you with a survey enumeration team, QuaviVio will ask several questions about your experience. We also require your location for the purposes of matching you with a team.<br /><br />Please allow the permission for location services to proceed.<br /><br />QuaviVio will not share or use your location for other purposes.<br /><br />If you do not allow this permission, you will not be able to proceed and will not be able to register for this application."),
                DialogAllow, DialogDeny,
                async () => await ActivateLocationServicesAsync(),
                () => ShowSettingsServices(),
                () => ShowSettingsServices(),
                "Start");
        }
        /// <summary>
        /// Both dialog callbacks start fetching the position.
        /// </summary>
        private void HasLocationMessage()
        {
            Alerts.ShowConfirmWarnDialog(Page, Translate.GetTranslation("dialog.info", "Info"), Translate.GetTranslation("dialog.info_settings_html", "To match you with a survey enumeration team, QuaviVio will ask several questions about your experience and collect your location.<br /><br />QuaviVio will not share or use your location for other puposes."),
                DialogOk,
                async () => await GetLocationAsync(),
                async () => await GetLocationAsync(),
                "Start");
        }
        /// <summary>
        /// Rechecks the permission after the user accepts. It fetches the position when the
        /// permission is granted and otherwise points the user to the app settings.
        /// </summary>
        private async Task ActivateLocationServicesAsync()
        {
            if (await _deviceService.HasPermissionsAsync(Permissions))
            {
                await GetLocationAsync();
            }
            else
            {
                ShowSettingsServices();
            }
        }
        /// <summary>
        /// Fetches a medium-accuracy position and acts on the response's error. The response starts
        /// with the Uri error, so an exception from the location service ends in the same
        /// unsupported-device message. Returning early when location is disabled still runs the
        /// outer finally, which clears IsBusy.
        /// </summary>
        private async Task GetLocationAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    LocationResponse locationResponse = new LocationResponse() { Error = LocationError.Uri };
                    try
                    {
                        if (!_locationService.IsLocationEnabled)
                        {
                            Alerts.RequestLocationServiceStart(Page, _locationService);
                            return;
                        }

                        locationResponse = await _locationService.GetLocationAsync(LocationAccuracy.Medium);
                    }
                    catch (Exception ex)
                    {
                        Log.Critical("Getting location failed for an un-caught reason", ex);
                        locationResponse = new LocationResponse() { Error = LocationError.Uri };
                    }

                    switch (locationResponse.Error)
                    {
                        case LocationError.None:
                            LoginController.LoginData.Location = locationResponse.Location;
                            // ReverseGeoLocationAsync is called with ignoreIsBusy set to true
                            // because IsBusy is still set by this method. Without it the lookup
                            // would be skipped and would return null.
                            var data = await ReverseGeoLocationAsync(true, locationResponse.Location.Latitude, locationResponse.Location.Longitude);
                            // A null result from the lookup sends both country and region into
                            // edit mode.
                            ProcessStreetDataOptions(data);
                            break;
                        case LocationError.PermissionDenied:
                            // IsBusy is cleared before showing the prompt. The outer finally
                            // clears it again.
                            IsBusy = false;
                            ShowSettingsServices();
                            break;
                        case LocationError.Uri:
                            NotSupportedMessage();
                            break;
                        case LocationError.IsServiceOff:
                            // Offers a settings button that opens the app settings and a retry
                            // button that calls this method again. The third callback shows the
                            // permission prompt.
                            Alerts.ShowAcceptDenyWarnDialog(Page, DialogError, Translate.GetTranslation("dialog.error_gps_off", "Location Services are not turned on, please turn them on and try again."),
                                QuickTranslate.Settings, Translate.GetTranslation("dialog.retry", "Retry"),
                                () => GotoSettings(),
                                async () => await GetLocationAsync(),
                                () => ShowSettingsServices(),
                                "Start");
                            break;
                        // These errors fall through with no dialog and no location stored, and the
                        // next OnShow tries again.
                        case LocationError.ServiceConnError:
                        case LocationError.Unauthorized:
                        case LocationError.Unavailable:
                        case LocationError.Other:
                            break;
                        case LocationError.DoorNumberError:
                            // Shows an error whose only button retries the fetch.
                            Alerts.ShowConfirmErrorDialog(Page, DialogError, Translate.GetTranslation("dialog.error_gps_timeout", "Location services did not respond. They might not be running or you may be in an area with poor GPS signal. If this problem persists please try restarting your device."),
                                Translate.GetTranslation("dialog.retry", "Retry"), async () => await GetLocationAsync());
                            break;
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// Returns null when a non-ignoring call finds IsBusy already set, or when the request does
        /// not succeed. When ignoreIsBusy is true the caller owns IsBusy, so this method neither
        /// checks nor changes it.
        /// </summary>
        private async Task<StreetDataConcentrated> ReverseGeoLocationAsync(bool ignoreIsBusy, double lat, double lon)
        {
            StreetDataConcentrated result = null;
            if (ignoreIsBusy || !IsBusy)
            {
                if (!ignoreIsBusy)
                {
                    IsBusy = true;
                }
                try
                {
                    // Sends the coordinates, the loaded culture and the value 5000 to the endpoint
                    // from the network settings.
                    var response = await new RequestLocationStreetData(lat, lon, Translate.GetLoadedCulture(), 5000d)
                        .DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
                    if (response.IsSuccess())
                    {
                        result = response.CreateStreetDataConcentrated();
                    }
                    else
                    {
                        Log.Error("RequestLocationStreetData did not return data and probably failed");
                    }
                }
                finally
                {
                    if (!ignoreIsBusy)
                    {
                        IsBusy = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Both callbacks call this method again, so the dialog reappears each time it is closed.
        /// </summary>
        private void NotSupportedMessage()
        {
            Alerts.ShowConfirmErrorDialog(Page, DialogError, Translate.GetTranslation("dialog.error_gps_unsupported", "This device does not support location based services and will not work for QuaviVio Interviewer"),
                DialogOk, () => NotSupportedMessage(), () => NotSupportedMessage());
        }

        /// <summary>
        /// Both callbacks open the app settings page.
        /// </summary>
        private void ShowSettingsServices()
        {
            Alerts.ShowConfirmWarnDialog(Page, Translate.GetTranslation("settings.require_permissions_failure_title", "Allow/Accept Permissions"),
                Translate.GetTranslation("settings.require_permissions_failure_html", "<strong>You have not allowed/accepted the app permissions that it needs to work propery.</strong><br /><br />Please Accept the permissions to continue."),
                QuickTranslate.Settings, () => GotoSettings(), () => GotoSettings(), "Start");
        }

        /// <summary>
        /// The returned task is discarded, so any failure in opening the settings is not observed
        /// here.
        /// </summary>
        private void GotoSettings()
        {
            _ = _deviceService.LaunchAppSettingsAsync(CatiApp.Config.AppPackageName);
        }

        /// <summary>
        /// An incomplete form shows an error and stays on the page. A complete form is saved and
        /// then replaced by the languages step in the page body.
        /// </summary>
        private void ContinueAction()
        {
            if (!IsFormFilledOut)
            {
                ContinueErrorText = Translate.GetTranslation("settings.error_missing_info", "You have to provide information for all sections to continue");
                return;
            }

            SaveFormData();

            var view = _viewFactory.GetView<ProfileInfoLanguagesViewModel>();
            PageController.LoadBody(view);
        }
        /// <summary>
        /// The selector gets the same RoleSource collection, so its toggles change IsSelected on
        /// these items directly. The selection only becomes visible after DoneAction captures it.
        /// </summary>
        private void RolesTappedAction()
        {
            var model = new RoleSelectorViewModel
            {
                Roles = RoleSource,
                DoneCommand = new Command(() => DoneAction())
            };
            var view = new RoleSelector { BindingContext = model };
            PageController.LoadSubview((int)PageViewType.Alert, view);
        }
        /// <summary>
        /// Closes the alert subview, takes a new snapshot of the selected roles, and refreshes the
        /// role text and form state.
        /// </summary>
        private void DoneAction()
        {
            Page.HideAlert();
            _selectedItems = RoleSource.Where(rs => rs.IsSelected).ToList();
            UpdateRoleDisplay();
        }
        /// <summary>
        /// Fills the country and region choices from geocoding data. With no result both fields
        /// become free text. With zero or one candidate, the single candidate is used only when the
        /// field is empty, and the field stays in edit mode.
        /// </summary>
        private void ProcessStreetDataOptions(StreetDataConcentrated data)
        {
            if (data == null)
            {
                CountryEdit = true;
                RegionEdit = true;
                return;
            }

            var countryCount = data.Countries?.Count ?? 0;
            if (countryCount == 0 || countryCount == 1)
            {
                if (string.IsNullOrEmpty(Country) && countryCount > 0)
                {
                    Country = data.Countries[0].Country;
                }
                CountryEdit = true;
            }
            else if (countryCount > 1)
            {
                // Adds only the codes not already present, using the current count as the new key
                // index. For example, an empty list with three countries gets indexes 0, 1 and 2,
                // and "Other" is added at index 3.
                foreach (var country in data.Countries)
                {
                    var existingCountry = CountrySource.FirstOrDefault(cs => cs.Key.Equals(country.CountryCode));
                    if (existingCountry == null)
                    {
                        CountrySource.Add(new KeyTranslation(CountrySource.Count, country.CountryCode, country.Country));
                    }
                }
                // Prefers the entry matching DefaultCountry by translation, where -1 means there
                // is no match. If the current Country matches an entry, that entry wins over the
                // default.
                var countryDefault = CountrySource.FirstOrDefault(cs => cs.Translation.Equals(data.DefaultCountry));
                var countryDefaultIndex = CountrySource.IndexOf(countryDefault);

                if (!string.IsNullOrEmpty(Country))
                {
                    var existingCountry = CountrySource.FirstOrDefault(cs => cs.Translation.Equals(Country));
                    if (existingCountry != null)
                    {
                        countryDefaultIndex = CountrySource.IndexOf(existingCountry);
                    }
                }

                // Keeps exactly one "Other" entry, always added after the real countries, so
                // choosing it can switch to free text.
                if (CountrySource.FirstOrDefault(cs => cs.Key.Equals("Other")) == null)
                {
                    CountrySource.Add(new KeyTranslation(CountrySource.Count, "Other", Translate.GetTranslation("common.other", "Other")));
                }

                // Selects the list entry when Country is empty or already equals that entry.
                // Otherwise a Country that is not in the list stays as free text. For example,
                // Country "X" with no entry "X" keeps edit mode on.
                if (string.IsNullOrEmpty(Country) ||
                    countryDefaultIndex > -1 && Country.Equals(CountrySource[countryDefaultIndex].Translation))
                {
                    CountrySelection = countryDefaultIndex;
                    CountryEdit = false;
                }
                else if (!string.IsNullOrEmpty(Country))
                {
                    CountryEdit = true;
                }
                else
                {
                    CountryEdit = false;
                }
            }

            // The regions follow the same rules as the countries above, with the city name serving
            // as both key and translation.
            var regionCount = data.Cities?.Count ?? 0;
            if (regionCount == 0 || regionCount == 1)
            {
                if (string.IsNullOrEmpty(Region) && regionCount > 0)
                {
                    Region = data.Cities[0];
                }
                RegionEdit = true;
            }
            else if (regionCount > 1)
            {
                foreach (var city in data.Cities)
                {
                    var existingRegion = RegionSource.FirstOrDefault(rs => rs.Key.Equals(city));
                    if (existingRegion == null)
                    {
                        RegionSource.Add(new KeyTranslation(RegionSource.Count, city, city));
                    }
                }

                // Prefers DefaultCity, and if the current Region matches an entry, that entry
                // overrides it.
                var regionDefault = RegionSource.FirstOrDefault(rs => rs.Translation.Equals(data.DefaultCity));
                var regionDefaultIndex = RegionSource.IndexOf(regionDefault);

                if (!string.IsNullOrEmpty(Region))
                {
                    var existingRegion = RegionSource.FirstOrDefault(rs => rs.Translation.Equals(Region));
                    if (existingRegion != null)
                    {
                        regionDefaultIndex = RegionSource.IndexOf(existingRegion);
                    }
                }

                if (RegionSource.FirstOrDefault(rs => rs.Key.Equals("Other")) == null)
                {
                    RegionSource.Add(new KeyTranslation(RegionSource.Count, "Other", Translate.GetTranslation("common.other", "Other")));
                }

                // Selects the entry when Region is empty or matches it. Otherwise a Region that is
                // not in the list stays as free text.
                if (string.IsNullOrEmpty(Region) ||
                    regionDefaultIndex > -1 && Region.Equals(RegionSource[regionDefaultIndex].Translation))
                {
                    RegionSelection = regionDefaultIndex;
                    RegionEdit = false;
                }
                else if (!string.IsNullOrEmpty(Region))
                {
                    RegionEdit = true;
                }
                else
                {
                    RegionEdit = false;
                }
            }
        }
        /// <summary>
        /// Restores the saved answers into the freshly built lists. A saved country or region is
        /// shown as free text, because the country and region lists are still empty at this point.
        /// </summary>
        private void LoadFormData()
        {
            if (!string.IsNullOrEmpty(_enumeratorService.EnumeratorInfo.Gender))
            {
                // Gender is matched by key, so a saved "Female" gives index 1. An unknown key
                // leaves the previous selection.
                var gender = GenderSource.FirstOrDefault(gs => gs.Key.Equals(_enumeratorService.EnumeratorInfo.Gender));
                if (gender != null)
                {
                    GenderSelection = GenderSource.IndexOf(gender);
                }
            }

            if (!string.IsNullOrEmpty(_enumeratorService.EnumeratorInfo.Country))
            {
                Country = _enumeratorService.EnumeratorInfo.Country;
                CountryEdit = true;
            }
            if (!string.IsNullOrEmpty(_enumeratorService.EnumeratorInfo.Region))
            {
                Region = _enumeratorService.EnumeratorInfo.Region;
                RegionEdit = true;
            }

            if (_enumeratorService.EnumeratorInfo.RegistrationQuestions != null)
            {
                // The stored answer is looked up by the current question text and mapped to an
                // index in the availability list.
                AvailabilitySelection = _enumeratorService.EnumeratorInfo.GetRegistrationQuestionAnswerIndex(AvailabilityQuestion, AvailabilitySource);
            }
            if (_enumeratorService.EnumeratorInfo?.RegistrationRoles != null)
            {
                foreach (var role in _enumeratorService.EnumeratorInfo.RegistrationRoles)
                {
                    // Marks each saved role key that exists in the list. Keys with no match are
                    // ignored.
                    var item = RoleSource.FirstOrDefault(ri => role.Equals(ri.Key));
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }

                _selectedItems = RoleSource.Where(rs => rs.IsSelected).ToList();
                UpdateRoleDisplay();
            }
        }
        /// <summary>
        /// Writes the current answers back to EnumeratorInfo. Gender and availability are written
        /// only when they have a choice. Roles are always replaced with the currently selected
        /// keys, which may be an empty list.
        /// </summary>
        private void SaveFormData()
        {
            if (GenderSelection >= 0)
            {
                var gender = GenderSource[GenderSelection];
                _enumeratorService.EnumeratorInfo.Gender = gender.Key;
            }

            // The stored value is replaced when it is null, or when the new text is non-empty and
            // different. An empty field therefore never clears a saved country.
            if (_enumeratorService.EnumeratorInfo.Country == null || !string.IsNullOrEmpty(Country) && !Country.Equals(_enumeratorService.EnumeratorInfo.Country))
            {
                _enumeratorService.EnumeratorInfo.Country = Country;
            }
            if (_enumeratorService.EnumeratorInfo.Region == null || !string.IsNullOrEmpty(Region) && !Region.Equals(_enumeratorService.EnumeratorInfo.Region))
            {
                _enumeratorService.EnumeratorInfo.Region = Region;
            }

            if (AvailabilitySelection >= 0)
            {
                // Creates the question list if it is missing, so the save call below always has a
                // list to write into.
                if (_enumeratorService.EnumeratorInfo.RegistrationQuestions == null)
                {
                    _enumeratorService.EnumeratorInfo.RegistrationQuestions = new List<GarmeRia.Package.AuthenticationEmail.Models.RegistrationQuestion>();
                }
                _enumeratorService.EnumeratorInfo.SaveRegistrationQuestionAnswer(AvailabilityQuestion, AvailabilitySelection, AvailabilitySource);
            }

            var roles = new List<string>();
            foreach (var selected in RoleSource.Where(roll => roll.IsSelected))
            {
                roles.Add(selected.Key);
            }
            _enumeratorService.EnumeratorInfo.RegistrationRoles = roles;
        }
    }
}
