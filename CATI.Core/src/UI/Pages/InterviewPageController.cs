/*
 * Runs the interview page: it builds header, body and footer, starts or resumes a survey through
 * SurveyProcessor, and posts each resulting OutboundQuaviVioMessage as a LoadQuestion
 * CatiSurveyMessage, which its own bus handler then forwards to LoadQuestion. The header action
 * button opens dialogs for notes, language, disposition, logs, redial and debug. Call Back walks
 * through dialogs that share one CallBackDataModel and ends in a saved CallBackRecord and a
 * reminder. Survey recording actions start and stop audio, log each take in
 * UserPollState.ClientData, then encrypt and queue the file. SetSurveyContext must run before the
 * page is built, and the OnAppearing subscriptions are released in OnDisappearing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.DialogModels;
using CATI.Core.UI.ViewModels;
using GarmeRia.AudioRecording.Models;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Core.Models;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.FileSystem.Common;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Mobile.Web.Dom;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Mobile.Web.WebView;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication.Models;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.Survey;
using GarmeRia.Package.Survey.Messaging;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Subviews;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using CATI.Core.Extensions;
using GarmeRia.Core.Extensions;
using GarmeRia.Package.Survey.Extensions;

namespace CATI.Core.UI.Pages
{
    using View = Xamarin.Forms.View;

    /// <summary>
    /// Besides driving the page, the controller is the object that question subviews and the web
    /// view call back into. The IReceieveQuestionAnswer members and the IWebEventsBridge members
    /// are grouped in their own regions near the end.
    /// </summary>
    public class InterviewPageController
        : CatiHeaderBodyFooterPageController, IWebEventsBridge, IScanData, IReceieveQuestionAnswer
    {
        /// <summary>
        /// Metadata key handed to StartRecord, paired with the EnumeratorId of the current
        /// UserPollState so the recording carries who ran the interview.
        /// </summary>
        private const string KEY_ENUMERATORID = "EnumeratorId";

        /// <summary>
        /// Besides the base constructor, the container is used again at record start and stop to
        /// resolve IAudioRecordingService afresh on each call.
        /// </summary>
        private readonly IInversionOfControl _ioc;
        private readonly IAppCommunications _appCommunications;
        private readonly IFileSystemMobile _fileSystem;

        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;
        private readonly IViewFactory _viewFactory;
        private readonly IMessagingService _msgService;

        /// <summary>
        /// Only read in SaveCallbackInformationAsync, to note whether audio was recording when a
        /// call back was saved; the recording itself goes through the instance resolved from _ioc.
        /// </summary>
        private readonly IAudioRecordingService _audioRecordingService;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IDeviceService _deviceService;
        private readonly ILocationService _locationService;

        private readonly SurveyCacher _surveyCacher;
        private readonly SurveyProcessor _surveyProcessor;
        private readonly SurveySyncController _surveySyncController;
        private readonly SurveyViewFactory _surveyViewFactory;
        private readonly CATI.Core.Services.EnumeratorService _enumeratorService;
        private readonly CATI.Core.Services.SampleService _sampleService;
        private readonly InterviewerAppService _interviewerAppService;
        private readonly CallBackService _callbackService;
        private readonly AppDatabase _appDatabase;

        private FooterBackViewModel _footerBackViewModel;
        /// <summary>
        /// Captured in OnLoad so that ShowFooter can restore the height after HideFooter has forced
        /// HeightRequest to 0; before OnLoad it is 0.
        /// </summary>
        private double _footerHeight;

        public QuavivioSurveyContext SurveyContext { get; private set; }
        /// <summary>
        /// Besides storing the context, this caches whether the survey uses location services,
        /// which gates starting and stopping the location service. A null context gives false.
        /// </summary>
        public void SetSurveyContext(QuavivioSurveyContext surveyContext)
        {
            SurveyContext = surveyContext;
            SurveyUsesGpsLocation = surveyContext?.UsesLocationServices() ?? false;
        }
        public bool SurveyUsesGpsLocation { get; private set; }
        /// <summary>
        /// CountryCode and PhoneNumber feed the redial number and, together with DialerSampleType
        /// and PhoneNumberInternational, the CallBackRecord and the call back error log.
        /// </summary>
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string PhoneNumberInternational { get; set; }
        public DialerSampleType DialerSampleType { get; set; }
        public IDictionary<string, string> CallerDemographics { get; set; }
        /// <summary>
        /// Chosen by the caller before the body is built: true makes StartingBody resume
        /// SurveyContext, false shows the interview home view.
        /// </summary>
        public bool ContinueExistingSurvey { get; set; }
        /// <summary>
        /// Replaced with a fresh list by RestartPhoneCallStatusTrackingAsync, appended to by
        /// DeviceEventPhoneCallHandler, and attached to the survey context when a call back is
        /// scheduled.
        /// </summary>
        public IList<DeviceEventPhoneCallStatus> PhoneCallStatus { get; set; }

        /// <summary>
        /// Created in StartingHeader, so HideActionView and ShowActionView can only work after the
        /// header has been built.
        /// </summary>
        private InterviewHeaderPartial _actionView { get; set; }

        /// <summary>
        /// Maps each trigger URL of the current question to the answer category it selects.
        /// ResetUrlData rebuilds it and DataReceived searches it.
        /// </summary>
        private Dictionary<string, string> _exitKeys = new Dictionary<string, string>();
        /// <summary>
        /// URLs the web view has requested since the last ResetUrlData, in order.
        /// GetRedirectsString joins them into the Redirects metadata of an automatic answer.
        /// </summary>
        private List<string> _urlRedirects = new List<string>();

        /// <summary>
        /// Every service that is kept in a field is checked for null and throws
        /// ArgumentNullException if missing. domInterfaceInjector is used only inside the
        /// constructor and is not stored.
        /// </summary>
        public InterviewPageController(IInversionOfControl ioc,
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
                                       SurveySyncController surveySyncController,
                                       SurveyViewFactory surveyViewFactory,
                                       CATI.Core.Services.EnumeratorService enumeratorService,
                                       CATI.Core.Services.SampleService sampleService,
                                       CallBackService callbackService,
                                       AppDatabase appDatabase,
                                       IDomInterfaceInjector domInterfaceInjector,
                                       InterviewerAppService interviewerAppService) : base(ioc)
        {
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
            _appCommunications = appCommunications ?? throw new ArgumentNullException(nameof(appCommunications));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _audioRecordingService = audioRecordingService ?? throw new ArgumentNullException(nameof(audioRecordingService));
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _locationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));
            _surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));
            _surveyViewFactory = surveyViewFactory ?? throw new ArgumentNullException(nameof(surveyViewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _sampleService = sampleService ?? throw new ArgumentNullException(nameof(sampleService));
            _callbackService = callbackService ?? throw new ArgumentNullException(nameof(callbackService));
            _appDatabase = appDatabase ?? throw new ArgumentNullException(nameof(appDatabase));
            _interviewerAppService = interviewerAppService ?? throw new ArgumentNullException(nameof(interviewerAppService));

            // When the injector holds a DynamicData for "translationData", its DynamicFunction is
            // pointed at LoadSurveyTranslations, so the value comes from the survey's current
            // language. If the key is absent or holds another type, only a warning is logged and
            // no translations are wired in.
            if (domInterfaceInjector.HasOverride("translationData"))
            {
                DynamicData dd = domInterfaceInjector.LoadOverride("translationData") as DynamicData;
                if (dd != null)
                    dd.DynamicFunction = () => LoadSurveyTranslations();
                else
                    Log.Warning("IDomInterfaceInjector key for translationData is not a DynamicData.  Cannot dynamically load language translations.");
            }
            else
                Log.Warning("IDomInterfaceInjector does not have a key for translationData");
        }

        /// <summary>
        /// Takes the header view from the factory and places an InterviewHeaderPartial on its right
        /// side through the HeaderViewModel. Tapping it opens the action menu in AlertActions.
        /// </summary>
        public override View StartingHeader()
        {
            View v = _viewFactory.GetView<HeaderViewModel>();
            HeaderViewModel vm = v.BindingContext as HeaderViewModel;
            _actionView = new InterviewHeaderPartial()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Command = new Command(() =>
                {
                    this.AlertActions();
                })
            };
            vm.CustomViewRight = _actionView;

            return v;
        }

        /// <summary>
        /// When resuming, phone call tracking is restarted on a background task without waiting for
        /// it. ResumeSurvey is then forced onto the UI thread under IsBusy. The returned
        /// ContentView is an empty placeholder, because the question is loaded through the
        /// LoadNextQuestion message path. When not resuming, the interview home view is returned.
        /// </summary>
        public override View StartingBody()
        {
            if (ContinueExistingSurvey)
            {
                Task.Run(async () =>
                {
                    await this.RestartPhoneCallStatusTrackingAsync();
                });

                ThreadHelper.ForceOnUiThread(() =>
                {
                    IsBusy = true;

                    try
                    {
                        this.ResumeSurvey(this.SurveyContext);
                    }
                    catch (Exception err)
                    {
                        // The question fields are read null-conditionally because the failure can
                        // happen before any question has been loaded into _currentOutboundMessage.
                        Log.SurveyError($"Error while resuming survey", SurveyContext.Poll.Id, SurveyContext.Poll.Version, _currentOutboundMessage?.PollQuestionInstanceId, _currentOutboundMessage?.QuestionName, err);
                        // After the unexpected-error dialog is dismissed, the app is sent back to
                        // the task list through a PageLoadMessage.
                        Dialog.Alerts.ShowUnexpectedError(this.PageBase, null, () =>
                        {
                            _msgService.Send(new PageLoadMessage(PageLoad.Tasks));
                        });
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });

                return new ContentView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
            }
            else
            {
                return _viewFactory.GetView<InterviewHomeViewModel>();
            }
        }

        public override View StartingFooter()
        {
            View v = _viewFactory.GetView<FooterBackViewModel>();
            // The view model is kept in a field; the rest of the shown code does not read it.
            _footerBackViewModel = v.BindingContext as FooterBackViewModel;
            return v;
        }

        /// <summary>
        /// The footer height is read here, once the layout exists, for ShowFooter to restore later.
        /// Phone call state messaging is started both here and in OnAppearing, and stopped in
        /// OnUnload.
        /// </summary>
        public override void OnLoad()
        {
            base.OnLoad();

            _footerHeight = this.Footer.Height;

            _deviceService.StartPhoneCallStateMessaging();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // These four subscriptions match the four Unsubscribe calls in OnDisappearing, so bus
            // messages sent while the page is hidden reach none of these handlers.
            _msgService.Subscribe<CatiSurveyMessage>(this, CatiSurveyActionHandler);
            _msgService.Subscribe<SurveyQuestionErrorMessage>(this, SurveyQuestionErrorHandler);
            _msgService.Subscribe<SurveyExternalActionMessage>(this, SurveyExternalActionHandler);
            _msgService.Subscribe<DeviceEventPhoneCallStatus>(this, DeviceEventPhoneCallHandler);

            _deviceService.StartPhoneCallStateMessaging();

            // if the location service is not running and enabled, start it
            if (this.SurveyUsesGpsLocation && !_locationService.IsServiceRunning)
            {
                // The start is not awaited. It runs only for surveys flagged for location use and
                // only when the service is not already running.
                _locationService.StartServiceAsync(_msgService);
            }
        }

        /// <summary>
        /// Setting HeightRequest to 0 as well as hiding the footer frees its space in the layout.
        /// ShowFooter reverses both steps using the height stored in OnLoad.
        /// </summary>
        public void HideFooter()
        {
            this.Footer.IsVisible = false;
            this.Footer.HeightRequest = 0;
        }

        public void ShowFooter()
        {
            this.Footer.HeightRequest = _footerHeight;
            this.Footer.IsVisible = true;
        }

        public void HideActionView()
        {
            _actionView.IsVisible = false;
        }

        public void ShowActionView()
        {
            _actionView.IsVisible = true;
        }

        /// <summary>
        /// Every call returns true, so the back press is always reported as handled. From the home
        /// view it also navigates to the task list. In every case the sample is marked NoAnswer
        /// through UpdateSampleStateAsync, which is started without being awaited.
        /// </summary>
        public override bool OnBackButton()
        {
            if (this.Body is CATI.Core.UI.View.InterviewHomeView)
            {
                _msgService.Send(new PageLoadMessage(PageLoad.Tasks));
            }
            UpdateSampleStateAsync(SampleStatus.NoAnswer);

            return true;
        }

        #region Interaction Code
        public override void OnDisappearing()
        {
            base.OnDisappearing();

            _msgService.Unsubscribe<CatiSurveyMessage>(this);
            _msgService.Unsubscribe<SurveyQuestionErrorMessage>(this);
            _msgService.Unsubscribe<GarmeRia.Package.Survey.Messaging.SurveyExternalActionMessage>(this);
            _msgService.Unsubscribe<DeviceEventPhoneCallStatus>(this);

            // if the location service is running, stop it
            if (this.SurveyUsesGpsLocation && _locationService.IsServiceRunning)
            {
                _locationService.StopServiceAsync();
            }
        }

        public override void OnUnload()
        {
            base.OnUnload();

            // Pairs with the StartPhoneCallStateMessaging call in OnLoad.
            _deviceService.StopPhoneCallStateMessaging();
        }

        #region UI Intractions
        /// <summary>
        /// Builds the action menu. Change Language appears only when the survey offers more than
        /// one change-language answer, Redial only for CATI surveys whose sample type dials from
        /// the app, and Debug only in a debug configuration. Each command opens its own follow-up
        /// dialog.
        /// </summary>
        private void AlertActions()
        {
            Log.Info($"AlertActions");

            IEnumerable<Answer> ans = SurveyContext.GetChangeLanguageAnswers();
            // A null answer set counts as zero languages, which hides the Change Language option.
            int langCount = ans?.Count() ?? 0;
            bool redial = SurveyContext.IsCati() && DialerSampleType.DialFromApp();

            View v = _viewFactory.GetView<InterviewActionDialogModel>((vmObj) =>
            {
                InterviewActionDialogModel vm = vmObj as InterviewActionDialogModel;
                vm.ShowRedial = redial;
                vm.ShowChangeLanguage = langCount > 1;
                vm.ShowDebug = CatiApp.Config.Debug;

                vm.CloseCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });

                vm.NoteCommand = new Command(() =>
                {
                    this.ActionsAddNote();
                });

                vm.ChangeLanguageCommand = new Command(() =>
                {
                    this.ActionsChangeLanguage();
                });

                vm.DispositionCommand = new Command(() =>
                {
                    this.ActionsUpdateDisposition();
                });

                vm.SendLogsCommand = new Command(() =>
                {
                    this.ActionsSendLogs();
                });

                vm.RedialCommand = new Command(() =>
                {
                    this.ActionsRedial();
                });

                vm.DebugCommand = new Command(() =>
                {
                    this.ActionsDebug();
                });
            });

            Dialog.Alerts.ShowDialog(this.PageBase, v);
        }

        /// <summary>
        /// Opens the notes dialog pre-filled with the notes of the current response. Saving goes
        /// through NoteSave, which overwrites those notes.
        /// </summary>
        private void ActionsAddNote()
        {
            Log.Info($"ActionsAddNote");

            View v = _viewFactory.GetView<InterviewNotesDialogModel>((vmObj) =>
            {
                InterviewNotesDialogModel vm = vmObj as InterviewNotesDialogModel;

                vm.CloseCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                vm.SaveCommand = new Command(() =>
                {
                    this.NoteSave(vm.Note);
                });

                vm.Note = this.SurveyContext?.UserPollState?.CurrentUserResponse?.Notes;
            });

            Dialog.Alerts.ShowDialog(this.PageBase, v);
        }

        /// <summary>
        /// Confirm does nothing until a language is selected. It then asks SurveyProcessor to
        /// switch to the selected key and loads the returned message; a null message makes
        /// LoadNextQuestion show its error dialog. Only after that is the dialog hidden.
        /// </summary>
        private void ActionsChangeLanguage()
        {
            Log.Info($"ActionsChangeLanguage");

            View v = _viewFactory.GetView<InterviewChangeLanguageDialogModel>((vmObj) =>
            {
                InterviewChangeLanguageDialogModel vm = vmObj as InterviewChangeLanguageDialogModel;

                vm.CloseCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                vm.CancelCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                vm.ConfirmCommand = new Command(async (keyTranslation) =>
                {
                    if (vm.Selected != null)
                    {
                        OutboundQuaviVioMessage outMsg = await this._surveyProcessor.ChangeLanguageAsync(this.SurveyContext, vm.Selected.Key);
                        this.LoadNextQuestion(outMsg);
                        this.PageBase.HideAlert();
                    }
                });

                vm.Languages = GetAvailableLanguages();
            });

            Dialog.Alerts.ShowDialog(this.PageBase, v);
        }

        /// <summary>
        /// Turns each change-language answer into a ButtonView of culture and category. A missing
        /// culture falls back to the poll's DefaultLanguage, then to "en". For example, an answer
        /// without a culture in a poll whose default is "fr" gets "fr"; if both are empty it gets
        /// "en" and a survey programming error is logged. No answers gives an empty list.
        /// </summary>
        private List<ButtonView> GetAvailableLanguages()
        {
            int index = 0;
            List<ButtonView> langs = new List<ButtonView>();
            IEnumerable<Answer> changeAns = this.SurveyContext.GetChangeLanguageAnswers();
            if (changeAns != null)
            {
                foreach (Answer ans in changeAns)
                {
                    string culture = ans.Culture;
                    if (string.IsNullOrEmpty(culture))
                    {
                        // If the answer does not define a culture, use the default culture of the survey
                        culture = this.SurveyContext?.Poll?.DefaultLanguage;

                        // If the default culture is empty, still use the poll deafault of English, that way
                        // there is no chance of this becoming blank
                        if (string.IsNullOrEmpty(culture))
                        {
                            Log.SurveyProgrammingError($"No defualt culture for {ans.Category}, using en", SurveyContext.Poll.Id, SurveyContext.Poll.Version, this._currentOutboundMessage?.PollQuestionInstanceId, this._currentOutboundMessage?.QuestionName);
                            culture = "en";
                        }
                    }

                    langs.Add(new ButtonView(index, culture, ans.Category));
                }
            }

            return langs;
        }

        /// <summary>
        /// Offers four dispositions, keyed Refusal, CallBack, Ineligible and Disconnected, with
        /// indexes 0 to 3. CallBack and Disconnected are active only for CATI surveys. The note
        /// typed in the dialog replaces the response notes when confirmed.
        /// </summary>
        private void ActionsUpdateDisposition()
        {
            Log.Info($"ActionsUpdateDisposition");

            View v = _viewFactory.GetView<InterviewUpdateDispositionDialogModel>((vmObj) =>
            {
                InterviewUpdateDispositionDialogModel vm = vmObj as InterviewUpdateDispositionDialogModel;

                int index = 0;
                QuavivioSurveyContext curContext = this.SurveyContext;
                List<ListOption> disposisions = new List<ListOption>();
                // The Refusal option passes an empty text and sets Translation instead, which
                // reads as Hang Up/Refusal for CATI surveys and as Refusal otherwise.
                disposisions.Add(new ListOption(index++, "Refusal", string.Empty, AppResourceConstants.ExtraSelectedButton, AppResourceConstants.ExtraUnselectedButton) { Translation = this.SurveyContext.IsCati() ? Translate.GetTranslation("survey.call_dispo_hang_up", "Hang Up/Refusal") : Translate.GetTranslation("survey.call_dispo_refusal", "Refusal") });
                disposisions.Add(new ListOption(index++, "CallBack", Translate.GetTranslation("survey.call_dispo_call_back", "Call Back"), AppResourceConstants.ExtraSelectedButton, AppResourceConstants.ExtraUnselectedButton) { IsActive = this.SurveyContext.IsCati() });
                disposisions.Add(new ListOption(index++, "Ineligible", Translate.GetTranslation("survey.call_dispo_ineligible", "Not Eligible"), AppResourceConstants.ExtraSelectedButton, AppResourceConstants.ExtraUnselectedButton));
                disposisions.Add(new ListOption(index++, "Disconnected", Translate.GetTranslation("survey.call_dispo_disconnected", "Disconnected"), AppResourceConstants.ExtraSelectedButton, AppResourceConstants.ExtraUnselectedButton) { IsActive = this.SurveyContext.IsCati() });
                vm.Dispositions = disposisions;
                vm.CloseCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                vm.CancelCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                vm.ConfirmCommand = new Command(() =>
                {
                    // If several options report IsSelected, the first in list order wins. If none
                    // is selected, only an error is logged and the dialog stays open.
                    ListOption sel = vm.Dispositions.FirstOrDefault(d => d.IsSelected);
                    if (sel != null)
                        ChangeDisposition(sel.Key, vm.Note, fromActionButton: true);
                    else
                        Log.Error("Empty selected ListOption on InterviewPage!");
                });
                vm.Note = curContext?.UserPollState?.CurrentUserResponse?.Notes;
            });

            Dialog.Alerts.ShowDialog(this.PageBase, v);
        }

        private void ActionsSendLogs()
        {
            Log.Info($"ActionsSendLogs");

            View v = _viewFactory.GetView<InterviewSendLogsDialogModel>((vmObj) =>
            {
                InterviewSendLogsDialogModel vm = vmObj as InterviewSendLogsDialogModel;

                vm.CloseCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                vm.CancelCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                // The notes typed into the dialog become the additional comments of the support
                // request sent by SendLogsAsync.
                vm.SendLogsCommand = new Command(async () =>
                {
                    await SendLogsAsync(vm?.Notes);
                });
            });

            Dialog.Alerts.ShowDialog(this.PageBase, v);
        }

        /// <summary>
        /// Redial looks up the stored CountryCode. When a match is found, PhoneNumber is built with
        /// it; otherwise the raw PhoneNumber is used and the miss is logged. A "+" is prepended in
        /// both cases, so PhoneNumber "5551234" with no match dials "+5551234". With
        /// SkipNumberDialer set, the number is only shown and the redial dialog stays open.
        /// </summary>
        private void ActionsRedial()
        {
            Log.Info($"ActionsRedial");

            View v = _viewFactory.GetView<InterviewRedialDialogModel>((vmObj) =>
            {
                InterviewRedialDialogModel vm = vmObj as InterviewRedialDialogModel;

                vm.CloseCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
                vm.RedialCommand = new Command(async () =>
                {
                    CountryCodeInfo countryCode = await _interviewerAppService.GetCountryCodeAsync(CountryCode);
                    if (countryCode == null)
                    {
                        Log.Error($"Unable to find match country code for {CountryCode}");
                    }

                    string toDial = countryCode != null ? PhoneNumber.BuildPhoneNumber(countryCode) : PhoneNumber;
                    toDial = "+" + toDial;

                    if (CatiApp.Config.SkipNumberDialer == true)
                    {
                        Dialog.Alerts.ShowConfirmInfoDialog(this.PageBase, "", $"SkipNumberDialer is true and will not open the dialer. The number that would be dialed is {toDial}", QuickTranslate.DialogOk, null);
                    }
                    else
                    {
                        await _deviceService.MakeCallAsync(toDial);

                        this.PageBase.HideAlert();
                    }
                });
            });

            Dialog.Alerts.ShowDialog(this.PageBase, v);
        }

        /// <summary>
        /// The debug dialog only offers a close command.
        /// </summary>
        private void ActionsDebug()
        {
            Log.Info($"ActionsDebug");

            View v = _viewFactory.GetView<InterviewDebugDialogModel>((vmObj) =>
            {
                InterviewDebugDialogModel vm = vmObj as InterviewDebugDialogModel;

                vm.CloseCommand = new Command(() =>
                {
                    this.PageBase.HideAlert();
                });
            });

            Dialog.Alerts.ShowDialog(this.PageBase, v);
        }

        /// <summary>
        /// The note is written straight to CurrentUserResponse, so UserPollState and a current
        /// response must already exist.
        /// </summary>
        private void NoteSave(string note)
        {
            Log.Info("NoteSave");

            SurveyContext.UserPollState.CurrentUserResponse.Notes = note;

            this.PageBase.HideAlert();
        }

        /// <summary>
        /// Refuses to run before the survey has a current response: it logs a critical error and
        /// offers a way back to tasks. The note is stored before branching, so both paths keep it.
        /// CallBack continues into the call back dialogs with the alert still open. Any other key
        /// hides the alert and closes the survey through the CloseSurvey delegate, which calls
        /// CloseMidSurvey with that key.
        /// </summary>
        private void ChangeDisposition(string disp, string note, bool fromActionButton)
        {
            Log.Info("ChangeDisposition");

            if (this.SurveyContext?.UserPollState?.CurrentUserResponse == null)
            {
                Log.Critical($"It should not be possible to try to update the disposition BEFORE a survey has been officially started", new ArgumentNullException());
                Dialog.Alerts.ShowUnexpectedError(this.PageBase, null, () => GoToTasks());
                return;
            }

            SurveyContext.UserPollState.CurrentUserResponse.Notes = note;

            if (disp == "CallBack")
            {
                // Note: Call Backs are saved outside the normal update sample state
                ShowCallBackDialog(fromActionButton);
            }
            else
            {
                this.PageBase.HideAlert();
                this.CloseSurvey(disp);
            }
        }

        /// <summary>
        /// Seeds the shared CallBackDataModel with today at local midnight as LocalDate and the
        /// current time of day as LocalTime, so a press at 14:35 gives today 00:00 plus 14:35.
        /// Surveys whose settings allow resuming past midnight go straight to time selection.
        /// Missing settings or no resume past midnight show the midnight warning first.
        /// </summary>
        private void ShowCallBackDialog(bool fromActionButton)
        {
            var localTime = DateTime.Now;
            var dataModel = new CallBackDataModel();
            dataModel.LocalDate = new DateTime(localTime.Year, localTime.Month, localTime.Day, 0, 0, 0, DateTimeKind.Local);
            dataModel.LocalTime = localTime.TimeOfDay;
            dataModel.FromActionButton = fromActionButton;
            dataModel.PollId = this.SurveyContext.Poll.Id;

            CallBackSettings cbSettings = this.SurveyContext.GetCallBackSettings();
            if (cbSettings == null)
            {
                Log.Warning($"GetCallBackSettings returned null on pollId {this.SurveyContext.Poll.Id}-{this.SurveyContext.Poll.Version}");
                this.CallbackMidnightWarning(dataModel);
            }
            else if (cbSettings.resumePastMidnight)
            {
                // because the survey is setup to resume the next day, we can go ahead
                // and just let the user pick a time with an assumption that it is the next day
                CallbackSelectTime(dataModel);
            }
            else
            {
                // the survey is NOT setup to resume the next day, so required that
                // the user picks a time before midnight
                CallbackMidnightWarning(dataModel);
            }
        }

        /// <summary>
        /// Close and Cancel leave the flow through CloseCallbackPopupFlow. Continue passes the same
        /// data model on to time selection, so the values chosen so far travel through every step.
        /// </summary>
        private void CallbackMidnightWarning(CallBackDataModel dataModel)
        {
            Log.Info("CallbackMidnightWarning");

            View v = _viewFactory.GetView<InterviewCallBackIntroDialogModel>((vmObj) =>
            {
                InterviewCallBackIntroDialogModel vm = vmObj as InterviewCallBackIntroDialogModel;

                vm.DataModel = dataModel;

                vm.CloseCommand = new Command(() =>
                {
                    this.CloseCallbackPopupFlow(vm.DataModel);
                });
                vm.CancelCommand = new Command(() =>
                {
                    this.CloseCallbackPopupFlow(vm.DataModel);
                });
                vm.ContinueCommand = new Command(() =>
                {
                    this.CallbackSelectTime(vm.DataModel);
                });
            });

            Dialog.Alerts.ShowDialog(this.PageBase, v);
        }

        /// <summary>
        /// The picker cannot go earlier than the moment the dialog is built, and Next carries the
        /// chosen date and time to the confirm step.
        /// </summary>
        private void CallbackSelectTime(CallBackDataModel dataModel)
        {
            Log.Info("CallbackSelectTime");

            View v = _viewFactory.GetView<InterviewCallBackScheduleDialogModel>((vmObj) =>
            {
                InterviewCallBackScheduleDialogModel vm = vmObj as InterviewCallBackScheduleDialogModel;

                vm.DataModel = dataModel;

                vm.CloseCommand = new Command(() =>
                {
                    this.CloseCallbackPopupFlow(vm.DataModel);
                });
                vm.NextCommand = new Command(() =>
                {
                    this.CallbackConfirmView(vm.DataModel);
                });

                vm.MinimumDate = DateTime.Now;
            });

            Dialog.Alerts.ShowDialog(this.PageBase, v);
        }

        /// <summary>
        /// Final step of the call back dialogs: Confirm saves and schedules the call back, and
        /// Close leaves through the shared close path.
        /// </summary>
        private void CallbackConfirmView(CallBackDataModel dataModel)
        {
            Log.Info("CallbackConfirmView");

            View v = _viewFactory.GetView<InterviewCallBackConfirmDialogModel>((vmObj) =>
            {
                InterviewCallBackConfirmDialogModel vm = vmObj as InterviewCallBackConfirmDialogModel;

                vm.DataModel = dataModel;

                vm.CloseCommand = new Command(() =>
                {
                    this.CloseCallbackPopupFlow(vm.DataModel);
                });
                vm.ConfirmCommand = new Command(async () =>
                {
                    await ScheduledCallbackAsync(vm.DataModel);
                });
            });

            Dialog.Alerts.ShowDialog(this.PageBase, v);
        }

        /// <summary>
        /// Hides the current dialog. When the flow did not start from the action button, the survey
        /// also steps back one question through PreviousQuestion.
        /// </summary>
        private void CloseCallbackPopupFlow(CallBackDataModel dataModel)
        {
            this.PageBase.HideAlert();

            if (dataModel.FromActionButton == false)
            {
                this.PreviousQuestion();
            }
        }

        /// <summary>
        /// Saves the call back while busy. On a failed save it shows an error and returns, leaving
        /// the survey open so the user can retry. On success it stores the notes and closes the
        /// survey as CallBack. Any exception is only logged, and IsBusy is cleared by the finally
        /// block either way.
        /// </summary>
        private async Task ScheduledCallbackAsync(CallBackDataModel dataModel)
        {
            Log.Info("ScheduledCallbackAsync");

            this.PageBase.HideAlert();

            this.IsBusy = true;
            try
            {
                // Phone call statuses are added to the context before the save, since
                // CreateCallbackRecordAsync is given that context.
                this.SurveyContext.AddPhoneStatuses(this.PhoneCallStatus);

                bool success = await this.SaveCallbackInformationAsync(dataModel);

                if (!success)
                {
                    this.IsBusy = false;
                    Dialog.Alerts.ShowConfirmErrorDialog(this.PageBase, QuickTranslate.DialogError, Translate.GetTranslation("survey.error_unable_to_save_call_back", "Unable to save the call back information, please try again"), QuickTranslate.DialogOk);
                    return;
                }

                this.SurveyContext.UserPollState.CurrentUserResponse.Notes = dataModel.Notes;
                this.CloseSurvey("CallBack");

                // Schedule an alert 10 minutes before the call back is due
                if (dataModel.GetDateTimeCombinedLocal().AddMinutes(-10) > DateTime.Now)
                {
                    string scheduleResults = await _appCommunications.ScheduleNotification(dataModel.GetDateTimeCombinedLocal().AddMinutes(-10),
                                                        Translate.GetTranslation("survey.call_back_prompt_reminder_title", "You have a scheduled Call Back in the next 10 min."),
                                                        Translate.GetTranslation("survey.call_back_prompt_reminder_body", "Reminder: You had scheduled a Call Back in the Northwind Dialer application in the next 10 minutes"),
                                                        null);

                    if (string.IsNullOrEmpty(scheduleResults))
                    {
                        DateTime cb = dataModel.GetDateTimeCombinedLocal();
                        Log.Error($"Unable to set up alert for a call back on {_enumeratorService.UserId} {this.CountryCode} {this.DialerSampleType} {this.PhoneNumber} {this.PhoneNumberInternational} {cb.ToLongDateString()} {cb.ToLongTimeString()}");
                    }
                }
            }
            catch (Exception err)
            {
                Log.Error($"Error while saving or closing a survey", err);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Creates the record from the survey context, the enumerator's user id, the phone fields,
        /// the chosen time converted to UTC, the poll expiry and the current recording flag. A null
        /// record returns false. The record is also serialized into ClientData, stamped with its
        /// language, and then added through the callback service. A failed insert deletes the file
        /// at SurveyContextFilePath; a successful one refreshes the call back count.
        /// </summary>
        private async Task<bool> SaveCallbackInformationAsync(CallBackDataModel dataModel)
        {
            bool success = false;

            QuavivioSurveyContext curContext = this.SurveyContext;
            string calledTo = _enumeratorService.UserId;
            DateTime localDate = dataModel.GetDateTimeCombinedUtc();
            DateTime? surveyExpires = curContext?.Poll?.ExpireDate;
            bool wasRecording = this._audioRecordingService?.IsRecording ?? false;


            // Step #1: Create a new CallbackRecord
            CallBackRecord cbRecord = await _callbackService.CreateCallbackRecordAsync(curContext,
                                                                                       calledTo,
                                                                                       CountryCode,
                                                                                       DialerSampleType,
                                                                                       PhoneNumber,
                                                                                       PhoneNumberInternational,
                                                                                       localDate,
                                                                                       surveyExpires,
                                                                                       wasRecording,
                                                                                       dataModel.Notes);

            if (cbRecord == null)
            {
                Log.Critical("Unable to create new CallbackRecord");
                return success;
            }

            if (curContext.UserPollState != null)
            {
                // These extra data are unique to the call back and not part of a normal interview, manually add them in here
                if (curContext.UserPollState.ClientData == null)
                    curContext.UserPollState.ClientData = new Dictionary<string, object>();
                // The key carries the UTC time to the second with an hour without leading zero, so
                // each saved call back gets its own ClientData entry unless two land in the same
                // second.
                curContext.UserPollState.ClientData[$"CallbackRecord {DateTime.UtcNow.ToString("yyyy-MM-dd H:mm:ss")}"] = GarmeRia.NewtonSoft.JsonSerializer.SerializeToString(cbRecord);
            }

            // The record's language follows the same fallback as GetSurveyLang; if both sources
            // are empty, ClientLanguage is set to null after a critical log.
            string surveyLang = this.GetSurveyLang(curContext);
            if (string.IsNullOrEmpty(surveyLang))
            {
                Log.Critical("No language assigned to the survey. This shouldn't be possible");
                cbRecord.ClientLanguage = null;
            }
            else
            {
                cbRecord.ClientLanguage = surveyLang;
            }

            // Step #2: Add the CallbackRecord to the database
            success = await _callbackService.AddAsync(cbRecord);
            if (!success)
            {
                Log.Error("Error saving the record during insert method, clearing partially saved record");
                Tuple<string, string> fileData = cbRecord?.SurveyContextFilePath?.SplitPathAndFile();
                // Clean up the file in the survey context directory
                if (fileData != null)
                {
                    _fileSystem.FileDelete(fileData.Item1, fileData.Item2);
                }
            }
            else
            {
                await _interviewerAppService.UpdateCallBackCountAsync();
            }

            return success;
        }

        /// <summary>
        /// The language stored on the UserPollState wins, and the poll's DefaultLanguage is used
        /// when it is null or empty; the result can still be empty if both are.
        /// </summary>
        private string GetSurveyLang(QuavivioSurveyContext surveyContext)
        {
            // Note: Survey Culture is saved into the UserPollState.  
            string surveyLang = surveyContext.UserPollState?.Language;
            if (string.IsNullOrEmpty(surveyLang))
                surveyLang = surveyContext.Poll.DefaultLanguage;

            return surveyLang;
        }

        /// <summary>
        /// Hides the dialog first, then refuses to run while the page is busy. The user's note is
        /// written to the log before the logs are gathered, and the request is sent wrapped as a
        /// data object with the configured endpoint and token. A failed response shows a network
        /// error. Exceptions are not caught here, but IsBusy is reset by the finally block.
        /// </summary>
        private async Task SendLogsAsync(string logNote)
        {
            this.PageBase.HideAlert();

            if (this.IsBusy)
            {
                Log.Error("Application is busy when clicking on a button?");
                return;
            }

            try
            {
                this.IsBusy = true;

                Log.Error($"SendLogs: {logNote ?? "<null>"}");

                EnumeratorInfo info = this._enumeratorService?.EnumeratorInfo;
                string email = info?.Email;
                string logs = await _deviceService.GetLogsAsync("GpCati", 1024);

                var sendLogsRequest = new RequestEnumeratorSupport();
                var args = new RequestEnumeratorSupport.Data()
                {
                    AdditionalComments = logNote,
                    Email = email,
                    Logs = logs,
                    Info = info,
                    PollId = this.SurveyContext?.Poll?.Id,
                    UserPollStateId = this.SurveyContext?.UserPollState?.Id
                };

                ResponseGeneric resp = await sendLogsRequest.DoRequestAsync(new { data = args }, _restService, _networkSettings.ApiEndpoint, _networkSettings.Token);

                if (resp.IsSuccess() == false)
                {
                    Dialog.Alerts.ShowNetworkError(this.PageBase, resp);
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }
        #endregion UI Intractions

        #region Message Bus

        /// <summary>
        /// StartSurvey copies any demographics and picks the user id from the message's user id
        /// entry, then the demographics' user id entry, then an id generated from the phone number
        /// entry. For example, an empty message id with "u1" in the demographics gives "u1".
        /// LoadQuestion is passed to the base LoadQuestion. Unknown actions and any exception are
        /// logged and clear IsBusy.
        /// </summary>
        private void CatiSurveyActionHandler(IMessagingService msgService, CatiSurveyMessage msg)
        {
            try
            {
                switch (msg.Action)
                {
                    case CatiSurveyAction.StartSurvey:
                        Dictionary<string, string> userDemographics = new Dictionary<string, string>();

                        if (msg.ExtraData?.ContainsKey(CatiSurveyMessage.EXTRADATA_USER_DEMOGRAPHICS) ?? false)
                        {
                            IDictionary<string, string> tempDemographics = msg.ExtraData[CatiSurveyMessage.EXTRADATA_USER_DEMOGRAPHICS] as IDictionary<string, string>;
                            // A demographics entry that is not a string dictionary, or an empty
                            // one, is only logged, and the survey starts with no demographics.
                            if (tempDemographics == null || tempDemographics.Any() == false)
                            {
                                Log.Info("No demographics were included");
                            }
                            else
                            {
                                foreach (string key in tempDemographics.Keys)
                                {
                                    userDemographics[key] = tempDemographics[key];
                                }
                            }
                        }

                        string addedUserId = null;
                        if (msg.ExtraData?.ContainsKey(CatiSurveyMessage.EXTRADATA_USER_ID) ?? false)
                        {
                            addedUserId = msg.ExtraData[CatiSurveyMessage.EXTRADATA_USER_ID] as string;
                        }

                        // If the UserID key exists in both the message and demographics, prefer the outside (msg) key
                        if (string.IsNullOrEmpty(addedUserId) && userDemographics.ContainsKey(CatiSurveyMessage.EXTRADATA_USER_ID))
                        {
                            addedUserId = userDemographics[CatiSurveyMessage.EXTRADATA_USER_ID];
                        }

                        if (string.IsNullOrEmpty(addedUserId))
                        {
                            Log.Error($"Starting a survey but a user ID is missing, generating one...");
                            // Note: it is OK to generate an ID when for a survey that calls more than one phone number, because the
                            // code to make another call from the same survey will always build 1 UserPollState each time another number is called
                            addedUserId = ((string)msg.ExtraData[CatiSurveyMessage.EXTRADATA_PHONENUMBER]).GenerateTempUserId();
                        }
                        this.StartSurvey(SurveyContext, addedUserId, userDemographics);
                        break;
                    case CatiSurveyAction.LoadQuestion:
                        this.LoadQuestion(msg.OutboundMessage, msg.ExtraData);
                        break;
                    default:
                        Log.Critical($"No known handler for {msg.Action}");
                        this.IsBusy = false;
                        break;
                }
            }
            catch (Exception err)
            {
                Log.Critical($"Unexpected error while handling action {msg.Action}", err);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// A Redial action from the survey opens the call back dialogs on the UI thread, as though
        /// it came from the action button. A Recording action needs a RecordingAction entry holding
        /// a SurveyRecordingAction. Start and Stop are handled, and any other value is ignored.
        /// </summary>
        private void SurveyExternalActionHandler(IMessagingService msgService, SurveyExternalActionMessage msg)
        {
            switch (msg.ActionType)
            {
                case SurveyExternalActionType.Redial:
                    {
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            this.ShowCallBackDialog(fromActionButton: true);
                        });
                        break;
                    }
                case SurveyExternalActionType.Recording:
                    if (msg.ExtraData?.ContainsKey("RecordingAction") ?? false)
                    {
                        switch ((SurveyRecordingAction)msg.ExtraData["RecordingAction"])
                        {
                            case SurveyRecordingAction.StartRecording:
                                StartRecording();
                                break;
                            case SurveyRecordingAction.StopRecording:
                                StopRecording();
                                break;
                        }
                    }
                    else
                        Log.Error("Recieved a recording action but no Recording Action Key!!!");
                    break;
                default:
                    Log.Critical($"Unknown External Action Type {msg.ActionType}");
                    break;
            }
        }

        /// <summary>
        /// Replaces the status list with a new one seeded with the device's current call status,
        /// dropping the events collected before.
        /// </summary>
        public async Task RestartPhoneCallStatusTrackingAsync()
        {
            DeviceEventPhoneCallStatus status = await _deviceService.GetPhoneCallStatusAsync();
            PhoneCallStatus = new List<DeviceEventPhoneCallStatus>();
            PhoneCallStatus.Add(status);
        }
        /// <summary>
        /// Each phone call status message from the bus is appended, so the list accumulates in
        /// arrival order until the next restart.
        /// </summary>
        private void DeviceEventPhoneCallHandler(IMessagingService msgService, DeviceEventPhoneCallStatus phoneCallStatus)
        {
            PhoneCallStatus.Add(phoneCallStatus);
        }

        /// <summary>
        /// Resolves the recording service on each call and stops any take already running, with
        /// full stop processing, before starting a new one. Files go in a Calls folder under the
        /// app directory, which is created if missing. A Start entry holding the start result is
        /// then added to CallRecordData.
        /// </summary>
        private void StartRecording()
        {
            IAudioRecordingService recService = (IAudioRecordingService)this._ioc.TryGet(typeof(IAudioRecordingService));
            if (recService == null)
            {
                Log.Error("Unable to start recording.  No IAudioRecordingService retrived via IInversionOfControl");
                return;
            }

            if (recService.IsRecording == true)
            {
                this.StopRecording(recService);
            }

            Log.Info("--- START RECORDING ---");

            string recordingDir = Path.Combine(_fileSystem.GetAppDirectory(), "Calls");
            if (!_fileSystem.DirectoryExists(recordingDir))
            {
                _fileSystem.CreateFolderPath(recordingDir);
            }

            string prefix = this.SurveyContext?.UserPollState?.Id;
            if (prefix == null)
            {
                Log.Error("Cannot get the UserPollState.Id, using a guid");
                prefix = Guid.NewGuid().ToString();
            }
            // Rand.Get is formatted to at least three digits, so 7 becomes "007". With
            // UserPollState.Id "abc", the base name becomes "call-abc-007".
            string rand = Rand.Get(0, 999).ToString("D3");
            prefix = "call-" + prefix + "-" + rand;

            string file = Path.Combine(recordingDir, prefix);

            bool success = recService.StartRecord(file, new Dictionary<string, string>()
            {
                { KEY_ENUMERATORID, this.SurveyContext?.UserPollState?.EnumeratorId }
            });

            // SetupClientData makes sure the CallRecordData entry exists and is a List, which the
            // cast below relies on.
            this.SetupClientData();
            ((List<CallRecordData>)this.SurveyContext.UserPollState.ClientData["CallRecordData"]).Add(new CallRecordData()
            {
                UserPollStateId = this.SurveyContext?.UserPollState?.Id,
                UploadData = prefix,
                FileDir = recordingDir,
                FileName = prefix,
                DeviceModel = _deviceInfo?.Model,
                DeviceVersion = _deviceInfo?.OsVersion,
                DeviceManufacturer = _deviceInfo?.Manufacturer,
                StartAction = new RecordingAction()
                {
                    Action = "Start",
                    Success = success
                },
                RecordingLogs = RecordingLogger.GetLogs()
            });
        }

        /// <summary>
        /// Does nothing but log when the service cannot be resolved or is not recording. Every
        /// message also goes to RecordingLogger, whose logs are saved in the call record entries.
        /// </summary>
        private void StopRecording()
        {
            IAudioRecordingService recService = (IAudioRecordingService)this._ioc.TryGet(typeof(IAudioRecordingService));
            if (recService == null)
            {
                Log.Error("Unable to stop recording.  No IAudioRecordingService retrived via IInversionOfControl");
                RecordingLogger.AddToLog("Unable to stop recording.  No IAudioRecordingService retrived via IInversionOfControl");
                return;
            }

            if (recService.IsRecording == false)
            {
                Log.Info("--- NOT RECORDING ---");
                RecordingLogger.AddToLog("--- NOT RECORDING ---");
                return;
            }

            this.StopRecording(recService);
        }
        /// <summary>
        /// Stops the take and finds the record to finish. The last CallRecordData entry is reused
        /// when the returned path contains its FileName, so "call-abc-007" matches a path ending in
        /// that name plus an extension. Otherwise a new entry is added with an upload id taken from
        /// the text before the first dot, or a GUID, and a failed Start. An empty path from
        /// StopRecord aborts before ClientData is touched.
        /// </summary>
        private void StopRecording(IAudioRecordingService recService)
        {
            if (recService == null)
            {
                Log.Error("Unable to stop recording.  No IAudioRecordingService retrived via IInversionOfControl");
                RecordingLogger.AddToLog("Unable to stop recording.  No IAudioRecordingService retrived via IInversionOfControl");
                return;
            }

            Log.Info("--- STOP RECORDING ---");
            RecordingLogger.AddToLog("--- STOP RECORDING ---");

            // Get the platform data before the record stops
            IDictionary<string, object> platformData = recService.GetPlatformData();

            string audioFile = recService.StopRecord();
            if (string.IsNullOrEmpty(audioFile))
            {
                Log.Error("There was an error saving the audio recording, no filepath returned");
                RecordingLogger.AddToLog("There was an error saving the audio recording, no filepath returned");
                return;
            }
            else
            {
                Log.Info("Recording Save to " + audioFile);
                RecordingLogger.AddToLog("Recording Save to " + audioFile);
            }
            var fileSplit = audioFile.SplitPathAndFile();

            string path = fileSplit.Item1;
            string filename = fileSplit.Item2;
            string memeType = recService.GetMemeType();

            this.SetupClientData();
            List<CallRecordData> crData = ((List<CallRecordData>)this.SurveyContext.UserPollState.ClientData["CallRecordData"]);
            CallRecordData crDataEntry = crData.LastOrDefault();

            if (crDataEntry == null || !audioFile.Contains(crDataEntry?.FileName))
            {
                string uploadId = filename?.Split(new char[] { '.' })?[0];
                if (string.IsNullOrEmpty(uploadId))
                {
                    uploadId = System.Guid.NewGuid().ToString();
                }

                crDataEntry = new CallRecordData()
                {
                    UserPollStateId = this.SurveyContext?.UserPollState?.Id,
                    UploadData = uploadId,
                    FileDir = path,
                    DeviceModel = _deviceInfo?.Model,
                    DeviceVersion = _deviceInfo?.OsVersion,
                    DeviceManufacturer = _deviceInfo?.Manufacturer,
                    StartAction = new RecordingAction()
                    {
                        Action = "Start",
                        Success = false,
                        Message = "Current stop filename does not match existing filename, adding new start item"
                    }
                };
                crData.Add(crDataEntry);
            }

            crDataEntry.FileName = filename;
            crDataEntry.MemeType = memeType;
            crDataEntry.PlatformData = platformData;
            crDataEntry.StopAction = new RecordingAction()
            {
                Action = "Stop",
                Success = true
            };
            crDataEntry.RecordingLogs = RecordingLogger.GetLogs();

            Log.Info($"Audio Recording Info");
            // ActiveIds and Devices entries of the platform data are logged only if present and of
            // the expected enumerable types.
            if (platformData?.ContainsKey("ActiveIds") ?? false)
            {
                IEnumerable<int> ids = platformData["ActiveIds"] as IEnumerable<int>;
                if (ids != null)
                {
                    foreach (int id in ids)
                    {
                        Log.Info($"ActiveAudioId: {id}");
                    }
                }
            }
            if (platformData?.ContainsKey("Devices") ?? false)
            {
                IEnumerable<AudioInputOutput> ios = platformData["Devices"] as IEnumerable<AudioInputOutput>;
                if (ios != null)
                {
                    foreach (AudioInputOutput io in ios)
                    {
                        Log.Info($"--- {io?.address} ---");
                        Log.Info($"id: {io?.id}");
                        Log.Info($"sourceId: {io?.sourceId}");
                        Log.Info($"sourceString: {io?.sourceString}");
                        Log.Info($"product: {io?.product}");
                        Log.Info($"productFormatted: {io?.productFormatted}");
                        Log.Info($"useDetected: {io.useDetected}");
                    }
                }
            }

            // The context is copied to a local before the background task starts, so processing
            // uses the survey that was active at stop time even if SurveyContext changes later.
            QuavivioSurveyContext surveyContext = this.SurveyContext;
            Task.Run(async () =>
            {
                await this.ProcessAudioRecordingAsync(surveyContext, platformData, path, filename, memeType);
            });
        }

        /// <summary>
        /// Encrypts the recording into a sibling file named with ".enc" appended, then deletes the
        /// plain file. It queues the encrypted file for upload under an id of the name before its
        /// first dot, with the plain name as display name. A CallInfo from the platform data is
        /// queued last. If encryption fails, the plain file is kept and the failure is logged.
        /// </summary>
        private async Task ProcessAudioRecordingAsync(QuavivioSurveyContext surveyContext, IDictionary<string, object> platformData, string path, string filename, string memeType)
        {
            string encFilename = filename + ".enc";
            RecordingLogger.AddToLog("ProcessAudioRecordingAsync " + encFilename);
            if (await GarmeRia.FileSystem.Common.Extensions.EncryptFileAsync(new EncryptorTripleDes("REPLACE_WITH_24_CHAR_KEY", "IV_8CHAR"), _fileSystem, path, filename, path, encFilename))
            {
                try
                {
                    _fileSystem.FileDelete(path, filename);

                    string uploadId = filename;
                    string[] split = uploadId.Split(new char[] { '.' });
                    if (split.Length >= 1)
                        uploadId = split[0];

                    await _surveySyncController.QueueRecordingUpdateAsync(surveyContext, uploadId: uploadId,
                                                                                       path: path,
                                                                                       filename: encFilename,
                                                                                       displayName: filename,
                                                                                       memeType: memeType,
                                                                                       startUtcTime: DateTime.UtcNow,
                                                                                       startDeviceModel: _deviceInfo?.Model,
                                                                                       startDeviceVersion: _deviceInfo?.OsVersion,
                                                                                       startDeviceManufacturer: _deviceInfo?.Manufacturer);

                    // inputId stays -1 unless ActiveIds holds at least one id, in which case the
                    // first one is used. Devices and the stop Reason are copied only when present.
                    CallInfo callInfo = new CallInfo() { inputId = -1 };
                    if (platformData != null)
                    {
                        if (platformData.ContainsKey("ActiveIds"))
                        {
                            IEnumerable<int> ids = platformData["ActiveIds"] as IEnumerable<int>;
                            if (ids != null && ids.Count() > 0)
                            {
                                callInfo.inputId = ids.FirstOrDefault();
                            }
                        }
                        if (platformData.ContainsKey("Devices"))
                        {
                            callInfo.inputOutput = (platformData["Devices"] as IEnumerable<AudioInputOutput>)?.ToList();
                        }
                        if (platformData.ContainsKey("Reason"))
                        {
                            callInfo.stopTrigger = platformData["Reason"] as string;
                        }
                    }
                    _surveySyncController.QueueRecordingCallInfo(surveyContext, uploadId, callInfo, _deviceInfo);
                }
                catch (Exception err)
                {
                    RecordingLogger.AddToLog("Failed to ProcessAudioRecordingAsync for " + filename, "error", err);
                    Log.Critical("Failed to ProcessAudioRecordingAsync ", err);
                }
            }
            else
            {
                RecordingLogger.AddToLog($"Issue encrypting {filename} at {path}", "error");
                Log.Critical($"Issue encrypting {filename} at {path}");
            }
        }

        /// <summary>
        /// Ensures ClientData has a CallRecordData entry. An entry held as a Json.NET JToken, as an
        /// object-typed value read back from JSON would be, is turned into a List of CallRecordData
        /// so callers can cast it. A missing UserPollState is logged, and the following lines still
        /// read it.
        /// </summary>
        private void SetupClientData()
        {
            if (this.SurveyContext.UserPollState == null)
            {
                Log.Error("Starting recording when there is no UserPollState");
            }
            else if (this.SurveyContext.UserPollState.ClientData == null)
            {
                this.SurveyContext.UserPollState.ClientData = new Dictionary<string, object>();
            }

            if (!this.SurveyContext.UserPollState.ClientData.ContainsKey("CallRecordData"))
            {
                this.SurveyContext.UserPollState.ClientData.Add("CallRecordData", new List<CallRecordData>());
            }

            if (this.SurveyContext.UserPollState.ClientData["CallRecordData"] is JToken tokenData)
            {
                this.SurveyContext.UserPollState.ClientData["CallRecordData"] = tokenData.ToObject<List<CallRecordData>>();
            }
        }

        /// <summary>
        /// For a NotSupported error, a dialog is shown on the UI thread, and after OK the answer
        /// "NotSupported" is submitted so the survey moves past the question. Any other message is
        /// only logged.
        /// </summary>
        private void SurveyQuestionErrorHandler(IMessagingService msgService, SurveyQuestionErrorMessage msg)
        {
            if (msg.Message == "NotSupported")
            {
                ThreadHelper.RunOnUiThread(() =>
                {
                    Dialog.Alerts.ShowConfirmErrorDialog(this.PageHeaderBodyFooter,
                                                         Translate.GetTranslation("survey.media_unsupported_title", "Not Supported"),
                                                         Translate.GetTranslation("survey.media_unsupported_msg", "Media type not supported."),
                                                         QuickTranslate.DialogOk,
                                                         () =>
                                                         {
                                                             this.ProcessAnswer("NotSupported");
                                                         });
                });
            }
            else
            {
                Log.Info($"No process for {msg.Message}");
            }
        }
        #endregion Message Bus

        #region Interface IReceieveQuestionAnswer
        /// <summary>
        /// Each property hands out a new delegate on every read. CloseSurvey is the same delegate
        /// this class invokes for dispositions and call backs, and it always goes through
        /// CloseMidSurvey.
        /// </summary>
        public Action<string> ReceiveAnswer => (ans) => ProcessAnswer(ans);
        public Action ReceivePreviousRequest => () => PreviousQuestion();
        public Action<string> CloseSurvey => (closeState) => this.CloseMidSurvey(closeState);

        /// <summary>
        /// ShowConfirmInfoDialog receives the close action before the OK action, the reverse of
        /// this method's parameter order.
        /// </summary>
        public void AppUserDialog(string title, string message, string ok, Action okAction, Action closeAction)
        {
            Dialog.Alerts.ShowConfirmInfoDialog(this.PageBase, title, message, ok, closeAction, okAction);
        }

        public void AppUserDialog(string title, string message, string yes, Action yesAction, string no, Action noAction, Action closeAction)
        {
            Dialog.Alerts.ShowAcceptDenyInfoDialog(this.PageBase, title, message, yes, no, yesAction, noAction, closeAction);
        }
        #endregion Interface IReceieveQuestionAnswer

        #region Interface IWebEventsBridge
        /// <summary>
        /// Marks the page busy while the web view loads. PageResourceError or PageLoadingFinished
        /// clears the flag again.
        /// </summary>
        public void PageLoadingStarted(string uri)
        {
            Log.Info($"PageLoadingStarted: {uri}");

            this.IsBusy = true;
        }

        public void PageResourceError(string uri, string msg = null)
        {
            Log.Info($"PageResourceError: {uri} - {msg}");

            this.IsBusy = false;
        }

        public void PageLoadingFinished(bool success, string uri, string msg = null)
        {
            Log.Info($"PageLoadingFinished: {uri} - {success} - {msg}");

            this.IsBusy = false;
        }

        /// <summary>
        /// Called per question to start fresh: redirects and exit keys are cleared, then every
        /// trigger URL of every answer maps to that answer's category. A trigger URL shared by two
        /// answers makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void ResetUrlData(OutboundQuaviVioMessage outbound)
        {
            _urlRedirects = new List<string>();
            _exitKeys = new Dictionary<string, string>();
            foreach (var an in outbound.Answers)
            {
                if (an.Triggers != null)
                {
                    foreach (var tr in an.Triggers)
                    {
                        // kv.Key == url, kv.Value == ans.Category
                        _exitKeys.Add(tr, an.Category);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the collected URLs with "|", so requests A, B and C give "A|B|C", and no requests
        /// give an empty string.
        /// </summary>
        public string GetRedirectsString()
        {
            StringBuilder target = new StringBuilder();
            foreach (var kv in _urlRedirects)
            {
                if (target.Length > 0)
                    target.Append("|");
                target.Append(kv);
            }

            return target.ToString();
        }

        /// <summary>
        /// Cache for LoadSurveyTranslations: the last translation JSON and the culture it belongs
        /// to. It starts as an empty object with no culture.
        /// </summary>
        private string _translationJson = "{}";
        private string _translationKey = "";


        /// <summary>
        /// Ignores empty data, and data when the current question has no trigger URLs. Otherwise
        /// each trigger URL is tested as a substring of the data. The first match, in the
        /// dictionary's enumeration order, answers with its category plus the redirect chain as
        /// Redirects metadata, and no later match is tried.
        /// </summary>
        public void DataReceived(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                Log.Info("DataReceived: data is null or empty");
                return;
            }
            if (_exitKeys.Count <= 0)
            {
                Log.Info("DataReceived: No _exitKeys for the current question.");
                return;
            }

            // Only the first 256 characters of the data are logged; shorter data is logged whole.
            Log.Info($"DataReceived: {data.Substring(0, Math.Min(256, data.Length))}");

            foreach (var url in _exitKeys.Keys)
            {
                if (data.Contains(url))
                {
                    var ans = _exitKeys[url];

                    // Log the url chain
                    string urls = GetRedirectsString();

                    IDictionary<string, string> metadata = new Dictionary<string, string>();
                    metadata["Redirects"] = urls;

                    ProcessAnswer(ans, metadata);
                    break;
                }
            }
        }

        public bool OverrideUri(string url)
        {
            // Only logs the URL and returns false for every URL passed in.
            Log.Info($"OverrideUri: {url}");

            return false;
        }

        public void UrlRequested(string url)
        {
            // Log the redirects
            Log.Info($"UrlRequested: {url}");
            // Each requested URL is kept until the next ResetUrlData, so a redirect chain builds
            // up in order.
            _urlRedirects.Add(url);
        }
        #endregion Interface IWebEventsBridge

        #region Localized Methods
        /// <summary>
        /// Puts a fresh interview home view into the body.
        /// </summary>
        public void GotoSurveyHome()
        {
            View v = _viewFactory.GetView<InterviewHomeViewModel>();
            this.LoadBody(v);
        }

        public void GoToTasks()
        {
            _msgService.Send(new PageLoadMessage(PageLoad.Tasks));
        }

        /// <summary>
        /// Returns a script tag that assigns the translation JSON to the variable named by
        /// LANG_KEY. A survey with no language gets an empty object. The JSON is cached by culture.
        /// For example, "fr" loads once and is reused. An unsupported "xx" falls back to the app's
        /// loaded culture, say "en", which is reloaded only if "en" is not already cached.
        /// </summary>
        private string LoadSurveyTranslations()
        {
            string val = null;

            string surveyLang = this.SurveyContext?.UserPollState?.Language;
            if (string.IsNullOrEmpty(surveyLang))
            {
                Log.SurveyProgrammingError("Survey culture is empty, not doing translations", SurveyContext.Poll.Id, SurveyContext.Poll.Version, this._currentOutboundMessage?.PollQuestionInstanceId, this._currentOutboundMessage?.QuestionName);
                return $"<script>var {SurveyStringConstants.LANG_KEY} = {{}}</script>\n\n";
            }

            // If we already have the correct translation json ready, don't bother calling again
            if (this._translationKey.Equals(surveyLang) == false)
            {
                // but if the requested language is not supported, log and use the culture loaded in the app
                if (!Translate.HasTranslationsForCulture(surveyLang))
                {
                    string backupLang = Translate.GetLoadedCulture();
                    Log.Info($"The specified language used by the survey is not present {surveyLang}. Using language specified in app which is {backupLang}");

                    if (this._translationKey.Equals(backupLang) == false)
                    {
                        this._translationJson = Translate.GetTranslationJson(backupLang);
                        this._translationKey = backupLang;
                    }
                }
                else
                {
                    this._translationJson = Translate.GetTranslationJson(surveyLang);
                    this._translationKey = surveyLang;
                }
            }

            val = $"<script>var {SurveyStringConstants.LANG_KEY} = {this._translationJson}</script>\n\n";
            return val;
        }

        /// <summary>
        /// Clears device logs, then does the rest on a background task while busy. The poll is
        /// fetched from the cache; if it is missing, an error is shown. A PollUserPoll is built
        /// with the survey's default language and the mobile number from the demographics, if
        /// present. A non-null start message marks the sample InProgress before the first question
        /// loads; a null one throws into the catch, which appends error details in debug builds.
        /// </summary>
        private void StartSurvey(QuavivioSurveyContext surveyContext, string userGuid, Dictionary<string, string> userDemographics)
        {
            // since we are starting the survey, this is a good time to clear old logs (just in case)
            _deviceService.ClearLogs();

            IsBusy = true;
            Task.Run(async () =>
            {
                try
                {
                    Poll poll = await _surveyCacher.GetPollAsync(surveyContext.Poll.Id);
                    if (poll == null)
                    {
                        this.IsBusy = false;
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            Dialog.Alerts.ShowNoActionErrorDialog(this.PageBase, QuickTranslate.DialogError, Translate.GetTranslation("survey.error_can_not_load_poll", "Could not load the selected poll, please try again later."));
                        });
                        return;
                    }

                    string phoneNumber = null;
                    if (userDemographics.ContainsKey(ServerConstants.KEY_MOBILE_NUMBER))
                    {
                        phoneNumber = userDemographics[ServerConstants.KEY_MOBILE_NUMBER];
                    }

                    PollUserPoll pup = _surveyProcessor.CreateGenericPollUserPoll(poll, userGuid, surveyContext.Poll.DefaultLanguage);
                    OutboundQuaviVioMessage outMsg = this._surveyProcessor.StartSurvey(pup, surveyContext, phoneNumber, userDemographics, surveyContext?.UserPollState?.ClientData);
                    if (outMsg != null)
                    {
                        await this.UpdateSampleStateAsync(SampleStatus.InProgress, surveyContext);

                        this.IsBusy = false;
                        this.LoadNextQuestion(outMsg);
                    }
                    else
                        throw new ArgumentNullException("outMsg", $"{nameof(outMsg)} is null after _surveyProcessor.StartSurvey which is causing the survey not to load. Survey {poll.PollId}-{poll.PollVersion} is probably misconfigured.");
                }
                catch (Exception err)
                {
                    this.IsBusy = false;
                    string msg = Translate.GetTranslation("survey.error_processing_survey", "Unexpected error while processing the survey.");
                    Log.Critical(msg, err);
                    if (CatiApp.Config.Debug == true)
                    {
                        msg += "\n" + err.GetDetails();
                    }
                    Dialog.Alerts.ShowNoActionErrorDialog(this.PageBase, QuickTranslate.DialogError, msg);
                }
            });
        }

        /// <summary>
        /// Requires a context with a UserPollState, otherwise it throws. With no responses yet, it
        /// starts the survey using the stored user id and demographics. Otherwise, a StartRecording
        /// response whose answer has "continue" as its second "|" part, such as "x|continue",
        /// restarts recording before the survey resumes. A null resume message sends the user back
        /// to tasks.
        /// </summary>
        private void ResumeSurvey(QuavivioSurveyContext surveyContext)
        {
            if (surveyContext?.UserPollState == null)
            {
                throw new ArgumentNullException("Either QuavivioSurveyContext or UserPollState is null. A survey can NOT be resumed without these 2 items being pre-set");
            }

            // Start the survey if it is the first time
            if (surveyContext.UserPollState.Responses == null || surveyContext.UserPollState.Responses.Count == 0)
            {
                this.StartSurvey(surveyContext, surveyContext?.UserPollState?.UserId, surveyContext?.UserPollState?.UserExistingDemographics);
            }
            else
            {
                ContextUserResponse qRecording = surveyContext.UserPollState.Responses.FirstOrDefault(resp => "StartRecording".Equals(resp.QuestionType, StringComparison.InvariantCultureIgnoreCase));
                if (qRecording?.AnswerText != null)
                {
                    string[] split = qRecording.AnswerText.Split(new char[] { '|' });
                    if (split.Count() >= 2 && "continue".Equals(split[1], StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.StartRecording();
                    }
                }

                OutboundQuaviVioMessage outMsg = this._surveyProcessor.ResumeSurvey(surveyContext);
                if (outMsg == null)
                {
                    Log.Warning($"{nameof(SurveyProcessor)}. ResumeSurvey returned a null {nameof(OutboundQuaviVioMessage)}");
                    Dialog.Alerts.ShowUnexpectedError(this.PageBase, null, () => GoToTasks());
                    return;
                }

                this.LoadNextQuestion(outMsg);
            }
        }

        /// <summary>
        /// The last message sent for loading. Error logs read its question instance id and name.
        /// </summary>
        private OutboundQuaviVioMessage _currentOutboundMessage;
        /// <summary>
        /// A non-empty AnswerText on the current response is passed along as "PresetAnswer" extra
        /// data. The LoadQuestion message is received by this controller's own
        /// CatiSurveyActionHandler, which hands it to LoadQuestion, so loading only happens while
        /// the page is subscribed.
        /// </summary>
        private void LoadNextQuestion(OutboundQuaviVioMessage outMsg)
        {
            // This may happen when you are redirected to a language version that has not been completed yet.
            if (outMsg == null)
            {
                Dialog.Alerts.ShowNoActionErrorDialog(this.PageBase, QuickTranslate.DialogError, Translate.GetTranslation("survey.error_can_not_load_poll", "Could not load the selected poll, please try again later."));
                return;
            }

            string presetAnswer = null;
            ContextUserResponse curUserResponse = this.SurveyContext.UserPollState.CurrentUserResponse;
            if (curUserResponse == null)
            {
                Log.Critical("It should not be possible to have a null CurrentUserResponse");
                presetAnswer = null;
            }
            else
            {
                if (!string.IsNullOrEmpty(curUserResponse.AnswerText))
                {
                    presetAnswer = curUserResponse.AnswerText;
                }
            }

            Dictionary<string, object> extraData = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(presetAnswer))
            {
                Log.Info($"Using Preset Answer '{presetAnswer}'");
                extraData.Add("PresetAnswer", presetAnswer);
            }

            this._currentOutboundMessage = outMsg;
            this._msgService.Send(new CatiSurveyMessage(CatiSurveyAction.LoadQuestion, outMsg, extraData));
        }

        /// <summary>
        /// Queues data in order: any media file of the answer, then the responses changed since the
        /// last sync, then the poll state.
        /// </summary>
        private async Task SyncQuestionDataAsync(QuavivioSurveyContext surveyContext, ContextUserResponse userResponse, string answer)
        {
            await QueueSendAttachments(surveyContext, userResponse, answer);
            QueueSendUserReponses(surveyContext);
            QueueSendUserPollState(surveyContext);
        }

        /// <summary>
        /// For MediaCollection and VideoCollection questions, the answer is a file path that is
        /// split into folder and name and queued as image/jpeg or video/mp4. The type names are
        /// compared case-sensitively, and other types or empty answers queue nothing.
        /// </summary>
        private async Task QueueSendAttachments(QuavivioSurveyContext surveyContext, ContextUserResponse question, string answer)
        {
            if ("MediaCollection".Equals(question.QuestionType) && !string.IsNullOrEmpty(answer))
            {
                Tuple<string, string> pathInfo = answer.SplitPathAndFile();
                await this._surveySyncController.QueueMediaUpdate(pathInfo.Item1, pathInfo.Item2, "image/jpeg", surveyContext, question.Id);
            }
            else if ("VideoCollection".Equals(question.QuestionType) && !string.IsNullOrEmpty(answer))
            {
                Tuple<string, string> pathInfo = answer.SplitPathAndFile();
                await this._surveySyncController.QueueMediaUpdate(pathInfo.Item1, pathInfo.Item2, "video/mp4", surveyContext, question.Id);
            }
        }

        /// <summary>
        /// The last sync time comes from this.SurveyContext and is converted to UTC before
        /// selecting the responses newer than it. Without a last sync, every response is queued.
        /// The new sync time is taken before queuing and saved even when no responses were
        /// returned.
        /// </summary>
        private void QueueSendUserReponses(QuavivioSurveyContext surveyContext)
        {
            // find the lastsync
            DateTime? lastSyncTime = _surveyProcessor.GetLastSync(this.SurveyContext);
            IList<ContextUserResponse> updateResponses = null;
            if (lastSyncTime.HasValue)
            {
                // if it has a lastsync, get the responses new to that
                updateResponses = this._surveyProcessor.GetUserResponses(surveyContext, lastSyncTime.Value.ToUniversalTime());
            }
            else
            {
                updateResponses = this._surveyProcessor.GetUserResponses(surveyContext);
            }

            // get the times we are syncing
            DateTime curSyncTime = DateTime.UtcNow;
            if (updateResponses != null)
            {
                Log.Info($"Adding responses for {updateResponses.Count} items");
                foreach (ContextUserResponse cur in updateResponses)
                {
                    this._surveySyncController.QueueUpdate(cur);
                }
            }

            // set the new lastsync time
            this._surveyProcessor.SetLastSync(this.SurveyContext, curSyncTime);
        }
        #endregion Localized Methods
        #endregion Interaction Code

    }
}
