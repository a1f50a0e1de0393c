/*
 * A developer settings screen model that shows debug switches, the API endpoint choice, extra poll
 * ids and translator debug flags, and runs a set of diagnostic actions. Most toggles read and
 * write CatiApp.Config or SurveyConfig directly and raise change notices by hand, while page-local
 * values go through SetProperty. OnAppearing copies config into the bound properties and ends with
 * UpdateUi. OnPropertyHasChanged reacts to endpoint selection and translator flag changes.
 * OnDisappearing writes the version, translator flags and extra polls back and saves them through
 * the interviewer app service. The commands cover server checks, a gRPC test call, translation
 * update and export, location and phone-state services, notifications, thread tests and exception
 * tests, several of them guarded by IsBusy.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Network.gRPC.Network;
using GarmeRia.Package.Survey;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.Package.Translator;
using GarmeRia.Package.TranslatorFamilyLocalizations.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;
using Log = GarmeRia.Core.Log;
using Translate =  GarmeRia.Package.Translator.Translate;

namespace CATI.Core.UI.Pages.Settings
{
    /// <summary>
    /// Holds no endpoint or poll state of its own between visits. Each appearance reloads from
    /// config and network settings, and each disappearance saves back, so edits made here reach
    /// config only when the page is left.
    /// </summary>
    public class DeveloperViewModel : CatiBodyViewModelBase
    {
        /// <summary>
        /// SelectedEndpoint is a position in this list, not the leading number of an entry. Those
        /// numbers are not in list order, and nothing in this class reads them. Custom has to stay
        /// last: ScanEndpointList falls back to the last position for any address no entry matches.
        /// OnPropertyHasChanged makes the endpoint editable only for an entry whose Uri is null.
        /// </summary>
        public IList<EndpointItem> EndpointList { get; } = new List<EndpointItem>()
        {
            new EndpointItem(0, "App", "https://api-mobile.example"),
            new EndpointItem(4, "Staging", "https://api-mobile-staging.example"),
            new EndpointItem(1, "Int", "https://api-mobile-int.example"),
            new EndpointItem(2, "Dev", "https://api-mobile-dev.example"),
            new EndpointItem(3, "Custom")
        };

        /// Services
        private readonly IViewFactory _viewFactory;
        /// <summary>
        /// Source of the app and public directories shown on the page; the public directory is also
        /// the export target for translations.
        /// </summary>
        private readonly IFileSystemMobile _fileSystem;
        /// <summary>
        /// Also passed to the base class. Here it sends the exit message and is handed to the
        /// location service when that service starts.
        /// </summary>
        private readonly IMessagingService _messagingService;
        /// IServices
        private readonly IHttpService _httpService;
        /// <summary>
        /// Used by the UTC date check, the time variance check and the full translation update.
        /// </summary>
        private readonly IRestService _restService;
        /// <summary>
        /// Used only by the full translation update.
        /// </summary>
        private readonly IGrpcService _grpcService;
        /// <summary>
        /// Holds the live API endpoint, the gRPC endpoint and the auth provider. Writing
        /// ApiEndpoint here changes the address that later requests use.
        /// </summary>
        private readonly INetworkSettings _networkSettings;
        /// <summary>
        /// Shows the immediate OS notification and schedules the delayed one.
        /// </summary>
        private readonly IAppCommunications _appCommunications;
        /// <summary>
        /// Shows the short device popups and starts or stops phone call state messaging; also
        /// supplies IsPhoneStateRunning.
        /// </summary>
        private readonly IDeviceService _deviceService;
        /// <summary>
        /// Started and stopped by StartOrStopServiceActionAsync; its IsServiceRunning seeds
        /// IsLocationServiceRunning on each appearance.
        /// </summary>
        private readonly ILocationService _locationService;
        /// Other Services
        private readonly InterviewerAppService _interviewerAppService;
        /// <summary>
        /// Stored but not used by any member of this class.
        /// </summary>
        private readonly InterviewerPollManager _interviewerPollManager;
        /// <summary>
        /// Read in UpdateUi only for GpVersion.
        /// </summary>
        private readonly SurveyProcessor _surveyProcessor;
        /// <summary>
        /// Stored but not used by any member of this class.
        /// </summary>
        private readonly SurveyDatabase _surveyDatabase;

        /// <summary>
        /// Built once in the constructor and reused for every gRPC test call, so repeated presses
        /// share one handler instead of creating a new one each time.
        /// </summary>
        private HttpMessageHandler _grpcMsgHandler;

        /// <summary>
        /// Every command below is created in the constructor and bound by the view. The async ones
        /// wrap their Task method in an async lambda, so the Command itself does not wait for the
        /// work to finish.
        /// </summary>
        public ICommand ExitCommand { get; }
        public ICommand SetEndpointCommand { get; }
        public ICommand AddPollIdCommand { get; }
        public ICommand RemovePollCommand { get; }
        public ICommand ResetCommand { get; }
        public ICommand SupportCommand { get; }
        public ICommand SupportAndZipCommand { get; }
        public ICommand CheckServerCommand { get; }
        public ICommand CheckServerTimeOffsetCommand { get; }
        public ICommand GrpcRequestCommand { get; }
        public ICommand ExportTranslationsCommand { get; }
        public ICommand FullTranslationUpdateCommand { get; }
        public ICommand StartOrStopLocationServiceCommand { get; }
        public ICommand StartOrStopListeningPhoneStateCommand { get; }
        public ICommand SendNotificationCommand { get; }
        public ICommand ScheduleNotificationCommand { get; }
        public ICommand CallModeCommand { get; }
        public ICommand ResetDatabaseCommand { get; }
        public ICommand UiThreadCommand { get; }
        public ICommand BackgroundThreadCommand { get; }
        public ICommand RecordingCommand { get; }
        public ICommand LogExceptionCommand { get; }
        public ICommand ThrowExceptionCommand { get; }

        /// <summary>
        /// Refreshed from the survey processor on every UpdateUi call; shown read-only.
        /// </summary>
        private string _gpProcessorVersion;
        public string GpProcessorVersion
        {
            get => _gpProcessorVersion;
            set => SetProperty(ref _gpProcessorVersion, value);
        }

        /// <summary>
        /// Filled from the file system service on each OnAppearing.
        /// </summary>
        private string _appPath;
        public string AppPath
        {
            get => _appPath;
            set => SetProperty(ref _appPath, value);
        }

        private string _publicPath;
        public string PublicPath
        {
            get => _publicPath;
            set => SetProperty(ref _publicPath, value);
        }

        /// <summary>
        /// Starts from the configured AppVersion. OnDisappearing parses the text back as an int, so
        /// "650" is stored as 650, while non-numeric text such as "6.5" leaves the config value
        /// unchanged.
        /// </summary>
        private string _versionString = CatiApp.Config.AppVersion.ToString();
        public string VersionString
        {
            get => _versionString;
            set => SetProperty(ref _versionString, value);
        }

        /// <summary>
        /// The address being edited or shown. It reaches config and network settings only through
        /// SetEndpointAction, EndPointChanged or ResetAction, not when the property is set.
        /// </summary>
        private string _endpoint;
        public string Endpoint
        {
            get => _endpoint;
            set => SetProperty(ref _endpoint, value);
        }

        /// <summary>
        /// True only while the selected list entry has no Uri, which lets the user type a custom
        /// address.
        /// </summary>
        private bool _endpointEditable;
        public bool EndpointEditable
        {
            get => _endpointEditable;
            set => SetProperty(ref _endpointEditable, value);
        }

        /// <summary>
        /// A position in EndpointList. UpdateUi sets it from ScanEndpointList, which keeps it in
        /// range, and OnPropertyHasChanged uses it as an index to pick the address.
        /// </summary>
        private int _selectedEndpoint;
        public int SelectedEndpoint
        {
            get => _selectedEndpoint;
            set => SetProperty(ref _selectedEndpoint, value);
        }

        private string _addPollId;
        public string AddPollId
        {
            get => _addPollId;
            set => SetProperty(ref _addPollId, value);
        }

        /// <summary>
        /// The working copy of the extra poll ids, built fresh in OnAppearing and written to config
        /// in OnDisappearing.
        /// </summary>
        private ObservableCollection<string> _extraPolls;
        public ObservableCollection<string> ExtraPolls
        {
            get => _extraPolls;
            set
            {
                // The count is synced only when a different collection instance is assigned. Add,
                // Remove and Clear on the collection do not pass through here, so the methods that
                // change it in place set ExtraPollIdCount themselves.
                if (SetProperty(ref _extraPolls, value))
                {
                    ExtraPollIdCount = value?.Count ?? 0;
                }
            }
        }

        private int _extraPollIdCount;
        public int ExtraPollIdCount
        {
            get => _extraPollIdCount;
            set => SetProperty(ref _extraPollIdCount, value);
        }

        /// <summary>
        /// Backed by config, not a field, so SetProperty cannot be used. The setter compares
        /// against config and raises notices for DebugMode and for State, StateColor and IsDebug,
        /// whose values are derived from it.
        /// </summary>
        public bool DebugMode
        {
            get => CatiApp.Config.Debug;
            set
            {
                if (CatiApp.Config.Debug != value)
                {
                    CatiApp.Config.Debug = value;
                    NotifyWatchers(nameof(DebugMode));
                    NotifyWatchers(nameof(State));
                    NotifyWatchers(nameof(StateColor));
                    NotifyWatchers(nameof(IsDebug));
                }
            }
        }

        /// <summary>
        /// Derived from DebugMode with no backing field; they update only through the notices
        /// raised in DebugMode's setter.
        /// </summary>
        public string State => DebugMode ? "ON" : "OFF";
        public Color StateColor => DebugMode ? Color.Red : Color.Green;

        /// <summary>
        /// Accepts any value here. A zero or negative count is replaced with the default when the
        /// page is left, so 0 becomes THROTTLE_COUNT_DEFULT in OnDisappearing.
        /// </summary>
        public int ThrottleCount
        {
            get => CatiApp.Config.ThrottlePollCount;
            set
            {
                if (CatiApp.Config.ThrottlePollCount != value)
                {
                    CatiApp.Config.ThrottlePollCount = value;
                    NotifyWatchers(nameof(ThrottleCount));
                }
            }
        }

        public bool ShowUpgradeLink
        {
            get => CatiApp.Config.ShowUpgradeLink;
            set
            {
                if (CatiApp.Config.ShowUpgradeLink != value)
                {
                    CatiApp.Config.ShowUpgradeLink = value;
                    NotifyWatchers(nameof(ShowUpgradeLink));
                }
            }
        }

        public bool ForceNda
        {
            get => CatiApp.Config.ForceNda;
            set
            {
                if (CatiApp.Config.ForceNda != value)
                {
                    CatiApp.Config.ForceNda = value;
                    NotifyWatchers(nameof(ForceNda));
                }
            }
        }

        public bool ForceProfileInfo
        {
            get => CatiApp.Config.ForceProfileInfo;
            set
            {
                if (CatiApp.Config.ForceProfileInfo != value)
                {
                    CatiApp.Config.ForceProfileInfo = value;
                    NotifyWatchers(nameof(ForceProfileInfo));
                }
            }
        }

        public bool ForceBillingVisible
        {
            get => CatiApp.Config.ForceVisibleBilling;
            set
            {
                if (CatiApp.Config.ForceVisibleBilling != value)
                {
                    CatiApp.Config.ForceVisibleBilling = value;
                    NotifyWatchers(nameof(ForceBillingVisible));
                }
            }
        }

        public bool SkipNumberDialer
        {
            get => CatiApp.Config.SkipNumberDialer;
            set
            {
                if (CatiApp.Config.SkipNumberDialer != value)
                {
                    CatiApp.Config.SkipNumberDialer = value;
                    NotifyWatchers(nameof(SkipNumberDialer));
                }
            }
        }

        public bool SkipNumberValidation
        {
            get => CatiApp.Config.SkipNumberValidation;
            set
            {
                if (CatiApp.Config.SkipNumberValidation != value)
                {
                    CatiApp.Config.SkipNumberValidation = value;
                    NotifyWatchers(nameof(SkipNumberValidation));
                }
            }
        }

        public bool IgnoreBillingTimeRestraint
        {
            get => CatiApp.Config.IgnoreBillingTimeRestraint;
            set
            {
                if (CatiApp.Config.IgnoreBillingTimeRestraint != value)
                {
                    CatiApp.Config.IgnoreBillingTimeRestraint = value;
                    NotifyWatchers(nameof(IgnoreBillingTimeRestraint));
                }
            }
        }

        /// <summary>
        /// These two go through SurveyConfig's setter methods rather than a property assignment;
        /// the compare-then-notify pattern is the same as for the config-backed flags.
        /// </summary>
        public bool WriteHtml
        {
            get => SurveyConfig.WriteHtmlFile;
            set
            {
                if (SurveyConfig.WriteHtmlFile != value)
                {
                    SurveyConfig.SetWriteHtmlFile(value);
                    NotifyWatchers(nameof(WriteHtml));
                }
            }
        }

        public bool ShowQuestionAnswers
        {
            get => SurveyConfig.ShowAnswers;
            set
            {
                if (SurveyConfig.ShowAnswers != value)
                {
                    SurveyConfig.SetShowAnswers(value);
                    NotifyWatchers(nameof(ShowQuestionAnswers));
                }
            }
        }

        /// <summary>
        /// Keys and dashes exclusive: turning keys on forces dashes off. Turning either off leaves
        /// the other as it is.
        /// </summary>
        private bool _showTransKeys;
        public bool ShowTransKeys
        {
            get => _showTransKeys;
            set
            {
                // Recursion stops after one step. Setting keys true sets dashes to false, and the
                // dashes setter only clears keys when its new value is true.
                if (SetProperty(ref _showTransKeys, value) && _showTransKeys)
                {
                    ShowTransDashes = false;
                }
            }
        }

        /// <summary>
        /// Mirror of ShowTransKeys. Turning dashes on clears keys, and the keys setter does not
        /// touch dashes when it is set to false.
        /// </summary>
        private bool _showTransDashes;
        public bool ShowTransDashes
        {
            get => _showTransDashes;

            set
            {
                if (SetProperty(ref _showTransDashes, value))
                {
                    if (value)
                    {
                        ShowTransKeys = false;
                    }
                }
            }
        }

        /// <summary>
        /// A page-local field that starts false for each new instance and is not read back from the
        /// translator in UpdateUi. Its translator flag is added or removed in OnPropertyHasChanged.
        /// </summary>
        private bool _sendHtmlErrors;
        public bool SendHtmlErrors
        {
            get => _sendHtmlErrors;
            set => SetProperty(ref _sendHtmlErrors, value);
        }

        /// <summary>
        /// Mirrors the location service. It is read from the service on each appearance and then
        /// kept from the start and stop results.
        /// </summary>
        private bool _isLocationServiceRunning;
        public bool IsLocationServiceRunning
        {
            get => _isLocationServiceRunning;
            set => SetProperty(ref _isLocationServiceRunning, value);
        }

        /// <summary>
        /// Mirrors the device service's phone state listening. It is read on appearance and set
        /// after each start or stop.
        /// </summary>
        private bool _isPhoneStateRunning;
        public bool IsPhoneStateRunning
        {
            get => _isPhoneStateRunning;
            set => SetProperty(ref _isPhoneStateRunning, value);
        }


        /// <summary>
        /// The four dependencies handed only to the base class are not null-checked here.
        /// msgService is both passed to the base and kept as _messagingService.
        /// </summary>
        public DeveloperViewModel(Info info, IMessagingService msgService, EnumeratorService enumeratorService, 
            NetworkService networkService, SurveySyncController surveySyncController, IViewFactory viewFactory, 
            IFileSystemMobile fileSystem, IHttpService httpService, IRestService restService, IGrpcService grpcService,
            INetworkSettings networkSettings, IAppCommunications appCommunications,IDeviceService deviceService, ILocationService locationService,
            InterviewerAppService interviewerService, InterviewerPollManager interviewerPollManager,
            SurveyProcessor surveyProcessor, SurveyDatabase surveyDatabase) 
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            // Every dependency stored by this class throws ArgumentNullException when null, so the
            // command and lifecycle methods can use these fields without checks.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _messagingService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _httpService = httpService ?? throw new ArgumentNullException(nameof(httpService));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _grpcService = grpcService ?? throw new ArgumentNullException(nameof(grpcService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _appCommunications = appCommunications ?? throw new ArgumentNullException(nameof(appCommunications));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _locationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
            _interviewerAppService = interviewerService ?? throw new ArgumentNullException(nameof(interviewerService));
            _interviewerPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));
            _surveyDatabase = surveyDatabase ?? throw new ArgumentNullException(nameof(surveyDatabase));

            // Seeds Endpoint before the first OnAppearing, which reads it again and then runs
            // UpdateUi to match the list selection.
            Endpoint = _networkSettings.ApiEndpoint;

            ExitCommand = new Command(() => { ExitAction(); });
            SetEndpointCommand = new Command(() => { SetEndpointAction(); });
            AddPollIdCommand = new Command(() => { AddPollIdAction(); });
            RemovePollCommand = new Command(RemovePollId);
            ResetCommand = new Command(ResetAction);
            SupportCommand = new Command(async () => { await SupportActionAsync(); });
            SupportAndZipCommand = new Command(async () => { await SupportAndZipActionAsync(); });
            CheckServerCommand = new Command(async () => { await CheckServerActionAsync(); });
            CheckServerTimeOffsetCommand = new Command(() => { CheckServerTimeOffsetAction(); });
            GrpcRequestCommand = new Command(() => { GrpcRequestAction(); });
            FullTranslationUpdateCommand = new Command(async () => { await FullTranslationUpdateActionAsync(); });
            ExportTranslationsCommand = new Command(async () => { await ExportTranslationsActionAsync(); });
            StartOrStopLocationServiceCommand = new Command(async () => { await StartOrStopServiceActionAsync(); });
            StartOrStopListeningPhoneStateCommand = new Command(async () => { await StartOrStopListeningPhoneStateActionAsync(); });
            SendNotificationCommand = new Command(async () => { await SendNotificationActionAsync(); });
            ScheduleNotificationCommand = new Command(async () => { await ScheduleNotificationActionAsync(); });
            CallModeCommand = new Command(async () => { await CallModeAction(); });
            ResetDatabaseCommand = new Command(ResetDatabaseAction);
            BackgroundThreadCommand = new Command(BackgroundThreadAction);
            UiThreadCommand = new Command(UiThreadAction);
            RecordingCommand = new Command(RecordingAction);
            LogExceptionCommand = new Command(async () => { await LogExceptionActionAsync(); });
            ThrowExceptionCommand = new Command(async () => { await ThrowExceptionActionAsync(); });

            // Built after the commands, but before any of them can run from the view, so
            // GrpcRequestAction always finds a handler.
            var grpcMessageHandler = new GarmeRia.Network.gRPC.Service.GrpcMessageHandlerXamarin();
            _grpcMsgHandler = grpcMessageHandler.GetGrpcMessageHandler();

        }

        /// <summary>
        /// Reloads every config-backed value so changes made elsewhere since the last visit are
        /// shown.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            DebugMode = CatiApp.Config.Debug;
            // A copy of the config list is built so that add and remove act on this collection
            // only until OnDisappearing writes it back. A null config list gives an empty
            // collection.
            var extraPolls = new ObservableCollection<string>();
            if (CatiApp.Config.ExtraPollIds != null)
            {
                foreach (var item in CatiApp.Config.ExtraPollIds)
                {
                    extraPolls.Add(item);
                }
            }
            ExtraPolls = extraPolls;
            Endpoint = _networkSettings.ApiEndpoint;
            AppPath = _fileSystem.GetAppDirectory();
            PublicPath = _fileSystem.GetPublicDirectory();
            IsLocationServiceRunning = _locationService.IsServiceRunning;
            IsPhoneStateRunning = _deviceService.IsPhoneStateRunning;
            // Runs last so the endpoint selection and translator checkboxes are worked out from
            // the Endpoint and flags just loaded.
            UpdateUi();
        }

        /// <summary>
        /// Loads the settings home body in place of this page and returns true.
        /// </summary>
        public override bool OnBackButton()
        {
            var body = _viewFactory.GetView<SettingsHomeViewModel>();
            PageController.LoadBody(body);
            return true;
        }

        /// <summary>
        /// Handles the properties whose changes must be pushed outward. Each translator case adds
        /// or removes one global debug flag and then calls QuickTranslate.LanguageChanged.
        /// </summary>
        public override void OnPropertyHasChanged(string propertyName)
        {
            base.OnPropertyHasChanged(propertyName);
            switch (propertyName)
            {
                case nameof(SelectedEndpoint):
                    // Safe to index, because SelectedEndpoint is only set from ScanEndpointList or
                    // to 0. Picking a fixed entry copies its Uri into Endpoint and locks editing.
                    // Picking an entry with no Uri keeps the typed address and unlocks the field.
                    var e = EndpointList[SelectedEndpoint];
                    if (e.Uri != null)
                    {
                        Endpoint = e.Uri;
                        EndpointEditable = false;
                    }
                    else
                    {
                        EndpointEditable = true;
                    }
                    break;
                case nameof(ShowTransDashes):

                    if (ShowTransDashes)
                    {
                        Translate.AddDebuggingFlag(TranslateDebugFlag.ShowKeyOnlyDash);
                    }
                    else
                    {
                        Translate.RemoveDebuggingFlag(TranslateDebugFlag.ShowKeyOnlyDash);
                    }

                    QuickTranslate.LanguageChanged();
                    break;
                case nameof(ShowTransKeys):

                    if (ShowTransKeys)
                    {
                        Translate.AddDebuggingFlag(TranslateDebugFlag.ShowKeyOnly);
                    }
                    else
                    {
                        Translate.RemoveDebuggingFlag(TranslateDebugFlag.ShowKeyOnly);
                    }

                    QuickTranslate.LanguageChanged();

                    break;
                case nameof(SendHtmlErrors):

                    if (SendHtmlErrors)
                    {
                        Translate.AddDebuggingFlag(TranslateDebugFlag.ShowHtmlErrors);
                    }
                    else
                    {
                        Translate.RemoveDebuggingFlag(TranslateDebugFlag.ShowHtmlErrors);
                    }

                    QuickTranslate.LanguageChanged();

                    break;
            }
        }

        /// <summary>
        /// Order matters: every config value is set first and SaveCatiDebugSettings runs last, so
        /// the saved settings hold all of this page's edits.
        /// </summary>
        public override void OnDisappearing()
        {
            if (CatiApp.Config.ThrottlePollCount <= 0)
            {
                CatiApp.Config.ThrottlePollCount = InterviewerAppService.THROTTLE_COUNT_DEFULT;
            }

            if (!string.IsNullOrEmpty(VersionString))
            {
                var version = CatiApp.Config.AppVersion;
                // TryParse writes its result into version even when it fails, but version is only
                // stored on success, so bad text never changes the config.
                if (int.TryParse(VersionString, out version))
                {
                    CatiApp.Config.AppVersion = version;
                }
            }

            // The translator's current flags, from the three checkboxes or UpdateUi's cleanup, are
            // copied into config so they are saved with the rest.
            CatiApp.Config.TranslatorFlag = Translate.GetDebugFlags();

            // A null ExtraPolls stores null, not an empty list; OnAppearing treats both as no
            // extra polls.
            CatiApp.Config.ExtraPollIds = ExtraPolls?.ToList();

            _interviewerAppService.SaveCatiDebugSettings(CatiApp.Config);
            base.OnDisappearing();
        }

        /// <summary>
        /// The UI is resynced before the endpoint is stored; an address that no fixed entry has
        /// selects Custom and is saved to config and network settings as typed.
        /// </summary>
        public void EndPointChanged()
        {
            UpdateUi();
            CatiApp.Config.CustomEndpoint = Endpoint;
            _networkSettings.ApiEndpoint = Endpoint;
        }

        /// <summary>
        /// Returns the position of the first entry whose Uri equals Endpoint, ignoring case. An
        /// address that matches none maps to the last position, and a null Endpoint maps to 0. With
        /// the five entries shown, the Staging address gives 1, its upper-case form also gives 1,
        /// and any other address gives 4.
        /// </summary>
        private int ScanEndpointList()
        {
            int i = 0;
            if (Endpoint != null)
            {
                for (; i < EndpointList.Count; i++)
                {
                    // Custom's Uri is passed to Equals like the others; a null argument compares
                    // as not equal, so the loop simply moves on.
                    if (Endpoint.Equals(EndpointList[i].Uri, StringComparison.InvariantCultureIgnoreCase))
                    {
                        break;
                    }
                }

                if (i >= EndpointList.Count)
                {
                    i = EndpointList.Count - 1;
                }
            }

            return i;
        }

        /// <summary>
        /// Resyncs the page from the processor, network-derived Endpoint and translator state. It
        /// is called after every action that changes these values.
        /// </summary>
        private void UpdateUi()
        {
            GpProcessorVersion = _surveyProcessor.GpVersion;
            SelectedEndpoint = ScanEndpointList();
            // A fixed entry overwrites Endpoint with its Uri; Custom, with a null Uri, keeps the
            // current Endpoint.
            Endpoint = EndpointList[SelectedEndpoint]?.Uri ?? Endpoint;

            // The flags are read once as a snapshot before the checkbox properties are set; the
            // both-set cleanup below works from this snapshot.
            var flags = Translate.GetDebugFlags();
            var showKeys = flags?.Contains(TranslateDebugFlag.ShowKeyOnly) ?? false;
            var showKeysDashed = flags?.Contains(TranslateDebugFlag.ShowKeyOnlyDash) ?? false;
            // Keys are applied first and take precedence. When the keys flag is set, the dashes
            // property is not copied from the flags.
            ShowTransKeys = showKeys;
            if (!showKeys)
            {
                ShowTransDashes = showKeysDashed;
            }
            else
            {
                if (showKeys && showKeysDashed)
                {
                    // When both flags are on, the dashes flag is removed from the snapshot and the
                    // remaining flags are set back on the translator, with an error log and a
                    // short popup. For example, {ShowKeyOnly, ShowKeyOnlyDash, ShowHtmlErrors}
                    // becomes {ShowKeyOnly, ShowHtmlErrors}.
                    Log.Error($"Can't show both dashes and keys at the same time");
                    _deviceService.DevicePopup("Can't show dashes and keys, unsetting dashes", PopUpTime.Short);
                    var remainingFlags = flags.ToList();
                    remainingFlags.RemoveAll(p => p == TranslateDebugFlag.ShowKeyOnlyDash);
                    Translate.SetDebuggingFlags(remainingFlags.ToArray());
                }
            }
        }

        private void ExitAction()
        {
            // Leaves by sending an AppActionMessage carrying AppAction.Enter through the messaging
            // service.
            _messagingService.Send(new AppActionMessage(AppAction.Enter));
        }
        
        /// <summary>
        /// Stores the typed Endpoint as both the custom endpoint in config and the live API
        /// endpoint. An empty value shows an error dialog and stores nothing.
        /// </summary>
        private void SetEndpointAction()
        {
            if (string.IsNullOrEmpty(Endpoint))
            {
                Alerts.ShowNoActionErrorDialog(Page, "Error", "The Endpoint string needs to have a value for it to be set.");
            }
            else
            {
                CatiApp.Config.CustomEndpoint = Endpoint;
                _networkSettings.ApiEndpoint = Endpoint;
            }

            // Runs in both branches, so the list selection is always re-matched to Endpoint,
            // including after a rejected empty value.
            UpdateUi();
        }

        /// <summary>
        /// Rejects an empty id, a null collection and an id already present, each with its own
        /// dialog. Matching is exact string equality, so "12" and " 12" are treated as different
        /// entries.
        /// </summary>
        private void AddPollIdAction()
        {
            if (string.IsNullOrEmpty(AddPollId))
            {
                Alerts.ShowConfirmErrorDialog(Page,
                    QuickTranslate.DialogError,
                    "A numeric value needs to be entered for the Poll ID", QuickTranslate.DialogOk, null);
                return;
            }

            if (ExtraPolls == null)
            {
                Alerts.ShowConfirmErrorDialog(Page,
                    QuickTranslate.DialogError,
                    "ExtraPolls is null and cannot have items added to it", QuickTranslate.DialogOk, null);
                return;
            }

            if (ExtraPolls.Contains(AddPollId))
            {
                Alerts.ShowConfirmInfoDialog(Page,
                    "",
                    $"{AddPollId} is already included in the set", QuickTranslate.DialogOk, null);
                return;
            }
            ExtraPolls?.Add(AddPollId);
            // Set by hand because Add changes the collection in place and bypasses the ExtraPolls
            // setter.
            ExtraPollIdCount = ExtraPolls?.Count ?? 0;
        }

        /// <summary>
        /// Takes the command parameter from the view. A non-string parameter is only logged, and an
        /// id that is not in the list is ignored without any message.
        /// </summary>
        private void RemovePollId(Object obj)
        {
            if (obj is string str)
            {
                if (ExtraPolls?.Contains(str) ?? false)
                {
                    ExtraPolls?.Remove(str);
                    ExtraPollIdCount = ExtraPolls?.Count ?? 0;
                }
            }
            else
            {
                Log.Error("obj is expected to be a type String");
            }
        }

        /// <summary>
        /// Clears the config debug flags and then sets each bound property back. The config-backed
        /// setters only notify when a value differs, while the page-local fields go through
        /// SetProperty.
        /// </summary>
        private void ResetAction()
        {
            CatiApp.Config.ResetDebugFlags();
            // Writes the first list entry's address to both Endpoint and the live network settings
            // at once. Unlike SetEndpointAction, it does not set CatiApp.Config.CustomEndpoint.
            Endpoint = _networkSettings.ApiEndpoint = "https://api-mobile.example";
            EndpointEditable = false;
            SelectedEndpoint = 0;
            ExtraPolls?.Clear();
            ExtraPollIdCount = 0;
            // Only the text is set here; it reaches CatiApp.Config.AppVersion when OnDisappearing
            // parses it.
            VersionString = 641.ToString();
            DebugMode = false;
            ThrottleCount = InterviewerAppService.THROTTLE_COUNT_DEFULT;
            ForceNda = false;
            ForceProfileInfo = false;
            ForceBillingVisible = false;
            SkipNumberDialer = false;
            SkipNumberValidation = false;
            IgnoreBillingTimeRestraint = false;
            ShowQuestionAnswers = false;
            WriteHtml = false;
            // Clearing keys before dashes means neither setter forces the other back on. Each
            // clear still removes its translator flag through OnPropertyHasChanged.
            ShowTransKeys = false;
            ShowTransDashes = false;
            UpdateUi();
        }

        /// <summary>
        /// Shows an OS notification right away, with the local send time in its text.
        /// </summary>
        private async Task SendNotificationActionAsync()
        {
            await Task.Delay(0);
            var now = DateTime.Now;

            _appCommunications.ShowNotification("Test from client",
                $@"This is an OS notification pop-up send at {now.ToLongTimeString()}");
        }

        /// <summary>
        /// Schedules a notification for 15 seconds from now; the target local time is placed in the
        /// text so its arrival can be checked.
        /// </summary>
        private async Task ScheduleNotificationActionAsync()
        {
            var then = DateTime.Now.AddSeconds(15);
            await _appCommunications.ScheduleNotification(then, "Show Notification", $"Test Notification for {then.ToLongTimeString()}");
        }

        private async Task CallModeAction()
        {
            // Only requests the phone call status; the returned value is not used here.
            await _deviceService.GetPhoneCallStatusAsync();
        }

        private void RecordingAction()
        {
            // Opens the recording test page in the same page controller, replacing this body.
            var body = _viewFactory.GetView<DeveloperRecordingViewModel>();
            PageController.LoadBody(body);

        }

        private void ResetDatabaseAction()
        {
            _deviceService.DevicePopup("No Database Actions Programmed", PopUpTime.Short);
        }

        /// <summary>
        /// Shows the id of a new background thread. Comparing it with UiThreadAction's id shows
        /// whether the two run on different threads.
        /// </summary>
        private void BackgroundThreadAction()
        {
            ThreadHelper.RunOnNewBackgroundThread(() =>
            {
                var threadId = ThreadHelper.GetThreadId();
                _deviceService.DevicePopup($"Background Thread ID {threadId}", PopUpTime.Short);
            });
        }

        private void UiThreadAction()
        {
            // Shows the id of the UI thread through the same popup, for comparison with the
            // background thread test.
            ThreadHelper.RunOnUiThread(() =>
            {
                var threadId = ThreadHelper.GetThreadId();
                _deviceService.DevicePopup($"UI Thread ID {threadId}", PopUpTime.Short);
            });
        }

        private async Task SupportActionAsync()
        {
            Alerts.ShowConfirmErrorDialog(Page, "Oh No!~",
                "Oh no, Sam hasn't written this yet! You should ask him to be less of a slacker.",
                "OK", null);
            await Task.CompletedTask;
        }

        private async Task SupportAndZipActionAsync()
        {
            Alerts.ShowConfirmErrorDialog(Page, "Oh No!~",
                "Oh no, Sam hasn't written this yet! You should ask him to be less of a slacker.",
                "OK", null);
            await Task.CompletedTask;
        }

        /// <summary>
        /// The IsBusy guard ignores presses while another guarded check or update is running.
        /// </summary>
        private async Task CheckServerActionAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                Exception exception = null;
                ResponseUtcDateTime response = null;
                try
                {
                    response = await new RequestUtcDateTime()
                        .DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
                }
                catch (Exception e)
                {
                    exception = e;
                    Log.Info("Exception while getting the UTC DateTime", exception);
                }
                finally
                {
                    // Cleared in finally so a thrown request still frees the page before any
                    // dialog is shown.
                    IsBusy = false;

                }

                if (response == null)
                {
                    Alerts.ShowUnexpectedError(Page,
                        "Response is null, there's nothing to process; check logs.");
                }
                else if (exception != null)
                {
                    Alerts.ShowUnexpectedError(Page,
                        $"Exception {exception.GetType()} happened while processing");

                }
                else if (!response.IsSuccess())
                {
                    if (response.NetworkEx != null)
                    {
                        Alerts.ShowUnexpectedError(Page,
                            $"Exception {response.NetworkEx.GetType()} happened while processing");
                    }
                    else
                    {
                        Alerts.ShowUnexpectedError(Page,
                            $"Http Response Code {response.HttpCode}");
                    }
                }
                else
                {
                    // On success the server's UTC date is shown in short date and short time form.
                    Alerts.ShowConfirmInfoDialog(Page,
                        "Success",
                        $"Request to /api/config/utcdate through object {nameof(RequestUtcDateTime)} was successful.\n\n{response.Date.ToShortDateString()} {response.Date.ToShortTimeString()}", QuickTranslate.DialogOk, null);
                }
            }
        }

        /// <summary>
        /// Runs the time variance request off the UI thread and hops back to it for every IsBusy
        /// change and dialog, so those UI updates never run on the worker thread.
        /// </summary>
        private void CheckServerTimeOffsetAction()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                ThreadHelper.RunOffUiThread(async () =>
                {
                    try
                    {
                        var timeVariance =
                            await _restService.GetTimeVarianceAsync(_networkSettings.ApiEndpoint,
                                _networkSettings.AuthProvider);
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            IsBusy = false;
                            // A null variance is treated as a network failure; otherwise the
                            // variance is printed one item per line with the given date format.
                            if (timeVariance == null)
                            {
                                Alerts.ShowUnexpectedError(Page,
                                    "Unable to get the TimeVariance. Please check your network connection");
                            }
                            else
                            {
                                Alerts.ShowConfirmInfoDialog(Page,
                                    "Success",
                                    timeVariance.ToPrettyString('\n',"MM/dd/yy hh:mm:ss.fffffff"),
                                    QuickTranslate.DialogOk, null);
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        // Errors from the request are also marshalled back to the UI thread, where
                        // IsBusy is cleared and the exception type is shown.
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            IsBusy = false;
                            Alerts.ShowUnexpectedError(Page,
                                $"Exception {e.GetType()} happened while processing");
                        });
                    }
                });

            }
        }

        /// <summary>
        /// Runs one gRPC test call against the gRPC endpoint with the shared handler and shows each
        /// returned line in a dialog.
        /// </summary>
        public void GrpcRequestAction()
        {

            if (!IsBusy)
            {
                try
                {
                    IsBusy = true;

                    ThreadHelper.RunOffUiThread(async () =>
                    {
                        IList<string> results = null;
                        Exception exception = null;
                        try
                        {
                            // Any error is kept in exception rather than thrown, so the finally
                            // block below always reports one of three outcomes on the UI thread.
                            var result = await GreeterTest.StressTestAsync(1,false, _grpcMsgHandler, _networkSettings.gRPCEndpoint);
                            results = result;

                        }
                        catch (Exception e)
                        {
                            exception = e;
                        }
                        finally
                        {
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                IsBusy = false;
                                // Success needs both no exception and at least one line. A null or
                                // empty result with no exception falls to the last branch.
                                if (exception == null && results?.Count() > 0)
                                {
                                    var sb = new StringBuilder();
                                    foreach (var item in results)
                                    {
                                        sb.AppendLine(item);
                                    }
                                    Alerts.ShowConfirmInfoDialog(Page,
                                        "Success",
                                        sb.ToString(),
                                        QuickTranslate.DialogOk, null);
                                }
                                else if (exception != null)
                                {
                                    Alerts.ShowUnexpectedError(Page,
                                       $"Exception {exception.GetType()} happened while running gRPC processing");
                                }
                                else
                                {
                                    Alerts.ShowUnexpectedError(Page,
                                        "$No data returned from the server");
                                }
                            });

                        }
                    });
                }
                catch (Exception e)
                {
                    // Catches errors raised while handing the work off the UI thread. Errors
                    // inside the delegate are reported from its finally block instead.
                    Log.Error("gRPC Exception",e);
                    Alerts.ShowUnexpectedError(Page,
                        $"Exception {e.GetType()} happened while processing");
                }
            }
        }

        /// <summary>
        /// Works only when the global translator is a TranslatorFamilyLocalizations; any other
        /// translator gets an error dialog and no request is sent.
        /// </summary>
        private async Task FullTranslationUpdateActionAsync()
        {
            if (Translate.TranslateObject is TranslatorFamilyLocalizations ts)
            {
                if (!IsBusy)
                {
                    IsBusy = true;
                    try
                    {
                        // Whether the update succeeded is decided only by response.IsSuccess(),
                        // which picks the info or error dialog.
                        var response = await ts.RequestUpdatedDataAsync(_restService, _grpcService, _networkSettings, true);
                        if (response.IsSuccess())
                        {
                            Alerts.ShowConfirmInfoDialog(Page, "", "Translations are fully updated",
                                QuickTranslate.DialogOk, null);
                        }
                        else
                        {
                            Alerts.ShowNoActionErrorDialog(Page,
                                QuickTranslate.DialogError,
                                "An error occurred while trying to do a full update of the translations");
                        }

                    }
                    finally
                    {
                        // Cleared in finally so a thrown request does not leave the page busy.
                        IsBusy = false;
                    }
                }

            }
            else
            {
                Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError,
                    "Translator is not a TranslatorFamilyLocalizations, code for this process has not been written yet.");
            }
        }

        /// <summary>
        /// Writes the translator's data to a fixed file name in the public directory. The full path
        /// shown in either dialog is built the same way as the export target.
        /// </summary>
        private async Task ExportTranslationsActionAsync()
        {
            var publicDir = _fileSystem.GetPublicDirectory();
            var fileName = "translatorFamilyLocalizations.json";
            if (Translate.TranslateObject is TranslatorFamilyLocalizations ts)
            {
                var written = await ts.ExportTranslationDataAsync(publicDir, fileName);
                var fileFullName = Path.Combine(publicDir, fileName);
                // The export's bool result alone decides the dialog; the file is not checked again
                // here.
                if (written)
                {
                    Alerts.ShowConfirmInfoDialog(Page, "Exported", $"File has been exported to {fileFullName}",
                        QuickTranslate.DialogOk, null);
                }
                else
                {
                    Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, $"Error writing to {fileFullName}. ");
                }
            }
            else
            {
                Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError,
                    @"The current translator IS NOT a type TranslatorFamilyLocalizations. Code to export has not been written in this application yet.");

            }
        }

        /// <summary>
        /// Toggles on the bound flag. Each flag comes from the service's result, so a stop that
        /// returns false leaves the flag true and a failed start leaves it false.
        /// </summary>
        private async Task StartOrStopServiceActionAsync()
        {
            if (IsLocationServiceRunning)
            {
                // Passing the messaging service on start lets the location service send its
                // updates through the same channel this page uses.
                var stopped = await _locationService.StopServiceAsync();
                IsLocationServiceRunning = !stopped;
            }
            else
            {
                var started = await _locationService.StartServiceAsync(_messagingService);
                IsLocationServiceRunning = started;
            }
        }

        /// <summary>
        /// Toggles on the device service's own running state rather than IsPhoneStateRunning, so a
        /// stale bound flag cannot flip the action. The flag is then set without looking at the
        /// result.
        /// </summary>
        private async Task StartOrStopListeningPhoneStateActionAsync()
        {
            if (_deviceService.IsPhoneStateRunning)
            {
                await _deviceService.StopPhoneCallStateMessaging();
                IsPhoneStateRunning = false;
            }
            else
            {
                await _deviceService.StartPhoneCallStateMessaging();
                IsPhoneStateRunning = true;
            }
        }

        /// <summary>
        /// Checks logging by causing a real exception: integer division by zero throws
        /// DivideByZeroException, which is caught, logged and reported in an info dialog.
        /// </summary>
        private async Task LogExceptionActionAsync()
        {
            var logged = false;
            await Task.Delay(0);
            try
            {
                int x = 5, y = 0;
                int z = x / y;

            }
            catch (Exception e)
            {
                Log.Error("Catching and logging a test exception from DeveloperViewModel",e);
                logged = true;
            }
            if (logged)
            {
                Alerts.ShowConfirmInfoDialog(Page, "Log Status", "Exception was logged", QuickTranslate.DialogOk, null);
            }
            else
            {
                Alerts.ShowConfirmErrorDialog(Page, "Log Status", "Exception Was NOT Logged", QuickTranslate.DialogOk, null);
            }
        }

        /// <summary>
        /// Wraps a division-by-zero error in a new Exception and lets it escape. Because the
        /// command runs this from an async lambda passed as an Action, the exception is raised on
        /// the synchronization context rather than returned to the caller.
        /// </summary>
        private async Task ThrowExceptionActionAsync()
        {
            await Task.Delay(0);
            try
            {
                int x = 5, y = 0;
                int z = x / y;

            }
            catch (Exception e)
            {
                throw new Exception("Test exception thrown from the DeveloperViewModel", e);
            }
        }
    }
}
