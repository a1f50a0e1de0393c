/*
 * Backs a developer settings screen that edits shared debug configuration and runs test actions.
 * Most toggles read and write CatiApp.Config or SurveyConfig directly. The endpoint picker, extra
 * poll list and translation debug flags keep local state: OnAppearing loads it, and
 * OnPropertyHasChanged and UpdateUi keep it consistent. Config values change in memory as soon as
 * a toggle flips, but SaveCatiDebugSettings runs only in OnDisappearing, after the poll list,
 * translator flags and throttle default have been copied back. Commands wired in the constructor
 * run the test actions: notifications, exceptions, location and phone-state listeners, and
 * translation refresh and export.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;

using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;

using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.Package.TranslatorFamilyLocalizations.Services;
using GarmeRia.UI.PagesWithSubviews.Services;

using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class DeveloperViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;

        private readonly IFileSystemMobile _fileSystem;
        
        private readonly IMessagingService _messagingService;

        private readonly IHttpService _httpService;

        private readonly IRestService _restService;

        private readonly INetworkSettings _networkSettings;
        
        private readonly IAppCommunications _appCommunications;

        private readonly IDeviceService _deviceService;
        
        private readonly ILocationService _locationService;

        private readonly InterviewerAppService _interviewerAppService;

        private readonly InterviewerPollManager _interviewerPollManager;

        private readonly SurveyProcessor _surveyProcessor;

        /// <summary>
        /// Processor version text, read from SurveyProcessor.GpVersion in UpdateUi.
        /// </summary>
        private string _gpProcessorVersion;
        
        private string _appPath;

        private string _publicPath;

        /// <summary>
        /// Starts from the configured app version as text; SetVersionAction parses it back into an
        /// int.
        /// </summary>
        private string _versionString = CatiApp.Config.AppVersion.ToString();

        /// <summary>
        /// Endpoint text bound to the editor. It holds the live API endpoint after OnAppearing and
        /// can differ from it until SetEndpointAction writes it.
        /// </summary>
        private string _endpoint;

        /// <summary>
        /// True only when the entry with a null Uri is selected, which lets the user type an
        /// address.
        /// </summary>
        private bool _endpointEditable;

        /// <summary>
        /// Position in EndpointList, not an EndpointItem.Id; for example, index 1 is Staging, whose
        /// Id is 4.
        /// </summary>
        private int _selectedEndpoint;

        private string _addPollId;

        /// <summary>
        /// Working copy of CatiApp.Config.ExtraPollIds, rebuilt in OnAppearing and copied back in
        /// OnDisappearing.
        /// </summary>
        private ObservableCollection<string> _extraPolls;

        /// <summary>
        /// Mirrors ExtraPolls.Count for binding. Every add, remove, clear and replace sets it by
        /// hand, because nothing ties it to collection changes.
        /// </summary>
        private int _extraPollIdCount;

        /// <summary>
        /// Local copies of the translator ShowKeys and ShowDashes flags; the setters keep at most
        /// one of them true.
        /// </summary>
        private bool _showTransKeys;

        private bool _showTransDashes;

        /// <summary>
        /// Cached running state of the location service and the phone-state listener, refreshed in
        /// OnAppearing and after each toggle.
        /// </summary>
        private bool _isLocationServiceRunning;

        private bool _isPhoneStateRunning;
        
        public ICommand ExitCommand { get; }

        public ICommand SetVersionCommand { get; }

        public ICommand SetEndpointCommand { get; }

        public ICommand AddPollIdCommand { get; }

        public ICommand RemovePollCommand { get; }

        public ICommand ResetCommand { get; }

        public ICommand ExportTranslationsCommand { get; }
        
        public ICommand FullTranslationUpdateCommand { get; }

        public ICommand StartOrStopLocationServiceCommand { get; }

        public ICommand StartOrStopListeningPhoneStateCommand { get; }

        public ICommand SendNotificationCommand { get; }

        public ICommand ScheduleNotificationCommand { get; }

        public ICommand CallModeCommand { get; }

        public ICommand RecordingCommand { get; }

        public ICommand LogExceptionCommand { get; }

        public ICommand ThrowExceptionCommand { get; }

        /// <summary>
        /// Order matters: SelectedEndpoint and ScanEndpointList use list positions, and the last
        /// entry must be the one with no Uri, because ScanEndpointList falls back to Count - 1 when
        /// no address matches.
        /// </summary>
        public IList<EndpointItem> EndpointList { get; } = new List<EndpointItem>
        {
            new EndpointItem(0, "App", "https://api-mobile.survey.example"),
            new EndpointItem(4, "Staging", "https://api-mobile-staging.survey.example"),
            new EndpointItem(1, "Int", "https://api-mobile-int.survey.example"),
            new EndpointItem(2, "Dev", "https://api-mobile-dev.survey.example"),
            new EndpointItem(3, "Custom")
        };

        /// <summary>
        /// Each service kept in a field is null-checked and throws ArgumentNullException if
        /// missing; the other four go straight to the base.
        /// </summary>
        public DeveloperViewModel(
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            IViewFactory viewFactory,
            IFileSystemMobile fileSystem,
            IHttpService httpService,
            IRestService restService,
            INetworkSettings networkSettings,
            IAppCommunications appCommunications,
            IDeviceService deviceService,
            ILocationService locationService,
            InterviewerAppService interviewerService,
            InterviewerPollManager interviewerPollManager,
            SurveyProcessor surveyProcessor
            )
            : base(
                  msgService,
                  enumeratorService,
                  networkService,
                  surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _messagingService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _httpService = httpService ?? throw new ArgumentNullException(nameof(httpService));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _appCommunications = appCommunications ?? throw new ArgumentNullException(nameof(appCommunications));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _locationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
            _interviewerAppService = interviewerService ?? throw new ArgumentNullException(nameof(interviewerService));
            _interviewerPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));

            // Async actions are wrapped in an async lambda so that Command receives a plain
            // Action.
            ExitCommand = new Command(() => ExitAction());
            SetVersionCommand = new Command(() => SetVersionAction());
            SetEndpointCommand = new Command(() => SetEndpointAction());
            AddPollIdCommand = new Command(() => AddPollIdAction());
            // Receives the command parameter, expected to be the poll ID string to remove.
            RemovePollCommand = new Command(obj => RemovePollId(obj));
            ResetCommand = new Command(() => ResetAction());
            FullTranslationUpdateCommand = new Command(async () => await FullTranslationUpdateActionAsync());
            ExportTranslationsCommand = new Command(async () => await ExportTranslationsActionAsync());
            StartOrStopLocationServiceCommand = new Command(async () => await StartOrStopServiceActionAsync());
            StartOrStopListeningPhoneStateCommand = new Command(async () => await StartOrStopListeningPhoneStateActionAsync());
            SendNotificationCommand = new Command(async () => await SendNotificationActionAsync());
            ScheduleNotificationCommand = new Command(async () => await ScheduleNotificationActionAsync());
            CallModeCommand = new Command(async () => await CallModeAction());
            RecordingCommand = new Command(() => RecordingAction());
            LogExceptionCommand = new Command(async () => await LogExceptionActionAsync());
            ThrowExceptionCommand = new Command(async () => await ThrowExceptionActionAsync());
        }

        public string GpProcessorVersion
        {
            get => _gpProcessorVersion;
            set => SetProperty(ref _gpProcessorVersion, value);
        }

        public string AppPath
        {
            get => _appPath;
            set => SetProperty(ref _appPath, value);
        }

        public string PublicPath
        {
            get => _publicPath;
            set => SetProperty(ref _publicPath, value);
        }

        public string VersionString
        {
            get => _versionString;
            set => SetProperty(ref _versionString, value);
        }
        
        public string Endpoint
        {
            get => _endpoint;
            set => SetProperty(ref _endpoint, value);
        }

        public bool EndpointEditable
        {
            get => _endpointEditable;
            set => SetProperty(ref _endpointEditable, value);
        }

        public int SelectedEndpoint 
        {
            get => _selectedEndpoint;
            set => SetProperty(ref _selectedEndpoint, value);
        }

        public string AddPollId
        {
            get => _addPollId;
            set => SetProperty(ref _addPollId, value);
        }

        public ObservableCollection<string> ExtraPolls
        { 
            get => _extraPolls;
            set 
            { 
                // Replacing the collection recomputes the count; a null collection gives 0.
                if (SetProperty(ref _extraPolls, value)) 
                {
                    ExtraPollIdCount = value?.Count ?? 0;
                }
            }
        }

        public int ExtraPollIdCount
        {
            get => _extraPollIdCount;
            set => SetProperty(ref _extraPollIdCount, value);
        }

        /// <summary>
        /// Reads and writes the shared CatiApp.Config.Debug. A change also notifies State,
        /// StateColor and IsDebug, because they depend on it.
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
        /// Derived from DebugMode: true gives "On" and green, false gives "Off" and red.
        /// </summary>
        public string State => DebugMode ? "On" : "Off";

        public Color StateColor => DebugMode ? Color.Green : Color.Red;

        /// <summary>
        /// Writes straight to CatiApp.Config; OnDisappearing replaces a value of 0 or below with
        /// the default.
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

        /// <summary>
        /// This switch and the following config switches write through to the shared config at once
        /// and are saved with it in OnDisappearing.
        /// </summary>
        public bool ForceNda
        {
            get => CatiApp.Config.ForceNda;
            set
            {
                if(CatiApp.Config.ForceNda != value)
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

        /// <summary>
        /// Backed by static SurveyConfig values, which change through its setter methods rather
        /// than through CatiApp.Config.
        /// </summary>
        public bool WriteHtml
        {
            get => GarmeRia.Package.Survey.SurveyConfig.WriteHtmlFile;
            set
            {
                if (GarmeRia.Package.Survey.SurveyConfig.WriteHtmlFile != value)
                {
                    GarmeRia.Package.Survey.SurveyConfig.SetWriteHtmlFile(value);
                    NotifyWatchers(nameof(WriteHtml));
                }
            }
        }

        public bool ShowQuestionAnswers
        {
            get => GarmeRia.Package.Survey.SurveyConfig.ShowAnswers;
            set
            {
                if (GarmeRia.Package.Survey.SurveyConfig.ShowAnswers != value)
                {
                    GarmeRia.Package.Survey.SurveyConfig.SetShowAnswers(value);
                    NotifyWatchers(nameof(ShowQuestionAnswers));
                }
            }
        }

        /// <summary>
        /// Turning keys on forces dashes off; turning keys off leaves dashes as they are. The
        /// translator flag itself is updated in OnPropertyHasChanged.
        /// </summary>
        public bool ShowTransKeys
        {
            get => _showTransKeys;
            set
            {
                if (SetProperty(ref _showTransKeys, value))
                {
                    if (_showTransKeys) ShowTransDashes = false;
                }
            }
        }

        /// <summary>
        /// Mirror of ShowTransKeys: turning dashes on forces keys off, so the two never stay true
        /// together.
        /// </summary>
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

        public bool IsLocationServiceRunning
        {
            get => _isLocationServiceRunning;
            set => SetProperty(ref _isLocationServiceRunning, value);
        }

        public bool IsPhoneStateRunning
        {
            get => _isPhoneStateRunning;
            set => SetProperty(ref _isPhoneStateRunning, value);
        }

        /// <summary>
        /// Reloads all state each time the screen appears, so values changed elsewhere show up
        /// fresh.
        /// </summary>
        public override void OnAppearing()
        { 
            base.OnAppearing();

            DebugMode = CatiApp.Config.Debug;

            // Copies the config list into a new collection, so adding or removing polls leaves the
            // config list untouched until OnDisappearing. A null config list yields an empty
            // collection.
            var polls = new ObservableCollection<string>();
            if (CatiApp.Config.ExtraPollIds != null)
            {
                foreach( var p in CatiApp.Config.ExtraPollIds)
                { 
                    polls.Add(p);
                }
            }
            // Assigning a new collection also updates ExtraPollIdCount through the setter.
            ExtraPolls = polls;

            Endpoint = _networkSettings.ApiEndpoint;

            AppPath = _fileSystem.GetAppDirectory();
            PublicPath = _fileSystem.GetPublicDirectory();

            IsLocationServiceRunning = _locationService.IsServiceRunning;
            IsPhoneStateRunning = _deviceService.IsPhoneStateRunning;

            // Runs after Endpoint is loaded, because UpdateUi matches Endpoint against
            // EndpointList.
            UpdateUi();
        }

        public override bool OnBackButton()
        {
            // Back from this screen loads the settings home view as the body.
            var vm = _viewFactory.GetView<SettingsHomeViewModel>();
            PageController.LoadBody(vm);
            return true;
        }

        public override void OnPropertyHasChanged(string propertyName)
        {
            base.OnPropertyHasChanged(propertyName);
            // Picking an entry with a Uri copies it into Endpoint and locks editing. Picking index
            // 4, whose Uri is null, keeps the current text and unlocks it. Nothing reaches the
            // network settings until SetEndpointAction runs.
            if (propertyName == nameof(SelectedEndpoint))
            {
                var point = EndpointList[SelectedEndpoint];
                if (point.Uri != null)
                {
                    Endpoint = point.Uri;
                    EndpointEditable = false;
                }else
                    EndpointEditable = true;
                
            }
            else if (propertyName == nameof(ShowTransDashes))
            {
                // Each change adds or removes the matching translator flag, then calls
                // QuickTranslate.LanguageChanged to signal that translations changed.
                if (ShowTransDashes)
                {
                    Translate.AddDebuggingFlag(TranslateDebugFlag.ShowDashes);
                }
                else
                {
                    Translate.RemoveDebuggingFlag(TranslateDebugFlag.ShowDashes);
                }

                QuickTranslate.LanguageChanged();
            }
            else if (propertyName == nameof(ShowTransKeys))
            {
                if (ShowTransKeys)
                {
                    Translate.AddDebuggingFlag(TranslateDebugFlag.ShowKeys);
                }
                else
                {
                    Translate.RemoveDebuggingFlag(TranslateDebugFlag.ShowKeys);
                }

                QuickTranslate.LanguageChanged();
            }
        }

        public override void OnDisappearing()
        {
            // Keeps a throttle count of zero or less from being saved by restoring
            // InterviewerAppService.THROTTLE_COUNT_DEFULT.
            if (CatiApp.Config.ThrottlePollCount <= 0)
            {
                CatiApp.Config.ThrottlePollCount = InterviewerAppService.THROTTLE_COUNT_DEFULT;
            }
            // These copies must come before SaveCatiDebugSettings, which saves CatiApp.Config with
            // the translator flags and poll list as they stand now; a null ExtraPolls stores null.
            CatiApp.Config.TranslatorFlag = Translate.GetDebugFlags();
            CatiApp.Config.ExtraPollIds = ExtraPolls?.ToList();
            _interviewerAppService.SaveCatiDebugSettings(CatiApp.Config);
            base.OnDisappearing();
        }

        /// <summary>
        /// Returns the index of the first entry whose Uri equals Endpoint, ignoring case, or else
        /// the last index. Example: Int's address typed in upper case returns 2, while an unknown
        /// address returns 4, because the null Uri never compares equal.
        /// </summary>
        private int ScanEndpointList()
        {
            int i = 0;
            for (; i < EndpointList.Count; i++)
            {
                if (Endpoint.Equals(EndpointList[i].Uri, StringComparison.InvariantCultureIgnoreCase))
                    break;
            }
            if (i >= EndpointList.Count)
                i = EndpointList.Count - 1;
            return i;
        }

        /// <summary>
        /// Resyncs the picker and the translator toggles from their sources; it runs in
        /// OnAppearing, after SetEndpointAction and after ResetAction.
        /// </summary>
        private void UpdateUi()
        {
            GpProcessorVersion = _surveyProcessor.GpVersion;

            SelectedEndpoint = ScanEndpointList();
            // For a known entry this replaces Endpoint with the list's spelling; for the last
            // entry the null Uri keeps the typed text.
            Endpoint = (EndpointList[SelectedEndpoint]?.Uri) ?? Endpoint;
            IList<TranslateDebugFlag> debugFlags = Translate.GetDebugFlags();
            var showKeys = debugFlags?.Contains(TranslateDebugFlag.ShowKeys) ?? false;
            var showDashes = debugFlags?.Contains(TranslateDebugFlag.ShowDashes) ?? false;
            // Keys are applied first, and dashes are copied from the flags only when keys are off,
            // since the setters forbid both being true.
            ShowTransKeys = showKeys;
            if (!showKeys)
            {
                ShowTransDashes = showDashes;
            }
            else if (showKeys && showDashes)
            {
                Log.Error("Can't show both dashes and keys at the same time");
                _deviceService.DevicePopup("Can't show dashes and keys, unsetting dashes");
                var flags = debugFlags.ToList();
                flags.RemoveAll(p => p == TranslateDebugFlag.ShowDashes);
                Translate.SetDebuggingFlags(flags.ToArray());
            }
        }

        private void ExitAction() 
        {
            // Sends AppAction.Enter with no payload through the messaging service.
            _messagingService.Send(new AppActionMessage(AppAction.Enter, null));
        }

        private void SetVersionAction()
        {
            try
            {
                // int.Parse throws on text such as "34a" or a number outside the int range. The
                // catch then shows an error dialog and leaves CatiApp.Config.AppVersion unchanged.
                var version = int.Parse(VersionString);
                CatiApp.Config.AppVersion = version;
            }
            catch (Exception e)
            {
                Alerts.ShowConfirmErrorDialog(this.Page, "Error", "An error occurred while strying to set the version.", "OK");
                Log.Warning("Unexpected exception while setting the version, could be a parsing error", e);
            }
        }

        private void SetEndpointAction()
        {
            // An empty endpoint is refused with a dialog. Either way, UpdateUi then realigns
            // SelectedEndpoint with Endpoint.
            if (string.IsNullOrEmpty(Endpoint))
            {
                Alerts.ShowNoActionErrorDialog(Page, "Error", "The Endpoint string needs to have a value for it to be set.");
            }
            else
                _networkSettings.ApiEndpoint = Endpoint;
            UpdateUi();
        }

        private void AddPollIdAction()
        {
            // Empty input, a null list and duplicates (exact, case-sensitive match) are each
            // rejected with a dialog before anything is added.
            if (string.IsNullOrEmpty(AddPollId))
            {
                Alerts.ShowConfirmErrorDialog(this.Page, QuickTranslate.DialogError, "A numeric value needs to be entered for the Poll ID", QuickTranslate.DialogOk); 
                return;
            }
            if (ExtraPolls == null)
            { 
                Alerts.ShowConfirmErrorDialog(this.Page, QuickTranslate.DialogError, "ExtraPolls is null and cannot have items added to it", QuickTranslate.DialogOk);
                return;
            }
            if (ExtraPolls.Contains(AddPollId))
            {
                Alerts.ShowConfirmInfoDialog(this.Page, "", AddPollId + " is already included in the set", QuickTranslate.DialogOk);
                return;
            }
            ExtraPolls?.Add(AddPollId);
            // The count is refreshed by hand because ExtraPollIdCount does not follow collection
            // changes.
            ExtraPollIdCount = ExtraPolls?.Count ?? 0;
        }

        private void RemovePollId(object obj)
        {
            // Removes only a string already in the list; an absent ID is ignored silently, and a
            // non-string parameter is logged.
            if (obj is string id)
            {
                if (ExtraPolls?.Contains(id) ?? false)
                {
                    ExtraPolls.Remove(id);
                    ExtraPollIdCount = ExtraPolls?.Count ?? 0;
                }
            }
            else 
            { 
                Log.Error("obj is expected to be a type String");
            }
        }

        private void ResetAction()
        {
            // Restores defaults: config debug flags, the first endpoint entry, an empty poll list,
            // version text 345, debug off and the default throttle. UpdateUi then re-reads the
            // translator flags.
            CatiApp.Config.ResetDebugFlags();
            // Sets both the live network setting and the shown text to the App entry's address,
            // matching index 0 below.
            Endpoint = _networkSettings.ApiEndpoint = "https://api-mobile.survey.example";
            EndpointEditable = false;
            SelectedEndpoint = 0;
            ExtraPolls?.Clear();
            ExtraPollIdCount = 0;
            // Only the text changes; CatiApp.Config.AppVersion is updated by SetVersionAction.
            VersionString = 345.ToString();

            DebugMode = false;
            ThrottleCount = InterviewerAppService.THROTTLE_COUNT_DEFULT;
            UpdateUi();
        }

        private async Task SendNotificationActionAsync()
        {
            await Task.Delay(0);
            var now = DateTime.Now;
            // Shows an immediate OS notification stamped with the current local time.
            _appCommunications.ShowNotification("Test from client", $"This is an OS notification pop-up send at {now.ToLongTimeString()}");
        }
        
        private async Task ScheduleNotificationActionAsync()
        {
            // Schedules a notification 15 seconds from now; its body carries that target time.
            var time = DateTime.Now.AddSeconds(15);
            await _appCommunications.ScheduleNotification(time, "Show Notification", $"Test Notification for {time.ToLongTimeString()}");
        }

        private async Task CallModeAction()
        {
            // Requests the phone call status; the result is not used here.
            await _deviceService.GetPhoneCallStatusAsync();
        }

        private void RecordingAction()
        {
            // Replaces this body with the recording developer screen.
            var vm = _viewFactory.GetView<DeveloperRecordingViewModel>();
            PageController.LoadBody(vm);
        }

        private async Task FullTranslationUpdateActionAsync()
        {
            // Only TranslatorFamilyLocalizations supports a full refresh; any other translator
            // gets an error dialog.
            if (Translate.TranslateObject is TranslatorFamilyLocalizations translatorFamilyLocalizations)
            {
                // IsBusy blocks a second run while one is in flight, and the finally clears it
                // even if the request throws.
                if (IsBusy) return;
                IsBusy = true;
                try
                {
                    var response = await translatorFamilyLocalizations.RequestUpdatedDataAsync(_restService, _networkSettings, true);
                    if (response.IsSuccess())
                    {
                        Alerts.ShowConfirmInfoDialog(Page, "", "Translations are fully updated", QuickTranslate.DialogOk);
                    }
                    else
                    {
                        Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, "An error occurred while trying to do a full update of the translations");
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
            else
            {
                Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, "Translator is not a TranslatorFamilyLocalizations, code for this process has not been written yet.");
            }
        }

        private async Task ExportTranslationsActionAsync()
        {
            // Exports to the public directory under a fixed file name; the combined path appears
            // in both the success and the failure dialogs.
            var dir = _fileSystem.GetPublicDirectory();
            var fileName = "translatorFamilyLocalizations.json";
            if (Translate.TranslateObject is TranslatorFamilyLocalizations translatorFamilyLocalizations)
            {
                var success = await translatorFamilyLocalizations.ExportTranslationDataAsync(dir, fileName);
                var fullpath = System.IO.Path.Combine(dir, fileName);
                if (success)
                {
                    Alerts.ShowConfirmInfoDialog(Page, "Exported", "File has been exported to " + fullpath, QuickTranslate.DialogOk);
                }
                else
                {
                    Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, "Error writing to " + fullpath + ". ");
                }
            }
            else
            {
                Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, "The current translator IS NOT a type TranslatorFamilyLocalizations. Code to export has not been written in this application yet.");
            }
        }

        private async Task StartOrStopServiceActionAsync()
        {
            // Each branch sets the flag from the returned success value, so a failed stop leaves
            // it true and a failed start leaves it false.
            if (IsLocationServiceRunning) 
            { 
                var success = await _locationService.StopServiceAsync();
                IsLocationServiceRunning = !success;
            }            
            else
            { 
                var success = await _locationService.StartServiceAsync(_messagingService);
                IsLocationServiceRunning = success; 
            }
        }

        private async Task StartOrStopListeningPhoneStateActionAsync()
        {
            // Chooses the branch from the device service's live flag rather than the cached
            // property, and sets the cached flag after the call without checking a result.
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
        
        private async Task LogExceptionActionAsync()
        {
            // Integer division by zero always throws DivideByZeroException, so the catch runs,
            // logged becomes true and the info dialog shows.
            var logged = false;
            await Task.Delay(0);
            try
            {
                int x = 5;
                int y = 0;
                var z = x / y;
            }
            catch (Exception e)
            {
                Log.Error("Catching and logging a test exception from DeveloperViewModel", e);
                logged = true;
            }
            if (logged)
            { 
                Alerts.ShowConfirmInfoDialog(Page, "Log Status", "Exception was logged", QuickTranslate.DialogOk);
            }
            else
            {
                Alerts.ShowConfirmErrorDialog(Page, "Log Status", "Exception Was NOT Logged", QuickTranslate.DialogOk);
            }
        }

        private async Task ThrowExceptionActionAsync()
        {
            // Wraps the DivideByZeroException in a new Exception and rethrows it out of the
            // command; nothing in this method catches it.
            await Task.Delay(0);
            try
            {
                int x = 5;
                int y = 0;
                var z = x / y;
            }
            catch (Exception e)
            {
                throw new Exception("Test exception thrown from the DeveloperViewModel", e);
            }
        }
    }

    /// <summary>
    /// Picker entry with an Id, a display name and an optional address; a null Uri marks the entry
    /// whose address the user types.
    /// </summary>
    public class EndpointItem
    {
        public EndpointItem(int id, string display, string uri = null)
        {
            Id = id;
            Display = display;
            Uri = uri;
        }
        public int Id { get; }

        public string Display { get; }

        public string Uri { get; }
    }
}
