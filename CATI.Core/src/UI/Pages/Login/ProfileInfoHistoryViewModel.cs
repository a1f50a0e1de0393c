/*
 * Drives a login-profile step that asks four multiple-choice questions (previous operator work,
 * call center work, stable mobile internet, highest education) and lets the user attach a resume
 * file. Each answer is an integer index into a translated option collection, with -1 meaning
 * unanswered, and each Display property turns that index into the option's label or a generic
 * select prompt. Answers are read from the shared enumerator info when the view appears, and
 * written back to it, together with the resume fields into the login controller's LoginData, on
 * disappearing, on back and on continue. Continue sends the enumerator info to the server, may
 * store a returned session token and user id, uploads the resume when one is set, then opens the
 * next profile step or enters the application.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Extensions;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.AuthenticationEmail;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Login
{
    public partial class ProfileInfoHistoryView : ContentView
    {
    }

    /// <summary>
    /// Page body for the history questions; it inherits Page, PageController, IsBusy, Translate,
    /// Log and Alerts from the CATI body base class, and the IsBusy flag is what stops the async
    /// commands from running twice at once.
    /// </summary>
    public class ProfileInfoHistoryViewModel : CatiBodyViewModelBase
    {
        /// <summary>
        /// Bound to the resume picker; runs AddResumeActionAsync, which fills FileName, FilePath
        /// and FileContentType.
        /// </summary>
        public ICommand AddResumeCommand { get; }
        /// <summary>
        /// Clears the three resume fields without touching LoginData until the next SaveFormData.
        /// </summary>
        public ICommand RemoveResumeCommand { get; }
        /// <summary>
        /// Validates, saves and submits the form, then navigates; see ContinueActionAsync.
        /// </summary>
        public ICommand ContinueCommand { get; }

        #region backingFields
        /// <summary>
        /// Shared by both the operator question and the call center question, so both of their
        /// selections index into this one list.
        /// </summary>
        private ObservableCollection<KeyTranslation> _prevWorkSource;
        private ObservableCollection<KeyTranslation> _stableInternetSource;
        private ObservableCollection<KeyTranslation> _educationSource;

        /// <summary>
        /// Resume fields edited here and copied to and from LoginData by SaveFormData and
        /// LoadFormData.
        /// </summary>
        private string _fileName;
        private string _filePath;
        private string _fileContentType;
        /// <summary>
        /// Shown to the user when Continue is pressed with unanswered questions; nothing here
        /// clears it once set.
        /// </summary>
        private string _continueErrorText;
        #endregion

        #region attributes
        private readonly IViewFactory _viewFactory;
        private readonly EnumeratorService _enumeratorService;
        private readonly IDeviceService _deviceService;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;
        private readonly NetworkService _networkService;
        private readonly Authentication _auth;

        /// <summary>
        /// Each selection starts at -1 so the form counts as unanswered and the Display properties
        /// show the select prompt until LoadFormData or the user sets an index.
        /// </summary>
        private int _operatorSelection = -1;
        private int _callCenterSelection = -1;
        private int _stableInternetSelection = -1;
        private int _educationSelection = -1;

        /// <summary>
        /// Resolves to null when there is no Page or its BindingContext is another type; the
        /// lifecycle methods and ContinueActionAsync dereference it directly, so they assume the
        /// page is bound to a LoginPageController.
        /// </summary>
        private LoginPageController LoginController => Page?.BindingContext as LoginPageController;
        #endregion

        #region properties
        #region Previous Work
        /// <summary>
        /// Replacing this list changes what both the operator and call center indices point at, so
        /// both labels and the filled-out flag are re-announced.
        /// </summary>
        public ObservableCollection<KeyTranslation> PrevWorkSource
        {
            get => _prevWorkSource;
            set
            {
                if (SetProperty(ref _prevWorkSource, value))
                {
                    NotifyWatchers(nameof(OperatorDisplay));
                    NotifyWatchers(nameof(CallCenterDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }

        public string OperatorQuestion { get; }
        public int OperatorSelection
        {
            get => _operatorSelection;
            set
            {
                // Notifications only fire when the value actually changes, as SetProperty returns
                // false for an equal value.
                if (SetProperty(ref _operatorSelection, value))
                {
                    NotifyWatchers(nameof(OperatorDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        /// <summary>
        /// Maps the index to a label, e.g. with the three options Yes, No, Do Not Understand, index
        /// 1 gives the translated No, while -1 or 3 (past the end) gives the common select text.
        /// </summary>
        public string OperatorDisplay
        {
            get
            {
                // A null source counts as zero items, so any index falls back to the prompt
                // instead of throwing.
                if (_operatorSelection < 0 || _operatorSelection >= (_prevWorkSource?.Count ?? 0))
                {
                    return QuickTranslate.CommonSelect;
                }
                return _prevWorkSource[_operatorSelection].Translation;
            }
        }

        public string CallCenterQuestion { get; }
        public int CallCenterSelection
        {
            get => _callCenterSelection;
            set
            {
                if (SetProperty(ref _callCenterSelection, value))
                {
                    NotifyWatchers(nameof(CallCenterDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        public string CallCenterDisplay
        {
            get
            {
                // Same bounds check as OperatorDisplay, against the shared previous-work list.
                if (_callCenterSelection < 0 || _callCenterSelection >= (_prevWorkSource?.Count ?? 0))
                {
                    return QuickTranslate.CommonSelect;
                }
                return _prevWorkSource[_callCenterSelection].Translation;
            }
        }
        #endregion

        #region Stable Internet
        public string StableInternetQuestion { get; }
        /// <summary>
        /// Setting the list re-announces the label and filled-out flag because an existing index
        /// may now point at a different option or be out of range.
        /// </summary>
        public ObservableCollection<KeyTranslation> StableInternetSource
        {
            get => _stableInternetSource;
            set
            {
                if (SetProperty(ref _stableInternetSource, value))
                {
                    NotifyWatchers(nameof(StableInternetDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        public int StableInternetSelection
        {
            get => _stableInternetSelection;
            set
            {
                if (SetProperty(ref _stableInternetSelection, value))
                {
                    NotifyWatchers(nameof(StableInternetDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        public string StableInternetDisplay
        {
            get
            {
                // An index of -1 or one at or past the option count shows the select prompt.
                if (_stableInternetSelection < 0 || _stableInternetSelection >= (_stableInternetSource?.Count ?? 0))
                {
                    return QuickTranslate.CommonSelect;
                }
                return _stableInternetSource[_stableInternetSelection].Translation;
            }
        }
        #endregion

        #region Education
        public string EducationQuestion { get; }
        public ObservableCollection<KeyTranslation> EducationSource
        {
            get => _educationSource;
            set
            {
                if (SetProperty(ref _educationSource, value))
                {
                    NotifyWatchers(nameof(EducationDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        public int EducationSelection
        {
            get => _educationSelection;
            set
            {
                if (SetProperty(ref _educationSelection, value))
                {
                    NotifyWatchers(nameof(EducationDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }
        public string EducationDisplay
        {
            get
            {
                // E.g. with the seven education options, index 6 shows the Prefer not to say label
                // and index 7 shows the select prompt.
                if (_educationSelection < 0 || _educationSelection >= (_educationSource?.Count ?? 0))
                {
                    return QuickTranslate.CommonSelect;
                }
                return _educationSource[_educationSelection].Translation;
            }
        }
        #endregion

        #region Resume
        /// <summary>
        /// Plain bindable property; no validation of the name against FilePath happens here.
        /// </summary>
        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        public string FilePath
        {
            get => _filePath;
            set => SetProperty(ref _filePath, value);
        }

        public string FileContentType
        {
            get => _fileContentType;
            set => SetProperty(ref _fileContentType, value);
        }
        #endregion

        /// <summary>
        /// Only tests that every index is non-negative; it does not check the upper bound and does
        /// not require a resume.
        /// </summary>
        public bool IsFormFilledOut
        {
            get => _operatorSelection >= 0 &&
                   _callCenterSelection >= 0 &&
                   _stableInternetSelection >= 0 &&
                   _educationSelection >= 0;
        }

        public string ContinueErrorText
        {
            get => _continueErrorText;
            set => SetProperty(ref _continueErrorText, value);
        }
        #endregion

        /// <summary>
        /// All services except info, msgService and surveySyncController are checked for null here;
        /// those three go only to the base constructor.
        /// </summary>
        public ProfileInfoHistoryViewModel(
            Info info,
            IViewFactory viewFactory,
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            IDeviceService deviceService,
            IRestService restService,
            INetworkSettings networkSettings,
            Authentication auth
        ) : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));

            // The lambdas await the async actions, so exceptions from ContinueActionAsync surface
            // inside the command lambda; AddResumeActionAsync catches its own.
            ContinueCommand = new Command(async () => await ContinueActionAsync());
            AddResumeCommand = new Command(async () => await AddResumeActionAsync());
            RemoveResumeCommand = new Command(() => RemoveResumeAction());

            #region Work Translations
            // The translated question text is also the value passed to the answer lookup and save
            // calls in LoadFormData and SaveFormData.
            OperatorQuestion = Translate.GetTranslation(
                "login.profile_question_worked_as_operator",
                "Have you ever worked as an operator/enumerator before conducting interviews?"
            );

            CallCenterQuestion = Translate.GetTranslation(
                "login.profile_question_call_center",
                "Have you worked in a call center before, making calls about product, services, etc?"
            );

            // Each option's number matches its position in the list, so a selection index equals
            // both the list position and the option number.
            PrevWorkSource = new ObservableCollection<KeyTranslation>
            {
                new KeyTranslation(0, "Yes",                      Translate.GetTranslation("dialog.yes", "Yes")),
                new KeyTranslation(1, "No",                       Translate.GetTranslation("dialog.no", "No")),
                new KeyTranslation(2, "Do Not Understand",        Translate.GetTranslation("dialog.question_not_understood", "Do not understand the question"))
            };
            #endregion

            #region Internet Translations
            StableInternetQuestion = Translate.GetTranslation("login.profile_question_stable_internet", "Do you have stable internet on your mobile phone?");
            // Three options; Usually is shown with the Most of the time translation.
            StableInternetSource = new ObservableCollection<KeyTranslation>
            {
                new KeyTranslation(0, "Yes",                      Translate.GetTranslation("dialog.yes", "Yes")),
                new KeyTranslation(1, "No",                       Translate.GetTranslation("dialog.no", "No")),
                new KeyTranslation(2, "Usually",                  Translate.GetTranslation("login.most_of_the_time", "Most of the time"))
            };
            #endregion

            #region Education Translations
            EducationQuestion = Translate.GetTranslation(
                "login.profile_question_education",
                "What is the highest level of education that you completed/finished?"
            );

            // Seven options numbered 0 to 6, in list order.
            EducationSource = new ObservableCollection<KeyTranslation>
            {
                new KeyTranslation(0, "None",             Translate.GetTranslation("login.profile_education_none", "None completed")),
                new KeyTranslation(1, "Primary",          Translate.GetTranslation("login.profile_education_primary", "Primary school")),
                new KeyTranslation(2, "Secondary",        Translate.GetTranslation("login.profile_education_secondary", "Secondary school")),
                new KeyTranslation(3, "Tertiary",         Translate.GetTranslation("login.profile_education_technical", "Tertiary/technical college")),
                new KeyTranslation(4, "University",       Translate.GetTranslation("login.profile_education_college", "University/Higher education")),
                new KeyTranslation(5, "Postgraduate",     Translate.GetTranslation("login.profile_education_postgrad", "Postgraduate education")),
                new KeyTranslation(6, "Prefer Not To Say", Translate.GetTranslation("login.profile_education_wont_say", "Prefer not to say"))
            };
            #endregion
        }

        /// <summary>
        /// Loads the stored answers after the base appearing logic, so the form reflects whatever
        /// was saved on earlier visits.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            LoadFormData();
        }

        /// <summary>
        /// Enables the back button for this step and removes any custom footer view a previous step
        /// left behind.
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();
            ((PageBaseController)LoginController).IsBackAvailable = true;
            LoginController.FooterViewModel.CustomView = null;
        }

        /// <summary>
        /// Saves first so answers survive going back; enumerators and admins return to the
        /// languages step, while any other user type is logged as critical and sent to the login
        /// home view. Returns true in every case.
        /// </summary>
        public override bool OnBackButton()
        {
            SaveFormData();

            switch (LoginController.LoginData.UserType)
            {
                case Models.UserType.Enumerator:
                case Models.UserType.Admin:
                {
                    View view = _viewFactory.GetView<ProfileInfoLanguagesViewModel>();
                    PageController.LoadBody(view);
                    break;
                }
                default:
                    Log.Critical($"Unknown UserType {LoginController.LoginData.UserType}");
                    View homeView = _viewFactory.GetView<LoginHomeViewModel>();
                    PageController.LoadBody(homeView);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Saves before the base disappearing logic runs, so leaving the view by any route keeps
        /// the current answers.
        /// </summary>
        public override void OnDisappearing()
        {
            SaveFormData();
            base.OnDisappearing();
        }

        /// <summary>
        /// Whole flow runs under IsBusy, so a second tap while it is running does nothing; the
        /// finally block always clears IsBusy, including after the early return for an incomplete
        /// form.
        /// </summary>
        private async Task ContinueActionAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    // Stops before saving or any network call when a question is unanswered.
                    if (!IsFormFilledOut)
                    {
                        ContinueErrorText = Translate.GetTranslation("settings.error_missing_info", "You have to provide information for all sections to continue");
                        return;
                    }

                    // Tracks whether either request failed; only this flag blocks navigation at
                    // the end.
                    bool failed = false;

                    // Writes the current answers into EnumeratorInfo before it is sent, so the
                    // request carries the on-screen selections.
                    SaveFormData();

                    var responseEnumeratorInfo = await new RequestSendEnumeratorInfo().DoRequestAsync(
                        _enumeratorService.EnumeratorInfo,
                        _restService,
                        _networkSettings.ApiEndpoint,
                        _networkSettings.AuthProvider
                    );
                    // On failure a network error alert is shown, but the resume section below
                    // still runs; the failure only prevents navigation.
                    if (!responseEnumeratorInfo.IsSuccess())
                    {
                        failed = true;
                        Alerts.ShowNetworkError(Page, responseEnumeratorInfo);
                    }
                    else
                    {
                        // A session token in the response is converted to the client format and
                        // stored only when a user id came with it; a token without a user id is
                        // logged and discarded.
                        if (!string.IsNullOrEmpty(responseEnumeratorInfo.SessionToken))
                        {
                            string token = AuthenticationMethodEmail.ConvertServerTokenToClientToken(responseEnumeratorInfo.SessionToken);
                            if (string.IsNullOrEmpty(responseEnumeratorInfo.UserId))
                            {
                                Log.Error($"api/enumerator/saveprofile should include a UserId if there is a SessionToken");
                            }
                            else
                            {
                                _auth.SetToken(token);
                                _auth.SetUserId(responseEnumeratorInfo.UserId);
                            }
                        }
                    }

                    // Upload happens only when LoginData holds a resume path, which SaveFormData
                    // copied from FilePath just above.
                    if (!string.IsNullOrWhiteSpace(LoginController.LoginData.ResumePath))
                    {
                        // Without a login, or with a temporary token, the upload is skipped with
                        // only a log entry, and failed stays false, so navigation still goes
                        // ahead.
                        if (!_auth.IsLoggedIn)
                        {
                            Log.Error("Unable to upload resume, the end user is not fully logged in");
                        }
                        else if (_auth.IsTempToken)
                        {
                            Log.Error($"Cannot login, the authorization is a temp token");
                        }
                        else
                        {
                            string path = LoginController.LoginData.ResumePath;
                            string filename = LoginController.LoginData.ResumeName;
                            // Folder is the path with the file name cut off the end, e.g. path
                            // /docs/cv.pdf with name cv.pdf gives /docs/; this relies on the path
                            // ending with the name.
                            string folder = path.Substring(0, path.Length - filename.Length);
                            string mime = LoginController.LoginData.ResumeContentType;

                            var requestUploadResume = new RequestUploadResume(filename, _auth.UserId);
                            var formData = RequestUploadResume.BuildFormData(_auth.UserId);
                            System.Collections.Generic.IList<UploadData> uploadData = new System.Collections.Generic.List<UploadData>()
                            {
                                new FileUploadData(folder, filename, mime)
                            };

                            #region Show Sending Alert
                            // IsBusy is dropped while the loading dialog shows progress; the
                            // finally block resets it again anyway.
                            IsBusy = false; // The progress bar will show we are busy
                            IProgressUpdate progress = new ProgressDisplaySync(
                                Alerts.ShowLoadingDialogInfo(
                                    Page,
                                    "",
                                    Translate.GetTranslation("dialog.uploading", "Uploading"),
                                    _networkService.HasInternet,
                                    QuickTranslate.DialogCancel,
                                    () =>
                                    {
                                        // Cancel and close callbacks only write log entries; they
                                        // do not stop the upload request.
                                        Log.Info($"Cancel");
                                    },
                                    () =>
                                    {
                                        Log.Info($"Close");
                                    },
                                    true
                                )
                            );
                            #endregion

                            // Upload request gets the form data built for the user id and the
                            // single file entry, and reports progress into the loading dialog.
                            var responseUploadResume = await requestUploadResume.DoRequestAsync(
                                _restService,
                                formData,
                                uploadData,
                                _networkSettings.ApiEndpoint,
                                _networkSettings.AuthProvider,
                                progress: progress
                            );
                            // On failure the network error alert is shown; on success the
                            // uploading dialog is closed.
                            if (!responseUploadResume.IsSuccess())
                            {
                                failed = true;
                                Alerts.ShowNetworkError(Page, responseUploadResume);
                            }
                            else
                            {
                                Page.HideAlert(); // Close the sending
                            }
                        }
                    }

                    if (!failed)
                    {
                        // Asks the profile configuration service for a further step; when none
                        // remains, the user is taken into the application.
                        if (LoginController.ProfileConfigService.HasNextStep)
                        {
                            // Show next step
                            View nextStep = LoginController.ProfileConfigService.GetNextStep();
                            PageController.LoadBody(nextStep);
                        }
                        else
                        {
                            // Go home
                            LoginController.ProfileConfigService.EnterApplication();
                        }
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Resume fields always come from LoginData; the four selections are only replaced when
        /// registration questions exist, otherwise they keep their current values (-1 on first
        /// load).
        /// </summary>
        private void LoadFormData()
        {
            FileName = LoginController.LoginData.ResumeName;
            FilePath = LoginController.LoginData.ResumePath;
            FileContentType = LoginController.LoginData.ResumeContentType;

            if (_enumeratorService.EnumeratorInfo.RegistrationQuestions != null)
            {
                // Lookup uses the translated question text and the option list to find the stored
                // answer's index.
                OperatorSelection = _enumeratorService.EnumeratorInfo.GetRegistrationQuestionAnswerIndex(OperatorQuestion, PrevWorkSource);
                CallCenterSelection = _enumeratorService.EnumeratorInfo.GetRegistrationQuestionAnswerIndex(CallCenterQuestion, PrevWorkSource);
                StableInternetSelection = _enumeratorService.EnumeratorInfo.GetRegistrationQuestionAnswerIndex(StableInternetQuestion, StableInternetSource);
                EducationSelection = _enumeratorService.EnumeratorInfo.GetRegistrationQuestionAnswerIndex(EducationQuestion, EducationSource);
            }
        }

        /// <summary>
        /// Creates the question list when it is missing so the save calls below have a list to
        /// write into, then stores all four answers, including unanswered -1 selections, and copies
        /// the resume fields into LoginData.
        /// </summary>
        private void SaveFormData()
        {
            if (_enumeratorService.EnumeratorInfo.RegistrationQuestions == null)
            {
                _enumeratorService.EnumeratorInfo.RegistrationQuestions = new System.Collections.Generic.List<GarmeRia.Package.AuthenticationEmail.Models.RegistrationQuestion>();
            }

            _enumeratorService.EnumeratorInfo.SaveRegistrationQuestionAnswer(OperatorQuestion, OperatorSelection, PrevWorkSource);
            _enumeratorService.EnumeratorInfo.SaveRegistrationQuestionAnswer(CallCenterQuestion, CallCenterSelection, PrevWorkSource);
            _enumeratorService.EnumeratorInfo.SaveRegistrationQuestionAnswer(StableInternetQuestion, StableInternetSelection, StableInternetSource);
            _enumeratorService.EnumeratorInfo.SaveRegistrationQuestionAnswer(EducationQuestion, EducationSelection, EducationSource);

            LoginController.LoginData.ResumeName = FileName;
            LoginController.LoginData.ResumePath = FilePath;
            LoginController.LoginData.ResumeContentType = FileContentType;
        }

        /// <summary>
        /// Opens the device file picker under IsBusy; a result is accepted only when both the file
        /// info and its stream are non-null, so cancelling the picker leaves the previous resume
        /// fields unchanged.
        /// </summary>
        private async Task AddResumeActionAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    FileInfo fileInfo = await _deviceService.GetDeviceFileThroughPickerAsync();
                    if (fileInfo != null && fileInfo.Stream != null)
                    {
                        FileName = fileInfo.Name;
                        FilePath = fileInfo.Path;
                        FileContentType = fileInfo.ContentType;
                    }
                }
                catch (Exception e)
                {
                    Log.Error("There was an error selecting a file", e);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Nulls all three fields; LoginData keeps the old resume until SaveFormData runs on
        /// leaving, going back or continuing.
        /// </summary>
        private void RemoveResumeAction()
        {
            FileName = null;
            FilePath = null;
            FileContentType = null;
        }
    }
}
