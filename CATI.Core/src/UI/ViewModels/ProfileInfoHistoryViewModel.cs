/*
 * Runs one step of a login profile flow: it asks four multiple-choice questions and lets the user
 * attach an optional resume file. Each question pairs a translated text with a fixed
 * KeyTranslation option list and an int selection, where -1 means unanswered. The Display
 * properties turn that index into the option's translation or a generic select prompt. On
 * appearing, answers are read back from the enumerator info and resume details from the login
 * controller's LoginData, and on back, disappearing or continue they are written back to the same
 * places. Continue sends the enumerator info to the server, may store a session token and user id,
 * uploads the resume when the user is fully logged in, then moves the profile flow on.
 */
using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Extensions;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Pages;
using GarmeRia.Core;
using GarmeRia.Device.Models;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using GarmeRia.Package.AuthenticationEmail;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.Authentication;

namespace CATI.Core.UI.ViewModels
{
    /// <summary>
    /// A body view model shown inside a login page. Members that use LoginController dereference it
    /// without a null check, so they assume the hosting page's BindingContext is a
    /// LoginPageController.
    /// </summary>
    public class ProfileInfoHistoryViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly EnumeratorService _enumeratorService;
        private readonly IDeviceService _deviceService;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;
        private readonly NetworkService _networkService;
        private readonly Authentication _auth;

        /// <summary>
        /// Resolved from the current page's BindingContext on every access. It yields null when
        /// there is no page or when the context is some other type.
        /// </summary>
        private LoginPageController LoginController =>
            Page?.BindingContext as LoginPageController;

        public ICommand AddResumeCommand { get; }

        public ICommand RemoveResumeCommand { get; }

        public ICommand ContinueCommand { get; }

        /// <summary>
        /// The operator and call-center questions share this one option list, so replacing it
        /// refreshes both of their displays as well as the filled-out state.
        /// </summary>
        private ObservableCollection<KeyTranslation> _prevWorkSource;

        public ObservableCollection<KeyTranslation> PrevWorkSource
        {
            get => _prevWorkSource;
            set
            {
                // Dependent properties are only notified when SetProperty reports an actual
                // change, so assigning the same collection again raises nothing.
                if (SetProperty(ref _prevWorkSource, value))
                {
                    NotifyWatchers(nameof(OperatorDisplay));
                    NotifyWatchers(nameof(CallCenterDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }

        public string OperatorQuestion { get; }

        /// <summary>
        /// Index into PrevWorkSource. It starts at -1, meaning nothing is chosen yet.
        /// </summary>
        private int _operatorSelection = -1;

        public int OperatorSelection
        {
            get => _operatorSelection;
            set
            {
                if (SetProperty(ref _operatorSelection, value))
                {
                    NotifyWatchers(nameof(OperatorDisplay));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }

        /// <summary>
        /// Falls back to the select prompt for -1 or any index outside the list. For example, with
        /// the three-item list, selection 1 shows the translated No, while 5 or -1 shows the select
        /// prompt.
        /// </summary>
        public string OperatorDisplay =>
            _operatorSelection < 0 || _operatorSelection >= (_prevWorkSource?.Count ?? 0)
                ? QuickTranslate.CommonSelect
                : _prevWorkSource[_operatorSelection].Translation;

        public string CallCenterQuestion { get; }

        private int _callCenterSelection = -1;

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

        /// <summary>
        /// Reads from the same PrevWorkSource as OperatorDisplay, so both questions offer identical
        /// Yes, No and Do Not Understand answers.
        /// </summary>
        public string CallCenterDisplay =>
            _callCenterSelection < 0 || _callCenterSelection >= (_prevWorkSource?.Count ?? 0)
                ? QuickTranslate.CommonSelect
                : _prevWorkSource[_callCenterSelection].Translation;

        public string StableInternetQuestion { get; }

        private ObservableCollection<KeyTranslation> _stableInternetSource;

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

        /// <summary>
        /// Index into StableInternetSource, starting at -1 (unanswered).
        /// </summary>
        private int _stableInternetSelection = -1;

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

        /// <summary>
        /// Same bounds rule as the other displays. Index 2 shows the "Most of the time"
        /// translation.
        /// </summary>
        public string StableInternetDisplay =>
            _stableInternetSelection < 0 || _stableInternetSelection >= (_stableInternetSource?.Count ?? 0)
                ? QuickTranslate.CommonSelect
                : _stableInternetSource[_stableInternetSelection].Translation;

        public string EducationQuestion { get; }

        private ObservableCollection<KeyTranslation> _educationSource;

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

        /// <summary>
        /// Index into EducationSource, which has seven entries (0 to 6). It starts at -1.
        /// </summary>
        private int _educationSelection = -1;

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

        public string EducationDisplay =>
            _educationSelection < 0 || _educationSelection >= (_educationSource?.Count ?? 0)
                ? QuickTranslate.CommonSelect
                : _educationSource[_educationSelection].Translation;

        /// <summary>
        /// The resume fields hold the picked file's name, full path and content type. They are
        /// copied to and from LoginData in SaveFormData and LoadFormData.
        /// </summary>
        private string _fileName;
        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        private string _filePath;
        public string FilePath
        {
            get => _filePath;
            set => SetProperty(ref _filePath, value);
        }

        private string _fileContentType;
        public string FileContentType
        {
            get => _fileContentType;
            set => SetProperty(ref _fileContentType, value);
        }

        /// <summary>
        /// Only checks that each of the four selections is non-negative. All four start at -1, so a
        /// fresh form is not filled out until every question has an answer, and ContinueActionAsync
        /// refuses to proceed until then.
        /// </summary>
        public bool IsFormFilledOut =>
            _operatorSelection >= 0 &&
            _callCenterSelection >= 0 &&
            _stableInternetSelection >= 0 &&
            _educationSelection >= 0;

        /// <summary>
        /// Bound error text that ContinueActionAsync sets when the form is incomplete.
        /// </summary>
        private string _continueErrorText;
        public string ContinueErrorText
        {
            get => _continueErrorText;
            set => SetProperty(ref _continueErrorText, value);
        }

        /// <summary>
        /// Every dependency is null-checked immediately. The question texts are translated once
        /// into get-only properties and later passed, with their option lists, to the enumerator
        /// info's save and load helpers.
        /// </summary>
        public ProfileInfoHistoryViewModel(
            IViewFactory viewFactory,
            GarmeRia.Messaging.Common.Services.IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            IDeviceService deviceService,
            IRestService restService,
            INetworkSettings networkSettings,
            Authentication auth)
            : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));

            // Command runs these async lambdas without awaiting them. Re-entry is prevented
            // instead by the IsBusy checks inside the action methods.
            ContinueCommand = new Command(async () => { await ContinueActionAsync(); });

            AddResumeCommand = new Command(async () => { await AddResumeActionAsync(); });

            RemoveResumeCommand = new Command(() => { RemoveResumeAction(); });

            OperatorQuestion = Translate.GetTranslation(
                "login.profile_question_worked_as_operator",
                "Have you ever worked as an operator/enumerator before conducting interviews?");

            CallCenterQuestion = Translate.GetTranslation(
                "login.profile_question_call_center",
                "Have you worked in a call center before, making calls about product, services, etc?");

            // Each option holds a numeric id, an untranslated key and a translated label. The ids
            // match list positions, so a selection index equals the option id here.
            PrevWorkSource = new ObservableCollection<KeyTranslation>
            {
                new KeyTranslation(0, "Yes", Translate.GetTranslation("dialog.yes", "Yes")),
                new KeyTranslation(1, "No", Translate.GetTranslation("dialog.no", "No")),
                new KeyTranslation(2, "Do Not Understand", Translate.GetTranslation("dialog.question_not_understood", "Do not understand the question")),
            };

            StableInternetQuestion = Translate.GetTranslation(
                "login.profile_question_stable_internet",
                "Do you have stable internet on your mobile phone?");

            // The third option's key is Usually while its label reads "Most of the time".
            StableInternetSource = new ObservableCollection<KeyTranslation>
            {
                new KeyTranslation(0, "Yes", Translate.GetTranslation("dialog.yes", "Yes")),
                new KeyTranslation(1, "No", Translate.GetTranslation("dialog.no", "No")),
                new KeyTranslation(2, "Usually", Translate.GetTranslation("login.most_of_the_time", "Most of the time")),
            };

            EducationQuestion = Translate.GetTranslation(
                "login.profile_question_education",
                "What is the highest level of education that you completed/finished?");

            // Seven education levels with ids 0 to 6, including an explicit "Prefer not to say"
            // answer that still counts as filled out.
            EducationSource = new ObservableCollection<KeyTranslation>
            {
                new KeyTranslation(
                    0,
                    "None",
                    Translate.GetTranslation("login.profile_education_none", "None completed")),
                new KeyTranslation(
                    1,
                    "Primary",
                    Translate.GetTranslation("login.profile_education_primary", "Primary school")),
                new KeyTranslation(
                    2,
                    "Secondary",
                    Translate.GetTranslation("login.profile_education_secondary", "Secondary school")),
                new KeyTranslation(
                    3,
                    "Tertiary",
                    Translate.GetTranslation("login.profile_education_technical", "Tertiary/technical college")),
                new KeyTranslation(
                    4,
                    "University",
                    Translate.GetTranslation("login.profile_education_college", "University/Higher education")),
                new KeyTranslation(
                    5,
                    "Postgraduate",
                    Translate.GetTranslation("login.profile_education_postgrad", "Postgraduate education")),
                new KeyTranslation(
                    6,
                    "Prefer Not To Say",
                    Translate.GetTranslation("login.profile_education_wont_say", "Prefer not to say")),
            };
        }

        /// <summary>
        /// Reloads on every appearance, so returning to this body restores earlier answers and the
        /// chosen resume.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            LoadFormData();
        }

        /// <summary>
        /// Re-enables back navigation and clears the footer's custom view for this step.
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();
            LoginController.IsBackAvailable = true;
            LoginController.FooterViewModel.CustomView = null;
        }

        /// <summary>
        /// Saves first so answers survive going back. Respondent and Enumerator users go to the
        /// languages step, while any other user type is logged as critical and sent to the login
        /// home. It returns true in every case.
        /// </summary>
        public override bool OnBackButton()
        {
            SaveFormData();

            switch (LoginController.LoginData.UserType)
            {
                case UserType.Respondent:
                case UserType.Enumerator:
                    {
                        var profileView = _viewFactory.GetView<ProfileInfoLanguagesViewModel>();
                        PageController.LoadBody(profileView);
                    }
                    break;
                default:
                    {
                        Log.Critical($"Unknown UserType {LoginController.LoginData.UserType}");

                        var profileView = _viewFactory.GetView<LoginHomeViewModel>();
                        PageController.LoadBody(profileView);
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Saves before the base handler runs, so leaving the page by any route keeps the current
        /// answers.
        /// </summary>
        public override void OnDisappearing()
        {
            SaveFormData();
            base.OnDisappearing();
        }

        private async Task ContinueActionAsync()
        {
            // Ignores taps while another busy action is running.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                // Stops early with a visible error. The finally block still clears IsBusy.
                if (!IsFormFilledOut)
                {
                    ContinueErrorText = Translate.GetTranslation(
                        "settings.error_missing_info",
                        "You have to provide information for all sections to continue");
                    return;
                }

                // Set only when the profile send or the resume upload fails. When it is set, the
                // navigation at the end is skipped.
                var failed = false;
                // The selections must be written into EnumeratorInfo first, because that object is
                // what the request below sends.
                SaveFormData();

                var profileResponse = await new RequestSendEnumeratorInfo().DoRequestAsync(
                    _enumeratorService.EnumeratorInfo,
                    _restService, _networkSettings.ApiEndpoint, _networkSettings.Token);

                // On failure the network error is shown, but the resume branch below still runs.
                if (!profileResponse.IsSuccess())
                {
                    failed = true;
                    Alerts.ShowNetworkError(Page, profileResponse);
                }
                else if (!string.IsNullOrEmpty(profileResponse.SessionToken))
                {
                    // The token is converted here, but it is only stored when the response also
                    // carries a UserId.
                    var token = AuthenticationMethodEmail.ConvertServerTokenToClientToken(profileResponse.SessionToken);

                    // If the user does not have a UserId, then the server cannot issue a final auth token (they have to be created)
                    if (string.IsNullOrEmpty(profileResponse.UserId))
                    {
                        Log.Error("api/enumerator/saveprofile should include a UserId if there is a SessionToken");
                    }
                    else
                    {
                        // The token and user id are stored together. The upload branch below
                        // depends on the resulting login state.
                        _auth.SetToken(token);
                        _auth.SetUserId(profileResponse.UserId);
                    }
                }

                // An upload is attempted only when a resume path is stored. If the user is not
                // logged in or holds a temp token, only a log entry is written and failed stays
                // false, so the flow still moves on without the resume.
                if (!string.IsNullOrWhiteSpace(LoginController.LoginData.ResumePath))
                {
                    if (!_auth.IsLoggedIn)
                    {
                        Log.Error("Unable to upload resume, the end user is not fully logged in");
                    }
                    else
                    {
                        if (_auth.IsTempToken)
                        {
                            Log.Error("Cannot login, the authorization is a temp token");
                        }
                        else
                        {
                            // Include a custom resume, so convert the path into file path (dir path + file name) and content type
                            var resumeFilePath = LoginController.LoginData.ResumePath;
                            var resumeFileName = LoginController.LoginData.ResumeName;
                            // Cuts the file name off the end of the full path to get the
                            // directory. For example, path /docs/cv.pdf with name cv.pdf gives
                            // /docs/.
                            var resumeDirPath = resumeFilePath.Substring(0, resumeFilePath.Length - resumeFileName.Length);
                            var resumeFileType = LoginController.LoginData.ResumeContentType;

                            // The request and its form data both carry the user id that was stored
                            // on _auth above.
                            var request = new RequestUploadResume(resumeFileName, _auth.UserId);
                            var formData = RequestUploadResume.BuildFormData(_auth.UserId);
                            var fileData = new List<FileUploadData>
                            {
                                new FileUploadData(resumeDirPath, resumeFileName, resumeFileType),
                            };

                            // Clears the busy flag before the loading dialog and the upload start.
                            // The finally block sets it false again anyway.
                            IsBusy = false;

                            // The dialog's cancel and close callbacks only write log entries and
                            // do not stop the upload.
                            var dialog = Alerts.ShowLoadingDialogInfo(
                                Page, "", Translate.GetTranslation("dialog.uploading", "Uploading"),
                                _networkService.HasInternet,
                                QuickTranslate.DialogCancel,
                                () =>
                                {
                                    Log.Info("Cancel");
                                },
                                () =>
                                {
                                    Log.Info("Close");
                                });

                            // Wraps the dialog so that progress reported by the upload request is
                            // shown in it.
                            var progressUpdate = new ProgressDisplaySync(dialog);
                            var profileImageResponse = await request.DoRequestAsync(
                                _restService, formData, fileData,
                                _networkSettings.ApiEndpoint, _networkSettings.Token,
                                false, progressUpdate);

                            // A failed upload shows the network error and blocks navigation. A
                            // successful one hides the alert.
                            if (!profileImageResponse.IsSuccess())
                            {
                                failed = true;
                                Alerts.ShowNetworkError(Page, profileImageResponse);
                            }
                            else
                            {
                                Page.HideAlert();
                            }
                        }
                    }
                }

                // Moves to the next configured profile step if there is one, otherwise enters the
                // application.
                if (!failed)
                {
                    if (LoginController.ProfileConfigService.HasNextStep)
                    {
                        var next = LoginController.ProfileConfigService.GetNextStep();
                        PageController.LoadBody(next);
                    }
                    else
                    {
                        LoginController.ProfileConfigService.EnterApplication();
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the early return for an incomplete form.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies the resume details from LoginData, then maps stored answers back to indices only
        /// when RegistrationQuestions exists. Otherwise the selections keep their current values,
        /// which are -1 on first show.
        /// </summary>
        private void LoadFormData()
        {
            FileName = LoginController.LoginData.ResumeName;
            FilePath = LoginController.LoginData.ResumePath;
            FileContentType = LoginController.LoginData.ResumeContentType;

            if (_enumeratorService.EnumeratorInfo.RegistrationQuestions != null)
            {
                OperatorSelection = _enumeratorService.EnumeratorInfo.GetRegistrationQuestionAnswerIndex(
                    OperatorQuestion, PrevWorkSource);

                CallCenterSelection = _enumeratorService.EnumeratorInfo.GetRegistrationQuestionAnswerIndex(
                    CallCenterQuestion, PrevWorkSource);

                StableInternetSelection = _enumeratorService.EnumeratorInfo.GetRegistrationQuestionAnswerIndex(
                    StableInternetQuestion, StableInternetSource);

                EducationSelection = _enumeratorService.EnumeratorInfo.GetRegistrationQuestionAnswerIndex(
                    EducationQuestion, EducationSource);
            }
        }

        private void SaveFormData()
        {
            // Creates the answer list when it is missing, so the save helper has a list to write
            // into.
            if (_enumeratorService.EnumeratorInfo.RegistrationQuestions == null)
            {
                _enumeratorService.EnumeratorInfo.RegistrationQuestions = new List<RegistrationQuestion>();
            }

            // Selections are passed as they are, including -1 for unanswered questions. Each one
            // is saved against its own question text and option list.
            _enumeratorService.EnumeratorInfo.SaveRegistrationQuestionAnswer(
                OperatorQuestion, OperatorSelection, PrevWorkSource);

            _enumeratorService.EnumeratorInfo.SaveRegistrationQuestionAnswer(
                CallCenterQuestion, CallCenterSelection, PrevWorkSource);

            _enumeratorService.EnumeratorInfo.SaveRegistrationQuestionAnswer(
                StableInternetQuestion, StableInternetSelection, StableInternetSource);

            _enumeratorService.EnumeratorInfo.SaveRegistrationQuestionAnswer(
                EducationQuestion, EducationSelection, EducationSource);

            // After RemoveResumeAction these assignments write nulls into LoginData, so Continue
            // then finds no ResumePath and skips the upload.
            LoginController.LoginData.ResumeName = FileName;
            LoginController.LoginData.ResumePath = FilePath;
            LoginController.LoginData.ResumeContentType = FileContentType;
        }

        /// <summary>
        /// Only a picked file with a non-null Stream replaces the current resume. A cancelled
        /// picker (null result) or a file without a stream leaves the previous choice. Picker
        /// exceptions are logged and swallowed, and IsBusy is always cleared.
        /// </summary>
        private async Task AddResumeActionAsync()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                var deviceFile = await _deviceService.GetDeviceFileThroughPickerAsync();

                if (deviceFile != null)
                {
                    if (deviceFile.Stream != null)
                    {
                        // Only the name, path and content type are kept. The upload later rebuilds
                        // the file location from the path and name.
                        FileName = deviceFile.Name;
                        FilePath = deviceFile.Path;
                        FileContentType = deviceFile.ContentType;
                    }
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

        /// <summary>
        /// Clears only the view model fields. LoginData is updated on the next SaveFormData.
        /// </summary>
        private void RemoveResumeAction()
        {
            FileName = null;
            FilePath = null;
            FileContentType = null;
        }
    }
}
