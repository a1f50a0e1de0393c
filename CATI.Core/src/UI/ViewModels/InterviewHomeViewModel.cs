using CATI.Core.Extensions;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Pages;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Core.Models;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.Common.Models;
using GarmeRia.UI.PagesWithSubviews.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;


namespace CATI.Core.UI.ViewModels
{
    /// <summary>
    /// Represents the view model for the Interview Home page body.
    /// </summary>
    public class InterviewHomeViewModel : CatiBodyViewModelBase
    {
        private readonly IMessagingService _msgService;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private readonly InterviewerAppService _appService;
        private readonly InterviewProcess _interviewProcess;
        private readonly SampleService _sampleService;
        private readonly SurveyCacher _surveyCacher;
        private string _taskType;
        private DialerSampleType _sampleType;
        private string _promptText = "PromptText";
        private string _startInfoText = "StartInfoText";
        private string _startButtonText;
        private string _errorText;
        private IList<ListDisplayTemplate<CountryCodeInfo>> _countryCodeList;
        private int _selectedCountryCode = -1;
        private string _phoneNumber;
        private string _uniqueCode;

        /// <summary>
        /// Gets the interview controller.
        /// </summary>
        /// <value>The interview controller.</value>
        private InterviewPageController InterviewController => Page?.BindingContext as InterviewPageController;

        /// <summary>
        /// Gets the start command
        /// </summary>
        /// <value>The start command.</value>
        public ICommand StartCommand
        {
            get
            {
                // Each read of this property builds a new Command, so a binding that reads it
                // twice gets two distinct instances; the running guard is the IsBusy check inside
                // StartActionAsync, not the command.
                return new Command(async () => await StartActionAsync());
            }
        }

        /// <summary>
        /// Gets the copy phone number command.
        /// </summary>
        /// <value>The copy phone number command.</value>
        public ICommand CopyPhoneNumberCommand
        {
            get
            {
                // A new Command is built on every read, so no CanExecute state is kept between
                // reads.
                return new Command(async () => await CopyPhoneNumberToClipboard());
            }
        }

        /// <summary>
        /// Gets or sets the type of the task.
        /// </summary>
        /// <value>The type of the task.</value>
        public string TaskType
        {
            get => _taskType;
            set => SetProperty(ref _taskType, value);
        }

        /// <summary>
        /// Gets or sets the dialer type.
        /// </summary>
        /// <value>The dialer type.</value>
        public DialerSampleType DialerSampleType
        {
            get => _sampleType;
            set
            {
                // The derived DialerType and SampleType strings are re-announced only when the
                // flag value actually changed.
                if (SetProperty(ref _sampleType, value))
                {
                    NotifyWatchers(nameof(DialerType));
                    NotifyWatchers(nameof(SampleType));
                }
            }
        }

        public string DialerType => _sampleType.GetDialerType();
        public string SampleType => _sampleType.GetSampleType();

        /// <summary>
        /// Gets or sets the prompt text.
        /// </summary>
        /// <value>The prompt text.</value>
        public string PromptText
        {
            get => _promptText;
            set => SetProperty(ref _promptText, value);
        }

        /// <summary>
        /// Gets or sets the start information text.
        /// </summary>
        /// <value>The start information text.</value>
        public string StartInfoText
        {
            get => _startInfoText;
            set => SetProperty(ref _startInfoText, value);
        }

        /// <summary>
        /// Gets or sets the start button text.
        /// </summary>
        /// <value>The start button text.</value>
        public string StartButtonText
        {
            get => _startButtonText;
            set => SetProperty(ref _startButtonText, value);
        }

        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        /// <value>The error text.</value>
        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        /// <summary>
        /// Gets or sets the country code list.
        /// </summary>
        /// <value>The country code list.</value>
        public IList<ListDisplayTemplate<CountryCodeInfo>> CountryCodeList
        {
            get => _countryCodeList;
            set => SetProperty(ref _countryCodeList, value);
        }

        /// <summary>
        /// Gets or sets the selected country code.
        /// </summary>
        /// <value>The selected country code.</value>
        public int SelectedCountryCode
        {
            get => _selectedCountryCode;
            set => SetProperty(ref _selectedCountryCode, value);
        }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        /// <value>The phone number.</value>
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                var newValue = value;
                // Watchers are notified even when SetProperty reports no change, so bound masked
                // and international views refresh on every assignment.
                SetProperty(ref _phoneNumber, newValue);

                // notify all binders of new values
                NotifyWatchers(nameof(CanStart));
                NotifyWatchers(nameof(MaskedPhoneNumber));
                NotifyWatchers(nameof(InternationalPhoneNumber));

                // this is really an update cause the ones below are not guaranteed to be there
                InterviewController.PhoneNumber = _phoneNumber;
                // InternationalPhoneNumber is read after _phoneNumber is stored, so the controller
                // receives the formatted form of the new value.
                InterviewController.PhoneNumberInternational = InternationalPhoneNumber;
            }
        }

        /// <summary>
        /// Gets the masked phone number.
        /// </summary>
        /// <value>The masked phone number.</value>
        public string MaskedPhoneNumber
        {
            get
            {
                // Masking works on the formatted international string, so spaces added by
                // InternationalPhoneNumber are present here.
                var pn = InternationalPhoneNumber;
                // The mask hides all but about six digits, never fewer than four stars; "+254 71
                // 234 5678" has 13 non-space characters, so 7 stars.
                var maskSize = Math.Max(4, pn.Count(x => x != ' ') - 6);
                var mask = new string('*', maskSize);
                // Keeps the first four characters (plus sign, digits or spaces) and the last two
                // digits; "+254 71 234 5678" becomes "+254 ******* 78". Collapsing double spaces
                // removes the gap left when group one ends in a space.
                return Regex.Replace(pn, @"(\+?[\d\s]{4})(.*?)(\d{2})$", $"$1 {mask} $3").Replace("  ", " ");
            }
        }

        /// <summary>
        /// Gets the international phone number.
        /// </summary>
        /// <value>The international phone number.</value>
        public string InternationalPhoneNumber
        {
            get
            {
                // Empty or null PhoneNumber yields "", which MaskedPhoneNumber and the clipboard
                // copy rely on instead of null.
                if (string.IsNullOrEmpty(PhoneNumber))
                {
                    return "";
                }

                // Leading plus signs are stripped and exactly one is put back, so "++254..." and
                // "254..." both become "+254...".
                var pn = "+" + (GetPhoneNumberManualEntry() ?? "").Trim('+');
                // CountryCodeList is indexed without a bounds check; SelectedCountryCode must be
                // -1 or a valid index into the current list.
                var countryCode = (SelectedCountryCode >= 0 ? CountryCodeList[SelectedCountryCode].Item : null);

                // default format
                var newFormat = @"(\+?\d+)(\d{2})(\d{3})(\d{4,6})$";
                // The country code is regex-escaped so characters in it are taken literally; the
                // specific format applies only when the number already starts with that code.
                if (countryCode?.CountryCode != null && Regex.IsMatch(pn, $@"^(\+?{Regex.Escape(countryCode.CountryCode)})"))
                {
                    // Doubled braces are literal quantifier braces inside the interpolated string;
                    // with code "254", "+254712345678" becomes "+254 71 234 5678".
                    newFormat = $@"(\+?{Regex.Escape(countryCode.CountryCode)})(\d{{2}})(\d{{3}})(\d{{4,6}})$";
                }

                // If neither pattern matches, the number is returned unformatted with its single
                // leading plus sign.
                return Regex.Replace(pn, newFormat, "$1 $2 $3 $4");
            }
        }

        /// <inheritdoc cref="RadioSampleMetadata.UniqueCode"/>
        /// <remarks>Used for CATI surveys utilizing Radio Transistor sampling</remarks>
        public string UniqueCode
        {
            get => _uniqueCode;
            set
            {
                SetProperty(ref _uniqueCode, value);
                // Either a phone number or a unique code is enough to enable starting, so both
                // setters re-announce CanStart.
                NotifyWatchers(nameof(CanStart));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can start.
        /// </summary>
        /// <value><c>true</c> if this instance can start; otherwise, <c>false</c>.</value>
        public bool CanStart => !string.IsNullOrEmpty(PhoneNumber) || !string.IsNullOrEmpty(UniqueCode);

        /// <summary>
        /// Initializes a new instance of the <see cref="InterviewHomeViewModel"/> class.
        /// </summary>
        /// <param name="msgService">The message service (for getting messages).</param>
        /// <param name="enumeratorService">The enumerator service.</param>
        /// <param name="networkService">The network service.</param>
        /// <param name="surveySyncController">The survey synchronize controller.</param>
        /// <param name="deviceService">The device service.</param>
        /// <param name="audioRecordingPermissions">The accessibility service manager</param>
        /// <param name="appService">The application service.</param>
        /// <param name="interviewProcess">The interview process.</param>
        /// <param name="sampleService">The sample service.</param>
        /// <param name="surveyCacher">The survey cacher object</param>
        /// <exception cref="System.ArgumentNullException">msgService
        /// or
        /// deviceService
        /// or
        /// audioRecordingPermissions
        /// or
        /// appService
        /// or
        /// interviewProcess
        /// or
        /// surveyCacher
        /// or
        /// sampleService</exception>
        public InterviewHomeViewModel(
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions,
            SampleService sampleService,
            InterviewerAppService appService,
            InterviewProcess interviewProcess,
            SurveyCacher surveyCacher)
            : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _appService = appService ?? throw new ArgumentNullException(nameof(appService));
            _interviewProcess = interviewProcess ?? throw new ArgumentNullException(nameof(interviewProcess));
            _sampleService = sampleService ?? throw new ArgumentNullException(nameof(sampleService));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
        }

        /// <summary>
        /// Called when [load] is hit.
        /// </summary>
        /// <param name="page">The page this body is on.</param>
        public override void OnLoad(PageBase page)
        {
            base.OnLoad(page);

            // if it was in progress before we can just restart up the tracker
            if (InterviewController != null)
            {
                // Tracking restarts in the background; OnLoad returns without waiting, and
                // exceptions from this task are not observed here.
                Task.Run(async () => await InterviewController.RestartPhoneCallStatusTrackingAsync());
            }

            // get the country codes and set to the current selected country code if available
            Task.Run(async () =>
            {
                // IsBusy is set from a background thread, before and after the country code fetch.
                IsBusy = true;
                try
                {
                    var countryCodes = await _appService.GetCountryCodesAsync();
                    if(countryCodes != null)
                    {
                        // default to what was coming back
                        var selectedCountryCode = InterviewController?.CountryCode;
                        // The controller's stored country code is passed in so the sorted list
                        // comes back with that entry's index preselected.
                        var sortedAndSelected = countryCodes.SortAndGetSelectedIndex(selectedCountryCode);
                        if (sortedAndSelected.Item1 != null && sortedAndSelected.Item1.Count > 0)
                        {
                            // List and index are assigned together on the UI thread, so the
                            // selected index always refers to the list just set.
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                CountryCodeList = sortedAndSelected.Item1;
                                SelectedCountryCode = sortedAndSelected.Item2;
                            });
                        }
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Called when the page is appearing.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            // hide the action view and show footer
            InterviewController?.HideActionView();
            InterviewController?.ShowFooter();

            // set the survey attributes
            TaskType = InterviewController?.SurveyContext?.Poll?.TaskType;
            // Reset on every appearance so a flag set for an earlier poll does not carry over when
            // this poll has none.
            DialerSampleType = DialerSampleType.None;

            // Re-poll Dialer type specified in Poll Sample Metadata
            if (InterviewController?.SurveyContext?.Poll?.Id != null && _surveyCacher.GetPoll(InterviewController.SurveyContext.Poll.Id).IsCati())
            {
                // Dialer Sample Type may be populated by the poll in the CurrentPageController overload.
                // if the Dialer Sample Type is not provided use None, although a CATI Poll should not be missing one.
                if (InterviewController?.DialerSampleType != null)
                {
                    DialerSampleType = InterviewController.DialerSampleType;
                }
            }

            if (InterviewController?.SurveyContext?.IsCati() == true)
            {
                // DialerSampleType is a flag set; several flags may be present, so the branches
                // below test combinations, not single values.
                var isUniqueCodeDialer = DialerSampleType.HasFlag(DialerSampleType.RadioTransistor);
                var isProvidedSampleDialer = DialerSampleType.HasFlag(DialerSampleType.Provided);
                var isThirdPartyDialer = DialerSampleType.HasFlag(DialerSampleType.ThirdParty);
                var isOtherDialer = DialerSampleType.HasFlag(DialerSampleType.OtherPhoneDialer);

                // text based on the provided sample DialerType
                if (isProvidedSampleDialer && !isThirdPartyDialer && !isOtherDialer)
                {
                    // nothing for this one
                    PromptText = "";
                }
                else if (isUniqueCodeDialer)
                {
                    PromptText = Translate.GetTranslation("survey.sample_prompt_unique_code", "Unique Code:");
                }
                else
                {
                    PromptText = Translate.GetTranslation("survey.sample_prompt_phone_number", "Phone number:");
                }

                // Unique code takes priority over third-party, which takes priority over the
                // phone's own dialer for info and button texts.
                if (isUniqueCodeDialer)
                {
                    StartInfoText = Translate.GetTranslation("survey.sample_start_info_unique_code", "Pressing ‘Start’ will start the interview so please make sure that you have:\n1)\t Input the code above and then,\n2)\t Dialed the number on the other system / application\n3)\t Press 'Start'");
                    StartButtonText = Translate.GetTranslation("survey.sample_start_button_start_code_verification", "Verify Code & Start");
                }
                else if (isThirdPartyDialer)
                {
                    StartInfoText = Translate.GetTranslation("survey.sample_start_info_extenal_dialer", "(Pressing ‘Start’ will start the interview so please make sure that you have dialed the number  on the other system/application before pressing ‘Start’)");

                    if (isProvidedSampleDialer)
                    {
                        StartButtonText = Translate.GetTranslation("survey.start", "Start");
                    }
                    else
                    {
                        StartButtonText = Translate.GetTranslation("survey.sample_start_button_verity_and_call", "Verify # and Start");
                    }
                }
                else
                {
                    StartInfoText = isOtherDialer
                        ? Translate.GetTranslation("survey.sample_start_info_other_dialer", "(Pressing 'Start' will call the number using your phone's dialer. Copy the phone number using the icon above)")
                        : Translate.GetTranslation("survey.sample_start_info", "(Pressing 'Start' will call the number using your phone's dialer)");

                    if (isProvidedSampleDialer)
                    {
                        StartButtonText = Translate.GetTranslation("survey.start", "Start");
                    }
                    else
                    {
                        StartButtonText = Translate.GetTranslation("survey.sample_start_button_verity_and_call", "Verify # and Start");
                    }
                }

                // if the dialer type is sample we need to fill in the phone number
                if (isProvidedSampleDialer)
                {
                    // IsBusy is set before the background fetch starts, so StartActionAsync
                    // returns early until the sample is loaded or fails.
                    IsBusy = true;
                    Task.Run(async () =>
                    {
                        // grab the next number from the sample file
                        try
                        {
                            QuaviVioSampleItem sampleItem = null;

                            try
                            {
                                // Popping removes the number from the sample store; a timeout or
                                // failure falls to the catch below and shows the error text.
                                sampleItem = await _sampleService.PopFromGeoPollSampleAsync(InterviewController.SurveyContext.Poll.Id).TimeoutAfter(15);

                                ThreadHelper.RunOnUiThread(() =>
                                {
                                    if (sampleItem != null)
                                    {
                                        // The sample number is trimmed and given exactly one
                                        // leading plus sign.
                                        PhoneNumber = ("+" + sampleItem.MobileNumber.Trim().Trim('+'));
                                    }
                                    else
                                    {
                                        ErrorText = Translate.GetTranslation("survey.start_error_prompt", "Something went wrong loading the survey, please go back to the Tasks home screen and try again.");
                                    }
                                });
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Error on sample fetch.", ex);

                                ThreadHelper.RunOnUiThread(() =>
                                {
                                    // On failure the prompt is replaced by the error so the
                                    // missing number is explained where the entry would be.
                                    PromptText = ErrorText = Translate.GetTranslation("survey.start_error_prompt", "Something went wrong loading the survey, please go back to the Tasks home screen and try again.");
                                });
                            }
                        }
                        finally
                        {
                            // always have to make sure to unset busy
                            IsBusy = false;
                        }
                    });
                }
            }
            else if (InterviewController?.SurveyContext?.IsCapi() == true)
            {
                // 20210119 - Added in CAPI process
                PhoneNumber = "000";
                PromptText = Translate.GetTranslation("survey.sample_prompt_capi", "Ready to start a new interview?");
                StartButtonText = Translate.GetTranslation("survey.start", "Start");
                StartInfoText = Translate.GetTranslation("survey.sample_start_info_capi", "(Pressing 'Start' will start the interview)"); 
            }
            else
            {
                // 20190924 - Neither CATI nor CAPI, so the survey could not be loaded properly.
                StartInfoText = null;
                PromptText = ErrorText = Translate.GetTranslation("survey.start_error_prompt", "Something went wrong loading the survey, please go back to the Tasks home screen and try again.");
            }
            
            // Permissions are checked on every appearance, not only when Start is pressed.
            ThreadHelper.RunOnUiThread(async () => await CheckPermissionsAsync());
        }

        /// <summary>
        /// Checks the permissions.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CheckPermissionsAsync()
        {
            var perms = await Alerts.CheckPermissionsAsync(Page, _deviceService, _audioRecordingPermissions);
            if (!perms)
            {
                // Only the request is made here; the result returned is still the original check,
                // so a grant during this request does not count until the next check.
                await Alerts.RequestPermissionsShortAsync(Page, _deviceService, _audioRecordingPermissions);
            }

            return perms;
        }

        /// <summary>
        /// Gets the phone number manual entry.
        /// </summary>
        /// <returns></returns>
        private string GetPhoneNumberManualEntry()
        {
            var countryCode = (SelectedCountryCode >= 0 ? CountryCodeList[SelectedCountryCode].Item : null);
            if(countryCode != null)
            {
                // With a country selected, the raw entry is combined with that country code;
                // otherwise the raw entry is used unchanged.
                return PhoneNumber.BuildPhoneNumber(countryCode);
            }

            return PhoneNumber;
        }

        /// <summary>
        /// Copies the phone number to clipboard.
        /// </summary>
        /// <returns></returns>
        private async Task CopyPhoneNumberToClipboard()
        {
            var content = await _deviceService.ClipboardGetTextAsync();
            // The copy and popup happen only when the clipboard does not already hold this exact
            // formatted number.
            if (content == null || content != InternationalPhoneNumber)
            {
                await _deviceService.ClipboardSetTextAsync(InternationalPhoneNumber);

                _deviceService.DevicePopup(
                    Translate.GetTranslation("common.coppied_to_clipboard", "'#TEXT#' coppied to clipboard",
                        new Dictionary<string, string>() { { "TEXT", InternationalPhoneNumber } }),
                    PopUpTime.Short
                );
            }
        }

        /// <summary>
        /// Starts an interview the action asynchronously.
        /// </summary>
        private async Task StartActionAsync()
        {
            // - Check that something else is not already happening
            if (IsBusy)
            {
                return;
            }

            // IsBusy is both the re-entry guard and the busy indicator; the finally block clears
            // it on every exit, early returns included.
            IsBusy = true;
            try
            {
                // - Check for Permissions
                if(!await CheckPermissionsAsync())
                {
                    return;
                }

                QuavivioSurveyContext surveyContext = InterviewController?.SurveyContext;
                
                // surveyContext is dereferenced without a null check; a missing controller or
                // context throws and ends in the catch below.
                GarmeRia.Package.Survey.Models.Poll poll = _surveyCacher.GetPoll(surveyContext.Poll.Id);

                string intervieweePhoneNumber = null;
                string intervieweeCountryIso = null;

                switch (poll?.TaskType)
                {
                    case "CATI":
                        {
                            // Guards the index against the list range; a list not yet loaded
                            // leaves the country ISO null.
                            if (SelectedCountryCode >= 0
                            && SelectedCountryCode < CountryCodeList?.Count)
                            {
                                intervieweeCountryIso = CountryCodeList[SelectedCountryCode].Item.ShortName;
                                intervieweeCountryIso = intervieweeCountryIso?.ToLower();
                                // Stored lower-case on the controller so a later OnLoad can
                                // preselect the same country.
                                InterviewController.CountryCode = intervieweeCountryIso;
                            }

                            // 20200107 - Since we store DialerSampleType in memory until it is complete, we need to make sure to pull the Sample before we call the DialAsync method
                            // to not lose it.
                            var isUniqueCodeDialer = DialerSampleType.HasFlag(DialerSampleType.RadioTransistor);
                            var isExternalDialer = DialerSampleType.HasFlag(DialerSampleType.External);
                            var isProvidedSampleDialer = DialerSampleType.HasFlag(DialerSampleType.Provided);

                            // External takes priority over unique code, which takes priority over
                            // provided sample, when several flags are set.
                            if (isExternalDialer)
                            {
                                // For multi-dialer CATI surveys we need to store the phone number
                                intervieweePhoneNumber = GetPhoneNumberManualEntry();
                            }
                            else if (isUniqueCodeDialer)
                            {
                                // 20210112 - Radio Transistor sampling save unique code
                                intervieweePhoneNumber = UniqueCode;
                            }
                            else if (isProvidedSampleDialer)
                            {
                                // 20200113 - Switching to track out # so we store a value in the database. This does NOT affect what gets dialed anymore. We use the PhoneNumberWithCountryCode (the one returned in data) to dial on providedorsupplies
                                intervieweePhoneNumber = PhoneNumber.Trim('+', ' ');
                            }
                        }
                        break;
                    case "CAPI":
                        // Nothing wrong
                        break;
                    default:
                        // Something is wrong here
                        Log.Error($"Unexpected TaskType in the poll: {poll?.TaskType} in poll {poll?.PollId}");
                        break;
                }

                // - 20190918 - Drastically changed. Before we had code in here to check quotas. This has been moved to the InterviewProcess controller to happen on save data.
                var data = await _interviewProcess.CollectDataAsync(surveyContext, poll, intervieweeCountryIso, intervieweePhoneNumber);

                // An ineligible result shows the dialog and stops before any call or start
                // message.
                if (data.IsSuccess() && !data.IsEligible)
                {
                    _interviewProcess.ShowIneligibilityDialog(Page, data, DialerSampleType);
                    return;
                }

                if (data.TaskType == "CATI") 
                {
                    // Skip dialer dialog
                    var makeCall = CatiApp.Config.SkipNumberDialer ? true : await _interviewProcess.MakeCallAsync(data, DialerSampleType);

                    if (!makeCall)
                    {
                        // phone call not made
                        string numberToCopy = InternationalPhoneNumber ?? data.PhoneNumberWithCountryCode;

                        // copy the number to the user's clipboard
                        await _deviceService.ClipboardSetTextAsync(numberToCopy);

                        // let them know something happened
                        Log.Error("Unable to make phone call");

                        // Show a message on making phone call failed delivered from the native App
                        Alerts.ShowUnexpectedError(Page, Translate.GetTranslation("survey.error_copied_phone_number", "Unable to make phone call. The phone number has been coppied to the clipboard."), null);
                    }
                }

                // everything is done and the call is happening let the survey packagers know
                data.ExtraData["DialerSampleType"] = DialerSampleType.ToString();
                _msgService.Send(new CatiSurveyMessage(CatiSurveyAction.StartSurvey, data), MessagingThread.Auto);
                // 9/2/19 - Waiting till here to perform this action so it doesn't happen on every form open
                
                // Refresh QuotaData
                Task.Run(() => ReloadQuotaData());
                return;
            }
            catch (Exception e)
            {
                Log.Error($"There was an exception while trying to start a new survey", e);
                Alerts.ShowConfirmErrorDialog(
                    Page, 
                    QuickTranslate.DialogError, 
                    Translate.GetTranslation("survey.error_exception", "Unable to start survey due to unexpected error."),
                    QuickTranslate.DialogOk,
                    null,null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reload the Quota Data Cache so that the Interview is able to check against quota 
        /// to start interview
        /// </summary>
        private void ReloadQuotaData()
        {
            _surveyCacher.LoadQuotaData(InterviewController.SurveyContext?.Poll?.Id.ToString());
        }
    }
}
