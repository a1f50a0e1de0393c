/*
 * Drives one step of a registration flow that collects gender, country, region, availability and
 * one or more roles. OnAppearing builds the fixed picker lists, and LoadFormData then restores
 * earlier answers from the enumerator service. OnShow starts a location check. Its result is
 * reverse geocoded and passed to ProcessStreetDataOptions, which fills the country and region
 * pickers. Each picker keeps an index into its source list, and each setter re-announces the
 * derived display text, text colour and IsFormFilledOut. SaveFormData writes the answers back when
 * the page disappears and before ContinueAction moves to the languages view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Network.Common.Services;
using GarmeRia.Device.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.Messaging.Common.Services;
using Plugin.Permissions.Abstractions;
using System.Windows.Input;
using GarmeRia.Package.Translator;
using Xamarin.Forms;
using CATI.Core.Services;
using GarmeRia.Device.Extensions;
using CATI.Core.UI.Pages;
using CATI.Core.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Network.Common.Models;
using CATI.Core.Network;
using CATI.Core.Extensions;
using CATI.Core.UI.Components;
using GarmeRia.UI.PagesWithSubviews.Pages;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.DialogModels;

namespace CATI.Core.UI.ViewModels
{
	public class ProfileInfoGenericViewModel : CatiBodyViewModelBase
	{
		private ObservableCollection<KeyTranslation> _genderSource;
		/// <summary>
		/// -1 means no gender is chosen; the display and colour getters treat any index outside the
		/// source as unchosen.
		/// </summary>
		private int _genderSelection = -1;

		/// <summary>
		/// Starts empty and only grows: ProcessStreetDataOptions appends reverse-geocoded countries
		/// and an Other entry and never clears it.
		/// </summary>
		private ObservableCollection<KeyTranslation> _countrySource = new ObservableCollection<KeyTranslation>();
		private int _countrySelection = -1;
		/// <summary>
		/// Holds the text value that is saved and checked by IsFormFilledOut; the picker index only
		/// feeds it through OnPropertyHasChanged.
		/// </summary>
		private string _country;
		/// <summary>
		/// True when the country is entered as free text rather than picked; CountryDisplay is then
		/// empty.
		/// </summary>
		private bool _countryEdit;

		/// <summary>
		/// Same scheme as the country fields, filled from reverse-geocoded city names.
		/// </summary>
		private ObservableCollection<KeyTranslation> _regionSource = new ObservableCollection<KeyTranslation>();
		private int _regionSelection = -1;
		private string _region;
		private bool _regionEdit;

       
		/// <summary>
		/// Only location-when-in-use is used, and the same array serves the check in
		/// CheckLocationServiceAsync and the request in ActivateLocationServicesAsync.
		/// </summary>
		private Permission[] Permissions = new Permission[] { Permission.LocationWhenInUse };

		private string _availabilityQuestion;
        /// <summary>
        /// The translated question text is also passed to GetRegistrationQuestionAnswerIndex and
        /// SaveRegistrationQuestionAnswer, so loading and saving use the same string.
        /// </summary>
        public string AvailabilityQuestion
        {
            get => _availabilityQuestion;
			set => SetProperty(ref _availabilityQuestion, value);
        }

        private ObservableCollection<KeyTranslation> _availabilitySource;
		private int _availabilitySelection = -1;

		private ObservableCollection<RoleItem> _roleSource;
        /// <summary>
        /// Snapshot of the roles that had IsSelected set when the form loaded or the selector was
        /// closed; IsFormFilledOut and the role label and colour read this list, not RoleSource.
        /// </summary>
        private List<RoleItem> _selectedItems = new List<RoleItem>();
        private string _roleDisplay;

        private string _continueErrorText;

		private readonly IViewFactory _viewFactory;
		private readonly EnumeratorService _enumeratorService;
		private readonly IDeviceService _deviceService;
        private readonly ILocationRetriever _locationService;
        private readonly IRestService _restService;
        private readonly IHttpService _httpService;
		private readonly IAuthenticationSettings _authSetting;
        private readonly GarmeRia.Network.Common.Models.INetworkSettings _networkSettings;

        /// <summary>
        /// The login page's binding context is the controller that holds the shared LoginData, the
        /// back-button flag and the footer; this view model reads and changes them through it.
        /// </summary>
        private LoginPageController LoginController => ((Page?.BindingContext as LoginPageController));

		/// <summary>
		/// One-shot flag read by OnShow; it is reset there, so only the first showing after it is
		/// set runs the permission dialogs.
		/// </summary>
		public bool DoLocationCheck { get; set; }

		public ICommand ContinueCommand { get; }
		public ICommand RolesTappedCommand { get; }


        public ObservableCollection<KeyTranslation> GenderSource
		{
			get => _genderSource;
			set
			{
				// Derived properties have no backing state, so they are re-announced by name
				// whenever an input they read changes.
				if (SetProperty(ref _genderSource, value))
				{
					NotifyWatchers("GenderDisplay");
					NotifyWatchers("GenderTextColor");
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

		public int GenderSelection
		{
			get => _genderSelection;
			set
			{
				if (SetProperty(ref _genderSelection, value))
				{
					NotifyWatchers("GenderDisplay");
					NotifyWatchers("GenderTextColor");
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

		public string GenderDisplay
		{
			get
			{
				// Covers both -1 and a stale index left after the source was replaced by a shorter
				// list; for example, index 2 against a two-item list shows the select placeholder.
				if (_genderSelection < 0 || _genderSelection >= (_genderSource?.Count ?? 0))
				{
					return QuickTranslate.CommonSelect;
				}
				return _genderSource[_genderSelection].Translation;
			}
		}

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

		public ObservableCollection<KeyTranslation> CountrySource
		{
			get => _countrySource;
			set
			{
				if (SetProperty(ref _countrySource, value))
				{
					NotifyWatchers("CountryDisplay");
					NotifyWatchers("CountryTextColor");
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

		public int CountrySelection
		{
			get => _countrySelection;
			set
			{
				if (SetProperty(ref _countrySelection, value))
				{
					NotifyWatchers("CountryDisplay");
					NotifyWatchers("CountryTextColor");
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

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

		public string CountryDisplay
		{
			get
			{
				// In free text mode the picker label is blanked so that the typed Country is what
				// the user sees.
				if (CountryEdit)
				{
					return string.Empty;
				}
				else if (_countrySelection < 0 || _countrySelection >= (_countrySource?.Count ?? 0))
				{
					return QuickTranslate.CommonSelect;
				}
				return _countrySource[_countrySelection].Translation;
			}
		}

		public string Country
		{
			get => _country;
			set
			{
				if (SetProperty(ref _country, value))
				{
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

		public bool CountryEdit
		{
			get => _countryEdit;
			set
			{
				if(SetProperty(ref _countryEdit, value))
				{
					NotifyWatchers("CountryDisplay");
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

		public ObservableCollection<KeyTranslation> RegionSource
		{
			get => _regionSource;
			set
			{
				if(SetProperty(ref _regionSource, value))
				{
					NotifyWatchers("RegionDisplay");
					NotifyWatchers("RegionTextColor");
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

		public int RegionSelection
		{
			get => _regionSelection;
			set
			{
				if(SetProperty(ref _regionSelection, value))
				{
					NotifyWatchers("RegionDisplay");
					NotifyWatchers("RegionTextColor");
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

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

		public string RegionDisplay
		{
			get
			{
				// As with the country, free text mode blanks the picker label.
				if (RegionEdit)
				{
					return string.Empty;
				}
				else if (_regionSelection < 0 || _regionSelection >= (_regionSource?.Count ?? 0))
				{
					return QuickTranslate.CommonSelect;
				}
				return _regionSource[_regionSelection].Translation;
			}
		}

		public string Region
		{
			get => _region;
			set
			{
				if (SetProperty(ref _region, value))
				{
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

		public bool RegionEdit
		{
			get => _regionEdit;
			set
			{
				if(SetProperty(ref _regionEdit, value))
				{
					NotifyWatchers("RegionDisplay");
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

		public ObservableCollection<KeyTranslation> AvailabilitySource
		{
			get => _availabilitySource;
			set
			{
				if(SetProperty(ref _availabilitySource, value))
				{
					NotifyWatchers("AvailabilityDisplay");
					NotifyWatchers("AvailabilityTextColor");
					NotifyWatchers("IsFormFilledOut");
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
					NotifyWatchers("AvailabilityDisplay");
					NotifyWatchers("AvailabilityTextColor");
					NotifyWatchers("IsFormFilledOut");
				}
			}
		}

		public string AvailabilityDisplay
		{
			get
			{
				if (_availabilitySelection < 0 || _availabilitySelection >= (_availabilitySource?.Count ?? 0))
				{
					return QuickTranslate.CommonSelect;
				}
				return _availabilitySource[_availabilitySelection].Translation;
			}
		}

		public Color AvailabilityTextColor
		{
			get
			{
				if(_availabilitySelection < 0 || _availabilitySelection >= (_availabilitySource?.Count ?? 0))
				{
					return AppResourceConstants.PrimaryGray;
				}
				return AppResourceConstants.PrimaryBlack;
			}
		}

		public ObservableCollection<RoleItem> RoleSource
		{
			get => _roleSource;
			set
			{
				if(SetProperty(ref _roleSource, value))
				{
					// A new role list re-runs UpdateRoleDisplay, so the label, colour and
					// IsFormFilledOut are raised again; the label itself is built from
					// _selectedItems.
					UpdateRoleDisplay();
				}
			}
		}

		public string RoleDisplay
		{
			get
			{
                // Shows the select placeholder while no role is chosen, and otherwise the
                // comma-separated text built by UpdateRoleDisplay.
                if(_selectedItems?.Count <= 0)
				{
					return QuickTranslate.CommonSelect;
				}
				return _roleDisplay;
			}
		}

        /// <summary>
        /// Rebuilds the role label from _selectedItems and skips any item whose IsSelected is now
        /// false. For example, two selected roles give their KeyTranslation values joined as "A,
        /// B"; the separator is added only once the label is non-empty.
        /// </summary>
        private void UpdateRoleDisplay()
        {
            _roleDisplay = null;
            foreach(var role in _selectedItems)
            {
                if(role.IsSelected)
                {
                    if(!string.IsNullOrEmpty(_roleDisplay))
                    {
                        _roleDisplay += ", ";
                    }
                    _roleDisplay += role.KeyTranslation;
                }
            }
            NotifyWatchers("RoleDisplay");
            NotifyWatchers("RoleTextColor");
            NotifyWatchers("IsFormFilledOut");
        }

		public Color RoleTextColor
		{
			get
			{
                if(_selectedItems?.Count <= 0)
				{
					return AppResourceConstants.PrimaryGray;
				}
				return AppResourceConstants.PrimaryBlack;
			}
		}

        public string ContinueErrorText
		{
			get => _continueErrorText;
			set => SetProperty(ref _continueErrorText, value);
		}

        /// <summary>
        /// Needs a gender and an availability index, non-empty Country and Region text and at least
        /// one chosen role. Country and Region are checked as text, so choosing Other in a picker,
        /// which only turns on free text, leaves the form incomplete until something is typed.
        /// </summary>
        public bool IsFormFilledOut => _genderSelection > -1 &&
            !string.IsNullOrEmpty(_country) &&
            !string.IsNullOrEmpty(_region) && _availabilitySelection > -1 && (_selectedItems?.Count ?? 0) > 0;

        /// <summary>
        /// Every injected service is required, and a null throws ArgumentNullException; the base
        /// class receives the messaging, enumerator, network and sync services.
        /// </summary>
        public ProfileInfoGenericViewModel(IViewFactory viewFactory, IMessagingService msgService, EnumeratorService enumeratorService, GarmeRia.Device.Services.NetworkService networkService, SurveySyncController surveySyncController, IDeviceService deviceService, ILocationRetriever locationService, IRestService restService, IHttpService httpService, IAuthenticationSettings authSettings, GarmeRia.Network.Common.Models.INetworkSettings networkSettings) : base(msgService, enumeratorService, networkService, surveySyncController)
        {
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
			_deviceService =  deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _locationService = locationService ?? throw new ArgumentNullException(nameof(locationService)); 
            _restService = restService ?? throw new ArgumentNullException(nameof(restService)); 
            _httpService = httpService ?? throw new ArgumentNullException(nameof(httpService)); 
			_authSetting = authSettings ?? throw new ArgumentNullException(nameof(authSettings));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));

			// Neither command has a CanExecute, so Continue does its validation inside
			// ContinueAction.
			ContinueCommand = new Command(() => ContinueAction());
			RolesTappedCommand = new Command(() => RolesTappedAction());
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

			// The lists are rebuilt on each appearance. The keys Male, Female and Other are what
			// SaveFormData stores and LoadFormData matches; the translations are only shown.
			GenderSource = new ObservableCollection<KeyTranslation>()
			{
				new KeyTranslation(0, "Male", Translate.GetTranslation("common.male", "Male")),
				new KeyTranslation(1, "Female", Translate.GetTranslation("common.female", "Female")),
				new KeyTranslation(2, "Other", Translate.GetTranslation("common.other", "Other"))
			};

			AvailabilityQuestion = Translate.GetTranslation("login.profile_availability", "Are you available to work FULL-TIME or PART-TIME?");

			AvailabilitySource = new ObservableCollection<KeyTranslation>()
			{
				new KeyTranslation(0, "Full", Translate.GetTranslation("common.full_time", "Full-time")),
				new KeyTranslation(1, "Part", Translate.GetTranslation("common.part_time", "Part-time")),
				new KeyTranslation(2, "Either", Translate.GetTranslation("common.either", "Both / either"))
			};

			// Roles are recreated unselected each time, and LoadFormData then marks the saved
			// keys.
			RoleSource = new ObservableCollection<RoleItem>()
			{
				new RoleItem(0, "Operator", Translate.GetTranslation("login.profile_operator", "Operator"), Translate.GetTranslation("login.profile_operator_desc", "Operator: the one calling and conducting interview")),
				new RoleItem(1, "Supervisor", Translate.GetTranslation("login.profile_supervisor", "Supervisor"), Translate.GetTranslation("login.profile_supervisor_desc", "Supervisor: the one managing the operators")),
				new RoleItem(2, "Manager", Translate.GetTranslation("login.profile_manager", "Manager"), Translate.GetTranslation("login.profile_manager_desc", "Manager: responsible for managing both the supervisor and operators")),
			};

			// Must run after the three lists above exist, because it looks up stored keys and
			// answers in them.
			LoadFormData();
        }

		public override void OnShow()
        {
            base.OnShow();

            // Back navigation is turned off and any custom footer view is removed while this step
            // is shown.
            LoginController.IsBackAvailable = false;

            LoginController.FooterViewModel.CustomView = null;

            if (DoLocationCheck)
            {
                DoLocationCheck = false;
                if (LoginController.LoginData.Location == null)
                {
                    // IsBusy is cleared first because CheckLocationServiceAsync does nothing while
                    // it is set; the check runs on a worker thread and sends its dialogs back to
                    // the UI thread.
                    IsBusy = false;
                    Task.Run(async () => await CheckLocationServiceAsync());
                }
            }
            else if (LoginController.LoginData.Location == null)
            {
                // Without the flag, a missing location is fetched directly with no explanatory
                // dialog.
                ThreadHelper.RunOnUiThread(async () => await GetLocationAsync());
            }
        }

        /// <summary>
        /// Turns a picker choice into the text value. Picking the Other entry switches to free text
        /// and leaves Country unchanged; any other entry copies its translation into Country. In
        /// free text mode the index is ignored. Region follows the same rules.
        /// </summary>
        public override void OnPropertyHasChanged(string propertyName)
        {

            switch (propertyName)
            {
                case "CountrySelection":
                    if (!CountryEdit)
                    {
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
                case "RegionSelection":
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

            // The base handler runs after the local reaction, including for names not handled
            // here.
            base.OnPropertyHasChanged(propertyName);
        }

        public override bool OnBackButton()
        {
            // Every back press is reported as handled and nothing else happens, in line with
            // IsBackAvailable being turned off in OnShow.
            return true; // handle back
        }

        public override void OnDisappearing()
        {
			// Saving on leave keeps partial answers even when the user never pressed Continue.
			SaveFormData();

            base.OnDisappearing();
        }

        /// <summary>
        /// Only checks whether permission is already granted; the dialogs it opens either request
        /// the permission or go straight to reading the location. IsBusy guards against overlapping
        /// checks and is cleared in finally once the dialog has been queued, so the later
        /// GetLocationAsync is not refused.
        /// </summary>
        async Task CheckLocationServiceAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    var hasPermissions = await _deviceService.HasPermissionsAsync(Permissions);
                    // The permission query may finish off the UI thread, so the dialog is shown
                    // through the UI thread helper.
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
                finally { IsBusy = false; }
            }
        }

        /// <summary>
        /// Explains why location is needed. Allow requests the permission; the other two callbacks
        /// both lead to the settings prompt, so no path continues without location.
        /// </summary>
        void GetLocationMessage()
        {
            Alerts.ShowAcceptDenyWarnDialog(Page, Translate.GetTranslation("dialog.translation_services", "Location Services"),
                 Translate.GetTranslation("dialog.gps_settings_html", "To match you with a survey enumeration team, QuaviVio will ask several questions about your experience. We also require your location for the purposes of matching you with a team.<br /><br />Please allow the permission for location services to proceed.<br /><br />QuaviVio will not share or use your location for other purposes.<br /><br />If you do not allow this permission, you will not be able to proceed and will not be able to register for this application."),
                 QuickTranslate.DialogAllow, QuickTranslate.DialogDeny,
                 async () => await ActivateLocationServicesAsync(),
                 () => ShowSettingsServices(),
                 () => ShowSettingsServices());
        }

        /// <summary>
        /// Permission is already granted, so both callbacks of this single-button dialog read the
        /// location.
        /// </summary>
        void HasLocationMessage()
        {
            Alerts.ShowConfirmWarnDialog(Page, Translate.GetTranslation("dialog.info", "Info"),
                 Translate.GetTranslation("dialog.info_settings_html", "To match you with a survey enumeration team, QuaviVio will ask several questions about your experience and collect your location.<br /><br />QuaviVio will not share or use your location for other puposes."),
                 QuickTranslate.DialogOk,
                 async () => await GetLocationAsync(),
                 async () => await GetLocationAsync());
        }

        /// <summary>
        /// Prompts for the permission if needed; any status other than Granted sends the user to
        /// the settings prompt.
        /// </summary>
        async Task ActivateLocationServicesAsync()
        {
            var status = await _deviceService.GetAndRequestPermissionStatusAsync(Permissions);
            if (status == PermissionStatus.Granted)
            {
                await GetLocationAsync();
            }
            else
            {
                ShowSettingsServices();
            }
        }

        /// <summary>
        /// Reads the position at medium accuracy, guarded by IsBusy so that overlapping calls are
        /// dropped, and chooses what to show from the error value.
        /// </summary>
        async Task GetLocationAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    // Starts as Unavailable so that a failed read ends in the unsupported-device
                    // path.
                    var location = new LocationResponse() { Error = LocationError.Unavailable };
                    try
                    {
                        location = await _locationService.GetLocationAsync(LocationAccuracy.Medium);
                    }
                    catch (Exception ex)
                    {
                        Log.Critical("Getting location failed for an un-caught reason", ex);
                        // Any exception is logged and handled like an unavailable service.
                        location = new LocationResponse() { Error = LocationError.Unavailable };
                    }

                    switch (location.Error)
                    {
                        case LocationError.None:
                            
                            // The raw position is stored on the shared login data before reverse
                            // geocoding, so OnShow will not ask again even if the lookup returns
                            // nothing.
                            LoginController.LoginData.Location = location.Location;
                            // Reverse Geo Code the information for Country, City 
                            var reverseInfo = await ReverseGeoLocationAsync(true, location.Location.Latitude, location.Location.Longitude);
                            // ReverseGeoLocationAsync returns null when the request does not
                            // succeed, so only a returned result is passed to
                            // ProcessStreetDataOptions.
                            if (reverseInfo != null)
                            {
                                ProcessStreetDataOptions(reverseInfo);
                            }
                            break;
                        case LocationError.Disabled:
                            // Cleared before the settings prompt opens rather than waiting for
                            // finally.
                            IsBusy = false;
                            ShowSettingsServices();
                            break;
                        case LocationError.Unavailable:
                            // Treats the device as unable to supply a location at all.
                            NotSupportedMessage();
                            break;
                        case LocationError.PositionError:
                            // Settings opens the app settings. Retry re-enters GetLocationAsync,
                            // which proceeds only once IsBusy has been reset by this call's
                            // finally.
                            Alerts.ShowAcceptDenyWarnDialog(Page, QuickTranslate.DialogError,
                                   Translate.GetTranslation("dialog.error_gps_off", "Location Services are not turned on, please turn them on and try again."),
                                   QuickTranslate.Settings, Translate.GetTranslation("dialog.retry", "Retry"),
                                   () => GotoSettings(), 
                                   async () => await GetLocationAsync(), 
                                   () => ShowSettingsServices());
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
        /// Asks the API for street data around the point in the loaded culture and condenses it.
        /// ignoreIsBusy lets a caller that already holds IsBusy, such as GetLocationAsync, call in
        /// without being refused and without this method clearing the flag for it. The result is
        /// null when the call is refused because IsBusy is set, or when the response is not a
        /// success.
        /// </summary>
        async Task<StreetDataConcentrated> ReverseGeoLocationAsync(bool ignoreIsBusy, double lat, double lon)
        {
            StreetDataConcentrated result = null;
            if (ignoreIsBusy || !IsBusy)
            {
                if (!ignoreIsBusy)
                    IsBusy = true;
                try
                {
                    var request = new RequestLocationStreetData(lat, lon, Translate.GetLoadedCulture(), 50000);
                    // Uses the configured API endpoint and the app auth token from the
                    // authentication settings.
                    ResponseLocationStreetData response = await request.DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _authSetting.AppAuthToken);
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
                        IsBusy = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Both callbacks show this same dialog again, so it cannot be dismissed.
        /// </summary>
        void NotSupportedMessage()
        {
            Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError,
                 Translate.GetTranslation("dialog.error_gps_unsupported", "This device does not support location based services and will not work for QuaviVio Interviewer"),
                 QuickTranslate.DialogOk, 
                 () => NotSupportedMessage(), 
                 () => NotSupportedMessage());
        }

        /// <summary>
        /// The prompt has a single Settings button, and both of its callbacks open the app
        /// settings.
        /// </summary>
        void ShowSettingsServices()
        {
            Alerts.ShowConfirmWarnDialog(Page, Translate.GetTranslation("settings.require_permissions_failure_title", "Allow/Accept Permissions"),
                                         Translate.GetTranslation("settings.require_permissions_failure_html", "<strong>You have not allowed/accepted the app permissions that it needs to work propery.</strong><br /><br />Please Accept the permissions to continue."),
                                         QuickTranslate.Settings, () => GotoSettings(), () => GotoSettings());
        }

        void GotoSettings()
        {
            // Opens the system settings page for the package name taken from the app config.
            _deviceService.LaunchAppSettingsAsync(CatiApp.Config.AppPackageName);
        }

        /// <summary>
        /// Shows the error text and stays on the page while any section is missing; otherwise it
        /// saves and swaps the body to the languages step.
        /// </summary>
        void ContinueAction()
        {
            if (!IsFormFilledOut)
            {
                ContinueErrorText = Translate.GetTranslation("settings.error_missing_info", "You have to provide information for all sections to continue");
                return;
            }
            SaveFormData();
            View view = _viewFactory.GetView<ProfileInfoLanguagesViewModel>();
            PageController.LoadBody(view);
        }

        void RolesTappedAction()
        {
            // The selector is bound to the same RoleSource items, so toggles in it change
            // IsSelected here directly; only DoneAction copies them into _selectedItems.
            var viewModel = new RoleSelectorViewModel()
            {
                Roles = RoleSource,
                DoneCommand = new Command(() => DoneAction())
            };

            var roleSelector = new RoleSelector()
            {
                BindingContext = viewModel
            };

            // Shown as an alert subview over the page, which DoneAction closes through
            // Page.HideAlert.
            PageController.LoadSubview(GarmeRia.UI.PagesWithSubviews.Enumerations.SubviewType.Alert, roleSelector);
        }

        void DoneAction()
        {
            Page.HideAlert();
            // List membership is fixed here, while UpdateRoleDisplay still rechecks IsSelected on
            // each item.
            _selectedItems = RoleSource.Where(rs => rs.IsSelected).ToList();
			UpdateRoleDisplay();
        }

        /// <summary>
        /// Merges reverse-geocoded options into the country and region pickers and chooses between
        /// picker and free text for each. With zero or one candidate, the field becomes free text
        /// and is prefilled with the single candidate only if nothing was entered. With several,
        /// new entries are appended and Other is added once. The picker is used when the text is
        /// empty or equals the chosen entry; a typed value that is not in the list stays as free
        /// text.
        /// </summary>
        void ProcessStreetDataOptions(StreetDataConcentrated data)
        {
            #region Country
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
                foreach (var country in data.Countries)
                {
                    // Countries are de-duplicated by code, so repeated calls add only codes not
                    // seen before; each new entry's index is the list count at the time it is
                    // added.
                    var existing = CountrySource.FirstOrDefault(cs => cs.Key.Equals(country.CountryCode));
                    if (existing == null)
                    {
                        CountrySource.Add(new KeyTranslation(CountrySource.Count, country.CountryCode, country.Country));
                    }
                }
                // The default index is -1 when DefaultCountry matches no translation.
                var def = CountrySource.FirstOrDefault(cs => cs.Translation.Equals(data.DefaultCountry));
                var defIndex = CountrySource.IndexOf(def);
                if (!string.IsNullOrEmpty(Country))
                {
                    // A previously entered country that matches an entry overrides the default.
                    // Example: with entries France and Germany, default Germany and Country
                    // "France", the index becomes 0 and the picker selects France.
                    var existing = CountrySource.FirstOrDefault(cs => cs.Translation.Equals(Country));
                    if (existing != null)
                    {
                        defIndex = CountrySource.IndexOf(existing);
                    }  
                }
                // Other goes after the candidates added so far and is never duplicated; countries
                // added on a later call land after it.
                var other = CountrySource.FirstOrDefault(cs => cs.Key.Equals("Other"));
                if (other == null)
                {
                    CountrySource.Add(new KeyTranslation(CountrySource.Count, "Other", Translate.GetTranslation("common.other", "Other")));
                }

                // Example: Country "Spain" is not in the list, so the default index is kept;
                // "Spain" differs from that entry, so free text stays on with "Spain". An empty
                // Country selects the default, and the CountrySelection case in
                // OnPropertyHasChanged copies that entry's translation into Country.
                if (string.IsNullOrEmpty(Country) || (defIndex > -1 && Country.Equals(CountrySource[defIndex].Translation)))
                {
                    CountrySelection = defIndex;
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
            #endregion

            #region Region
            // Cities follow the country rules, except that each name is used as both the key and
            // the displayed text.
            var citiesCount = data.Cities?.Count ?? 0;
            if (citiesCount == 0 || citiesCount == 1)
            {
                if (string.IsNullOrEmpty(Region) && citiesCount > 0)
                {
                    Region = data.Cities[0];
                }
                RegionEdit = true;
            }
            else if (citiesCount > 1)
            {
                foreach (var city in data.Cities)
                {
                    var existing = RegionSource.FirstOrDefault(rs => rs.Key.Equals(city));
                    if (existing == null)
                    {
                        RegionSource.Add(new KeyTranslation(RegionSource.Count, city, city));
                    }
                }
                var def = RegionSource.FirstOrDefault(rs => rs.Translation.Equals(data.DefaultCity));
                var defIndex = RegionSource.IndexOf(def);
                if (!string.IsNullOrEmpty(Region))
                {
                    var existing = RegionSource.FirstOrDefault(rs => rs.Translation.Equals(Region));
                    if (existing != null)
                    {
                        defIndex = RegionSource.IndexOf(existing);
                    }
                }
                var other = RegionSource.FirstOrDefault(rs => rs.Key.Equals("Other"));
                if (other == null)
                {
                    RegionSource.Add(new KeyTranslation(RegionSource.Count, "Other", Translate.GetTranslation("common.other", "Other")));
                }

                // && binds tighter than ||, so this has the same shape as the country condition.
                if (string.IsNullOrEmpty(Region) || defIndex > -1 && Region.Equals(RegionSource[defIndex].Translation))
                {
                    RegionSelection = defIndex;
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
            #endregion

       
        }

		/// <summary>
		/// Restores saved answers from the enumerator info. Gender is matched by key, and a key not
		/// in the list leaves no selection. Country and Region, when present, are restored as free
		/// text, and ProcessStreetDataOptions can switch them to a picker later. Roles are marked
		/// on RoleSource and then copied into _selectedItems.
		/// </summary>
		void LoadFormData()
		{
			if (!string.IsNullOrEmpty(_enumeratorService.EnumeratorInfo.Gender))
			{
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
				// Availability is restored only when some registration questions were saved, and
				// the answer is looked up by the question text.
				AvailabilitySelection = _enumeratorService.EnumeratorInfo.GetRegistrationQuestionAnswerIndex(AvailabilityQuestion, AvailabilitySource);
            }

			if (_enumeratorService.EnumeratorInfo?.RegistrationRoles != null)
			{
				foreach (var role in _enumeratorService.EnumeratorInfo.RegistrationRoles)
				{
					// Saved role keys without a matching item are skipped.
					var item = RoleSource.FirstOrDefault(ri => role.Equals(ri.Key));
					if(item != null)
					{
						item.IsSelected = true;
					}
				}
                _selectedItems = RoleSource.Where(rs => rs.IsSelected).ToList();
                UpdateRoleDisplay();
			}
		}

		/// <summary>
		/// Writes the current answers to the shared enumerator info; it runs when the page
		/// disappears and before continuing.
		/// </summary>
		void SaveFormData()
		{
			// An unchosen gender leaves the stored one untouched.
			if (GenderSelection >= 0)
			{
				var gender = GenderSource[GenderSelection];
				_enumeratorService.EnumeratorInfo.Gender = gender.Key;
			}

			// A stored null is always replaced, even by a null or empty Country; a stored value is
			// replaced only by a different non-empty Country. Example: with "France" stored and
			// Country empty, "France" is kept.
			if (_enumeratorService.EnumeratorInfo.Country == null || (!string.IsNullOrEmpty(Country) && !Country.Equals(_enumeratorService.EnumeratorInfo.Country)))
			{
				_enumeratorService.EnumeratorInfo.Country = Country;
			}

			if (_enumeratorService.EnumeratorInfo.Region == null || (!string.IsNullOrEmpty(Region) && !Region.Equals(_enumeratorService.EnumeratorInfo.Region)))
			{
				_enumeratorService.EnumeratorInfo.Region = Region;
			}

			if (AvailabilitySelection >= 0)
			{
				// Ensures RegistrationQuestions is non-null before the answer is saved into it.
				if (_enumeratorService.EnumeratorInfo.RegistrationQuestions == null)
				{
					_enumeratorService.EnumeratorInfo.RegistrationQuestions = new List<GarmeRia.Package.AuthenticationEmail.Models.RegistrationQuestion>();
				}
				_enumeratorService.EnumeratorInfo.SaveRegistrationQuestionAnswer(AvailabilityQuestion, AvailabilitySelection, AvailabilitySource);
			}

			// Roles are read from the IsSelected flags on RoleSource rather than from
			// _selectedItems. The stored list is replaced every time, so having no selection saves
			// an empty list.
			List<string> roles = new List<string>();
			foreach (var role in RoleSource.Where(rs => rs.IsSelected))
			{
                roles.Add(role.Key);

            }
			_enumeratorService.EnumeratorInfo.RegistrationRoles = roles;
		}
	}
}
