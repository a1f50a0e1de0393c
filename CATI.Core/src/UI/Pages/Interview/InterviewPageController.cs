/*
 * Drives the interview page: it builds the header with an action button, a body that is either the
 * interview home view or a resumed survey, and a back-button footer. While the page is visible it
 * listens for survey, question-error, external-action, phone-call and location messages, and it
 * opens the action dialogs for notes, language change and dispositions. SetSurveyContext must run
 * before the page starts, because the body, the dialogs and the location-service start and stop
 * all read SurveyContext and the GPS flag. StartingHeader must run before the action button is
 * shown or hidden, and OnLoad must run before ShowFooter, because each sets the state that the
 * later calls read.
 */
using CATI.Core.Settings;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using CATI.Core.UI.Pages.Interview;
using CATI.Core.Messages;
using CATI.Core.Storage;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Device.Extensions;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Mobile.Web;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Package.Survey;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Package.Survey.Messaging;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Subviews;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.FileSystem.Common;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.AudioRecording.Services;
using Newtonsoft.Json;
using GarmeRia.Mobile.Web.Dom;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using GarmeRia.Device.Models;
using GarmeRia.UI.PagesWithSubviews.Services;
using System.Linq;
using GarmeRia.Device.Services.DeviceEvents;
using CATI.Core.Extensions;
using GeopollModels = GarmeRia.Quavivio.GpProcessor.Common.Models;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewPageController : CatiHeaderBodyFooterPageController, IWebEventsBridge, IScanData, IReceieveQuestionAnswer
    {
        /// <summary>
        /// Collaborators assigned once in the constructor; each one is rejected there when null, so
        /// the rest of the class uses them without null checks.
        /// </summary>
        private IInversionOfControl _ioc;
        private IAppCommunications _appCommunications;
        private IFileSystemMobile _fileSystem;
        private IRestService _restService;
        private INetworkSettings _networkSettings;
        private IViewFactory _viewFactory;
        private IMessagingService _msgService;
        private IAudioRecordingService _audioRecordingService;
        private IDeviceInfo _deviceInfo;
        private IDeviceService _deviceService;
        private ILocationService _locationService;
        private SurveyCacher _surveyCacher;
        private SurveyProcessor _surveyProcessor;
        private SurveyEventLogger _surveyEventLogger;
        private SurveySyncController _surveySyncController;
        private SurveyViewFactory _surveyViewFactory;
        private EnumeratorService _enumeratorService;
        private SampleService _sampleService;
        private SurveyQualityCheckService _surveyQualityCheckService;
        private InterviewerAppService _interviewerAppService;
        private IAccessibilityServicePermissions _accessibilityServicePermissions;
        private InterviewProcess _interviewProcess;
        private InterviewerPollManager _interviewerPollManager;
        private ReConnectService _callbackService;
        private DebuggingService _debuggingService;
        private AppDatabase _appDatabase;

        /// <summary>
        /// Binding context of the footer view, captured in StartingFooter; it stays null until the
        /// footer has been built.
        /// </summary>
        private FooterBackViewModel _footerBackViewModel;
        /// <summary>
        /// Footer height measured in OnLoad; ShowFooter restores it after HideFooter has zeroed
        /// HeightRequest, and it is still 0 if ShowFooter runs before OnLoad.
        /// </summary>
        private double _footerHeight;
        private DateTime? _lastLocationMessage;
        /// <summary>
        /// Can be null when no question has been loaded, which is why the logging calls read its
        /// members with the null-conditional operator.
        /// </summary>
        private OutboundQuaviVioMessage _currentOutboundMessage;

        private const string KEY_ENUMERATORID = "EnumeratorId";

        /// <summary>
        /// Only SetSurveyContext assigns this, so SurveyUsesGpsLocation is always derived from the
        /// context currently set.
        /// </summary>
        public QuavivioSurveyContext SurveyContext { get; private set; }

        public void SetSurveyContext(QuavivioSurveyContext surveyContext)
        {
            SurveyContext = surveyContext;
            // A null context counts as not using location. The flag is cached at assignment time
            // and read by OnAppearing and OnDisappearing to decide whether to start or stop the
            // location service.
            SurveyUsesGpsLocation = surveyContext == null ? false : surveyContext.UsesLocationServices();
        }

        public bool SurveyUsesGpsLocation { get; private set; }

        /// <summary>
        /// Dialing code
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Sample PhoneNumber
        /// </summary>
        public string PhoneNumber { get; set; }

        public string PhoneNumberInternational { get; set; }

        /// <summary>
        /// AlertActions combines this with IsCati to decide whether the redial action is offered.
        /// </summary>
        public DialerSampleType DialerSampleType { get; set; }

        /// <summary>
        /// Information about the caller like Gender, AgeGroup, Language, Location,...
        /// </summary>
        public IDictionary<string, string> CallerDemographics { get; set; }

        /// <summary>
        /// continueExisitingSurvey mean StartingBody will be "Survey" and not the "Home" page.  
        /// This resumes the current sample that's probably already going.
        /// </summary>
        public bool ContinueExistingSurvey { get; set; }

        public IList<DeviceEventPhoneCallStatus> PhoneCallStatus { get; set; }

        /// <summary>
        /// this object exists to attach the Alerts.ShowDialog(this.PageBase, view) to the header
        /// </summary>
        CATI.Core.UI.Components.InterviewHeaderPartial _actionView { get; set; }

        private Dictionary<string, string> _exitKeys = new Dictionary<string, string>();
        private List<string> _urlRedirects = new List<string>();
        /// <summary>
        /// Starts as an empty JSON object, so readers get parseable JSON before any translations
        /// are loaded.
        /// </summary>
        private string _translationJson = "{}";
        private string _translationKey = "";

        public InterviewPageController(
            IInversionOfControl ioc,
            IAppCommunications appCommunications,
            IFileSystemMobile fileSystem,
            IRestService restService,
            INetworkSettings networkSettings,
            IViewFactory viewFactory,
            IAudioRecordingService audioRecordingService,
            IMessagingService msgService,
            IDeviceInfo deviceInfo,
            IDeviceService deviceService,
            ILocationService locationService,
            SurveyCacher surveyCacher,
            SurveyProcessor surveyProcessor,
            SurveyEventLogger surveyEventLogger,
            SurveySyncController surveySyncController,
            SurveyViewFactory surveyViewFactory,
            EnumeratorService enumeratorService,
            SampleService sampleService,
            SurveyQualityCheckService surveyQualityCheckService,
            ReConnectService callbackService,
            DebuggingService debuggingService,
            AppDatabase appDatabase,
            IDomInterfaceInjector domInterfaceInjector,
            InterviewerAppService interviewerAppService,
            IAccessibilityServicePermissions accessibilityServicePermissions,
            InterviewProcess interviewProcess,
            InterviewerPollManager interviewerPollManager
            )
            : base(ioc)
        {

            // Each required dependency throws ArgumentNullException naming the parameter, so
            // construction fails before the controller can be used half-wired.
            _ioc = ioc ?? throw new ArgumentNullException("ioc");
            _appCommunications = appCommunications ?? throw new ArgumentNullException("appCommunications");
            _fileSystem = fileSystem ?? throw new ArgumentNullException("fileSystem");
            _restService = restService ?? throw new ArgumentNullException("restService");
            _networkSettings = networkSettings ?? throw new ArgumentNullException("networkSettings");
            _viewFactory = viewFactory ?? throw new ArgumentNullException("viewFactory");
            _audioRecordingService = audioRecordingService ?? throw new ArgumentNullException("audioRecordingService");
            _msgService = msgService ?? throw new ArgumentNullException("msgService");
            _deviceInfo = deviceInfo ?? throw new ArgumentNullException("deviceInfo");
            _deviceService = deviceService ?? throw new ArgumentNullException("deviceService");
            _locationService = locationService ?? throw new ArgumentNullException("locationService");
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException("surveyCacher");
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException("surveyProcessor");
            _surveyEventLogger = surveyEventLogger ?? throw new ArgumentNullException("surveyEventLogger");
            _surveySyncController = surveySyncController ?? throw new ArgumentNullException("surveySyncController");
            _surveyViewFactory = surveyViewFactory ?? throw new ArgumentNullException("surveyViewFactory");
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException("enumeratorService");
            _sampleService = sampleService ?? throw new ArgumentNullException("sampleService");
            _surveyQualityCheckService = surveyQualityCheckService ?? throw new ArgumentNullException("surveyQualityCheckService");
            _callbackService = callbackService ?? throw new ArgumentNullException("callbackService");
            _debuggingService = debuggingService ?? throw new ArgumentNullException("debuggingService");
            _appDatabase = appDatabase ?? throw new ArgumentNullException("appDatabase");
            _interviewerAppService = interviewerAppService ?? throw new ArgumentNullException("interviewerAppService");
            _accessibilityServicePermissions = accessibilityServicePermissions ?? throw new ArgumentNullException("accessibilityServicePermissions");
            _interviewProcess = interviewProcess ?? throw new ArgumentNullException("interviewProcess");
            _interviewerPollManager = interviewerPollManager ?? throw new ArgumentNullException("interviewerPollManager");
            // Translations are wired only when the injector exposes a "translationData" override;
            // otherwise a warning is logged and language translations are not loaded dynamically.
            if (domInterfaceInjector.HasOverride("translationData"))
            {
                if (domInterfaceInjector.LoadOverride("translationData") is DynamicData translations)
                {
                    // The lambda captures this controller, so translations come from its state at
                    // the moment the function is invoked, not from the state at construction.
                    translations.DynamicFunction = () => LoadSurveyTranslations();
                }
                else
                {
                    // The override exists but is some other type, so there is no DynamicFunction
                    // to attach and the page continues without dynamic translations.
                    Log.Warning("IDomInterfaceInjector key for translationData is not a DynamicData.  Cannot dynamically load language translations.");
                }
            }
            else
            {
                Log.Warning("IDomInterfaceInjector does not have a key for translationData");
            }
        }

        public override View StartingHeader()
        {
            // The cast assumes the factory binds a HeaderViewModel to the view it returns; any
            // other binding context throws InvalidCastException here.
            var view = _viewFactory.GetView<HeaderViewModel>();
            var viewModel = (HeaderViewModel)view.BindingContext;
            // The header action button is kept in _actionView so HideActionView and ShowActionView
            // can toggle it later; those calls need this method to have run first.
            _actionView = new CATI.Core.UI.Components.InterviewHeaderPartial
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Command = new Command(() =>
                {
                    // Tapping the header button opens the actions dialog built by AlertActions.
                    AlertActions();
                })
            };
            viewModel.CustomViewRight = _actionView;
            return view;
        }

        public override View StartingBody()
        {
            if (ContinueExistingSurvey)
            {
                // Phone-call tracking restarts on a background thread and is not awaited, so the
                // body is returned without waiting for it.
                ThreadHelper.RunOffUiThread(async () =>
                {
                    await RestartPhoneCallStatusTrackingAsync();
                });

                // if continueing the active sample, that means that it got interrupted
                // possibly stoping/starting the app, switching screens and what not.
                // everything has been saved, but we need to "ResumeSurvey" which gathers
                // all places to start rendering any active state of the survey, and then
                // sends the rendering orders to the body of the page.  This may seem
                // redundant when you navigate away from the survey and then back, but it should be done
                // for any context change.
                ThreadHelper.ForceOnUiThread(() =>
                {
                    // IsBusy stays set for the whole synchronous resume and is cleared in the
                    // finally block whether resuming succeeds or throws.
                    IsBusy = true;
                    try
                    {
                        ResumeSurvey(SurveyContext);
                    }
                    catch (Exception ex)
                    {
                        Log.SurveyError("Error while resuming survey", SurveyContext.Poll.Id, SurveyContext.Poll.Version, _currentOutboundMessage?.PollQuestionInstanceId, _currentOutboundMessage?.QuestionName, ex);
                        // After the error dialog is dismissed, the callback sends a
                        // PageLoadMessage that navigates to the Tasks page instead of leaving a
                        // half-rendered survey.
                        Alerts.ShowUnexpectedError(this.PageBase, null, () =>
                        {
                            // this catches when you refresh the browser mid survey to reset app
                            // and it doesn't have data in the selected task
                            _msgService.Send<PageLoadMessage>(new PageLoadMessage(PageLoad.Tasks));
                        });
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
                // Returns an empty filler view right away; the survey content is rendered later
                // through ResumeSurvey on the UI thread.
                return new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            }
            else
            {
                // For a new sample the body starts on the interview home view; OnBackButton checks
                // for this view type.
                return _viewFactory.GetView<InterviewHomeViewModel>();
            }
        }

        public override View StartingFooter()
        {
            var view = _viewFactory.GetView<FooterBackViewModel>();
            _footerBackViewModel = (FooterBackViewModel)view.BindingContext;
            return view;
        }

        public override void OnLoad()
        {
            base.OnLoad();
            // Read after base.OnLoad so the footer has been laid out and its height is available
            // to restore later.
            _footerHeight = Footer.Height;
            // OnAppearing starts phone-call messaging again, and only OnUnload stops it, so
            // call-state messages keep flowing while the page is hidden.
            _deviceService.StartPhoneCallStateMessaging();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // The six subscriptions are keyed to this controller and match the six unsubscriptions
            // in OnDisappearing, so the handlers run only while the page is visible.
            _msgService.Subscribe<CatiSurveyMessage>(this, CatiSurveyActionHandler);
            _msgService.Subscribe<SurveyQuestionErrorMessage>(this, SurveyQuestionErrorHandler);
            _msgService.Subscribe<SurveyExternalActionMessage>(this, SurveyExternalActionHandler);
            _msgService.Subscribe<DeviceEventPhoneCallStatus>(this, DeviceEventPhoneCallHandler);
            _msgService.Subscribe<LocationMessage>(this, LocationMessageHandler);
            _msgService.Subscribe<LocationErrorMessage>(this, LocationErrorMessageHandler);
            _deviceService.StartPhoneCallStateMessaging();
            // The location service starts only for surveys that use GPS and only if it is not
            // already running; StartServiceAsync is not awaited.
            if (SurveyUsesGpsLocation && !_locationService.IsServiceRunning)
            {
                _locationService.StartServiceAsync(_msgService);
            }
        }

        public void HideFooter()
        {
            Footer.IsVisible = false;
            // Setting HeightRequest to 0 as well as hiding the footer gives its space back to the
            // layout; ShowFooter reverses both steps.
            Footer.HeightRequest = 0d;
        }

        public void ShowFooter()
        {
            Footer.HeightRequest = _footerHeight;
            Footer.IsVisible = true;
        }

        public void HideActionView()
        {
            // _actionView is null until StartingHeader has run, so this call and ShowActionView
            // depend on the header having been built.
            _actionView.IsVisible = false;
        }

        public void ShowActionView()
        {
            _actionView.IsVisible = true;
        }

        /// <summary>
        /// Always returns true, so the platform's default back navigation never runs; from the home
        /// view the page moves to Tasks itself.
        /// </summary>
        public override bool OnBackButton()
        {
            if (Body is InterviewHomeView)
            {
                _msgService.Send<PageLoadMessage>(new PageLoadMessage(PageLoad.Tasks));
            }
            // Runs on every back press with the enum's default value and no extra data, whichever
            // body is showing; the async call is not awaited.
            UpdateSampleStateAsync(default(SampleStatus), null);
            return true;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _msgService.Unsubscribe<CatiSurveyMessage>(this);
            _msgService.Unsubscribe<SurveyQuestionErrorMessage>(this);
            _msgService.Unsubscribe<SurveyExternalActionMessage>(this);
            _msgService.Unsubscribe<DeviceEventPhoneCallStatus>(this);
            _msgService.Unsubscribe<LocationMessage>(this);
            _msgService.Unsubscribe<LocationErrorMessage>(this);
            // Stops the location service only if this survey uses GPS and the service is running,
            // mirroring the start condition in OnAppearing.
            if (SurveyUsesGpsLocation && _locationService.IsServiceRunning)
            {
                _locationService.StopServiceAsync();
            }
        }

        public override void OnUnload()
        {
            base.OnUnload();
            // The phone-call messaging started in OnLoad and OnAppearing is stopped only here.
            _deviceService.StopPhoneCallStateMessaging();
        }

        private void AlertActions()
        {
            Log.Info("AlertActions");
            // A null answer list counts as zero languages, so the language action is hidden.
            var changeLanguageAnswers = SurveyContext.GetChangeLanguageAnswers();
            int langCount = changeLanguageAnswers?.Count() ?? 0;

            // Redial is offered only for CATI surveys whose dialer sample type dials from the app.
            bool redial = SurveyContext.IsCati() && DialerSampleType.DialFromApp();

            var view = _viewFactory.GetView<InterviewActionDialogModel>(vm =>
            {
                vm.ShowRedial = redial;
                // Language switching needs a choice, so one language hides it; for example a count
                // of 2 shows it and a count of 1 does not.
                vm.ShowChangeLanguage = langCount > 1;
                // The debug action follows the application's Debug setting, not the survey.
                vm.ShowDebug = CatiApp.Config.Debug;
                vm.CloseCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                vm.NoteCommand = new Command(() =>
                {
                    ActionsAddNote();
                });
                vm.ChangeLanguageCommand = new Command(() =>
                {
                    ActionsChangeLanguage();
                });
                vm.DispositionCommand = new Command(() =>
                {
                    ActionsUpdateDisposition();
                });
                vm.SendLogsCommand = new Command(() =>
                {
                    ActionsSendLogs();
                });
                vm.RedialCommand = new Command(() =>
                {
                    ActionsRedial();
                });
                vm.DebugCommand = new Command(() =>
                {
                    ActionsDebug();
                });

            });
            Alerts.ShowDialog(this.PageBase, view);
        }

        private void ActionsAddNote()
        {
            Log.Info("ActionsAddNote");
            // The setup callback fills the dialog model before it is shown; each command is bound
            // to the current dialog through the captured vm.
            var view = _viewFactory.GetView<InterviewNotesDialogModel>(vm =>
            {
                vm.CloseCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });

                vm.SaveCommand = new Command(() =>
                {
                    // The save command reads vm.Note when tapped, so it saves whatever the user
                    // typed, not the prefilled value.
                    this.NoteSave(vm.Note);
                });
                // The null-conditional chain leaves the note null when there is no context, poll
                // state or current response, so the dialog opens empty.
                vm.Note = SurveyContext?.UserPollState?.CurrentUserResponse?.Notes;
            });
            Alerts.ShowDialog(this.PageBase, view);
        }

        private void ActionsChangeLanguage()
        {
            Log.Info("ActionsChangeLanguage");
            var view = _viewFactory.GetView<InterviewChangeLanguageDialogModel>(vm =>
            {
                vm.CloseCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                vm.CancelCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                vm.ConfirmCommand = new Command<object>(async (keyTranslation) =>
                {
                    // With nothing selected, confirm does nothing and the dialog stays open.
                    if (vm.Selected != null)
                    {
                        // The language change finishes first; its returned outbound message is
                        // what LoadNextQuestion renders afterwards.
                        var outbound = await _surveyProcessor.ChangeLanguageAsync(SurveyContext, vm.Selected.Key);
                        // Responses and poll state are queued only after the processor has applied
                        // the language change, and before the next question is rendered.
                        QueueSendUserReponses(SurveyContext);
                        QueueSendUserPollState(SurveyContext);
                        LoadNextQuestion(outbound);
                        // The dialog closes only after the new question has been handed to
                        // LoadNextQuestion.
                        this.PageBase.HideAlert();
                    }
                });
                vm.Languages = GetAvailableLanguages();
            });
            Alerts.ShowDialog(this.PageBase, view);
        }

        /// <summary>
        /// Builds one button per change-language answer in answer order; a null answer list yields
        /// an empty list.
        /// </summary>
        private List<ButtonView> GetAvailableLanguages()
        {
            int i = 0;
            var languages = new List<ButtonView>();
            var changeLangAnswers = SurveyContext.GetChangeLanguageAnswers();
            if (changeLangAnswers != null)
            {
                foreach (var changeLanguageAnswer in changeLangAnswers)
                {
                    string culture = changeLanguageAnswer.Culture;
                    // Culture falls back in order: the answer's own culture, then the poll's
                    // default language, then "en"; for example an empty answer culture with poll
                    // default "fr" gives "fr", and both empty gives "en".
                    if (string.IsNullOrEmpty(culture))
                    {
                        culture = SurveyContext?.Poll?.DefaultLanguage;
                        if (string.IsNullOrEmpty(culture))
                        {
                            // Falling back to "en" is logged as a survey programming error so the
                            // missing default can be found, while the dialog still gets a usable
                            // culture.
                            Log.SurveyProgrammingError($"No defualt culture for {changeLanguageAnswer.Category}, using en", SurveyContext.Poll.Id, SurveyContext.Poll.Version,
                                _currentOutboundMessage?.PollQuestionInstanceId ,_currentOutboundMessage?.QuestionName, null);
                            culture = "en";
                        }
                    }
                    languages.Add(new ButtonView(i, culture, changeLanguageAnswer.Category));
                }
            }
            return languages;
        }

        private void ActionsUpdateDisposition()
        {
            Log.Info("ActionsUpdateDisposition");
            View view = null;

            // A null context or null dispositions makes this lifted comparison false, so the
            // legacy dialogs are used; only a non-empty disposition list picks the dynamic dialog.
            if (SurveyContext?.PollDispositions?.Count > 0)
            {
                view = GetDynamicDispositionsDialog(SurveyContext?.PollDispositions);
            }
            else if (SurveyContext.IsCati())
            {
                view = GetLegacyCatiDialog(SurveyContext);
            }
            else
            {
                view = GetLegacyCapiDialog(SurveyContext);
            }


            if (view != null)
            {
                Alerts.ShowDialog(this.PageBase, view);
            }
            else
            {
                // No dialog is shown in this case; the error is logged with poll id and version
                // falling back to 0 when the context or poll is missing.
                Log.SurveyProgrammingError($"Unable to show the disposition dialog because there is no dialog model",
                                    SurveyContext?.Poll?.Id ?? 0, SurveyContext?.Poll?.Version ?? 0, null, null, null);
            }
        }
    }
}
