/*
 * Drives the screen shown before an interview starts: it fills the prompt, info and button texts
 * from the poll's task type and dialer-sample flags, then collects a phone number, a unique code
 * or a queued sample number together with a country calling code. OnLoad loads the country list,
 * and OnAppearing sets the texts, may pop the next sample and checks permissions. StartCommand
 * runs StartActionAsync, which checks permissions, may wait for a location fix and then calls
 * LoadSurveyAsync to collect data, place the call and send the start-survey message. The page's
 * InterviewPageController is shared state that receives the number and country code, and IsBusy
 * blocks a second start while work is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.UI.Components;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Extensions;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core.Models;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.NewtonSoft;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.Common.Models;
using Xamarin.Forms;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.DataTransfer;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.KeyValueStorage.Common;
using GarmeRia.Network.Common;
using CATI.Core.Services;

namespace CATI.Core.UI.Pages.Interview
{
    /// <summary>
    /// View model for the interview start screen. Most members read or write the
    /// InterviewPageController found in the page's binding context, so they only take effect once a
    /// page with that binding context has been loaded.
    /// </summary>
    public class InterviewHomeViewModel : Pages.Shared.CatiBodyViewModelBase
    {
        private readonly IMessagingService _msgService;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private readonly ILocationService _locationService;
        private readonly InterviewerAppService _appService;
        private readonly InterviewProcess _interviewProcess;
        private readonly SampleService _sampleService;
        private readonly SurveyCacher _surveyCacher;
        private readonly SurveyEventLogger _surveyEventLogger;
        /// <summary>
        /// Backing fields for the bindable properties below; each setter goes through SetProperty
        /// so bound views are notified.
        /// </summary>
        private string _taskType;
        private DialerSampleType _sampleType;
        /// <summary>
        /// Starts as the literal text "PromptText", and likewise StartInfoText below, until
        /// OnAppearing assigns a real value.
        /// </summary>
        private string _promptText = nameof(PromptText);
        private string _startInfoText = nameof(StartInfoText);
        private string _startButtonText;
        private string _errorText;
        private IList<ListDisplayTemplate<CountryCodeInfo>> _countryCodeList;
        private string _phoneNumber;
        private string _uniqueCode;
        /// <summary>
        /// -1 means no country is selected; every reader treats a negative index as "no country"
        /// and skips the list lookup.
        /// </summary>
        private int _selectedCountryCode = -1;

        /// <summary>
        /// Null when there is no page yet or when its binding context is not an
        /// InterviewPageController, which is why most callers use ?. on it.
        /// </summary>
        private InterviewPageController InterviewController => Page?.BindingContext as InterviewPageController;

        /// <summary>
        /// The command to start the interview .
        /// </summary>
        public ICommand StartCommand => new Command(
            async () => await StartActionAsync()
        );

        /// <summary>
        /// Like StartCommand, this builds a new Command on every read of the property, wrapping an
        /// async method in a fire-and-forget lambda.
        /// </summary>
        public ICommand CopyPhoneNumberCommand => new Command(
            async () => await CopyPhoneNumberToClipboard()
        );

        /// <summary>
        /// The sample popped by LoadNextSampleItem; LoadSurveyAsync serializes it into the poll
        /// state when the GeoPollSample flag is set.
        /// </summary>
        public QuaviVioSampleItem SampleItem { get; set; }

        #region Display Bindings


        public string TaskType // Either CAPI or CATI
        {
            get => _taskType;
            set => SetProperty(ref _taskType, value);
        }

        /// <summary>
        /// The type of sample to use
        /// </summary>
        public DialerSampleType DialerSampleType
        {
            get => _sampleType;
            set
            {
                // SetProperty returns true only when the value changed, so the two derived string
                // properties are re-evaluated only on a real change.
                if (SetProperty(ref _sampleType, value)) //Only notify if needed.
                {
                    NotifyWatchers(nameof(DialerType));
                    NotifyWatchers(nameof(SampleType));
                }
            }
        }

        /// <summary>
        /// The type of sample to use
        /// </summary>
        public string DialerType => DialerSampleType.GetDialerType();

        /// <summary>
        /// The type of sample to use
        /// </summary>
        public string SampleType => DialerSampleType.GetSampleType();

        /// <summary>
        /// The prompt text based on the sample type
        /// </summary>
        public string PromptText
        {
            get => _promptText;
            set => SetProperty(ref _promptText, value);
        }

        /// <summary>
        /// Extra info when dialing out to an external dialer
        /// </summary>
        public string StartInfoText
        {
            get => _startInfoText;
            set => SetProperty(ref _startInfoText, value);
        }

        /// <summary>
        /// The start button text based on the sample type
        /// </summary>
        public string StartButtonText
        {
            get => _startButtonText;
            set => SetProperty(ref _startButtonText, value);
        }

        /// <summary>
        /// Any error text to display besides the entry boxes
        /// </summary>
        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        /// <summary>
        /// The items to binding to the dropdown for the country code selector
        /// </summary>
        public IList<ListDisplayTemplate<CountryCodeInfo>> CountryCodeList
        {
            get => _countryCodeList;
            set => SetProperty(ref _countryCodeList, value);
        }

        /// <summary>
        /// The manual phone number entered by the user.
        /// Note that this value can change by the user using the country code dropdown,
        /// this if using it use the <see cref="InternationalPhoneNumber"/>
        /// </summary>
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                // Every assignment notifies the dependent properties and pushes both number forms
                // to the controller. This setter needs InterviewController to be non-null;
                // OnAppearing's CAPI branch and LoadNextSampleItem both assign through it.
                var localNum = value;
                SetProperty(ref _phoneNumber, localNum);
                NotifyWatchers(nameof(CanStart));
                NotifyWatchers(nameof(MaskedPhoneNumber));
                NotifyWatchers(nameof(InternationalPhoneNumber));

                InterviewController.PhoneNumber = _phoneNumber;
                // Read after the field is set, so the controller receives the international form
                // recomputed from the new number and the current country selection.
                InterviewController.PhoneNumberInternational = InternationalPhoneNumber;
            }
        }

        public string MaskedPhoneNumber
        {
            get
            {
                // Masks everything but the first four characters (including a leading '+') and the
                // last two digits. For "+27 82 123 4567", 12 non-space characters give max(4,
                // 12-6) = 6 stars, and the result is "+27 8 ****** 67". Text the regex cannot
                // match, such as "+000", comes back unmasked.
                string num = InternationalPhoneNumber;
                string stars = new string('*', Math.Max(4, num.Count(x => x != ' ') - 6));
                // The final Replace collapses the double space that appears when the first group
                // already ends in a space.
                return Regex.Replace(num, @"(\+?[\d\s]{4})(.*?)(\d{2})$", "$1 " + stars + " $3").Replace("  "," ");
            }
        }
        
        /// <summary>
        /// The number, including international calling code, to use
        /// </summary>
        public string InternationalPhoneNumber
        {
            get
            {
                // Empty is returned before any formatting, so MaskedPhoneNumber and the clipboard
                // command work on "" rather than on a lone "+".
                if (string.IsNullOrEmpty(PhoneNumber))
                {
                    return "";
                }

                // Forces exactly one leading '+': "27821234567" and "+27821234567" both become
                // "+27821234567".
                var number = "+" + (GetPhoneNumberManualEntry() ?? "").Trim('+');
                // A non-negative SelectedCountryCode must be a valid index into CountryCodeList,
                // since the list is indexed here without a bounds check.
                CountryCodeInfo countryInfo = SelectedCountryCode < 0 ? null : CountryCodeList[SelectedCountryCode].Item;
                
                // The default pattern lets the first group take as many digits as possible while
                // leaving 2+3+4 for the rest. For "+27821234567" (11 digits) that gives "+27 82
                // 123 4567". With fewer than 10 digits nothing matches and the number is returned
                // unspaced, for example "+000".
                string pattern = @"(\+?\d+)(\d{2})(\d{3})(\d{4,6})$";
                //If it already starts with the country calling code, we don't want to group it together into the "country code" group
                if (countryInfo?.CountryCode != null && 
                    Regex.IsMatch(number, @"^(\+?" + Regex.Escape(countryInfo.CountryCode) + ")"))
                {
                    // Pins the first group to the selected calling code so it cannot take extra
                    // digits. With code "1" and "+12025550123", the default pattern would give
                    // "+12 02 555 0123", but this one gives "+1 20 255 50123".
                    pattern = @"(\+?" + Regex.Escape(countryInfo.CountryCode) + @")(\d{2})(\d{3})(\d{4,6})$";
                }
                return Regex.Replace(number, pattern, "$1 $2 $3 $4");
            }
        }

        /// <summary>
        /// The unique code to use
        /// </summary>
        public string UniqueCode
        {
            get => _uniqueCode;
            set
            {
                SetProperty(ref _uniqueCode, value);
                NotifyWatchers(nameof(CanStart));
            }
        }

        /// <summary>
        /// Either a number or a code is enough. The CAPI branch in OnAppearing sets the number to
        /// "000" so that this is true without any input.
        /// </summary>
        public bool CanStart => !string.IsNullOrEmpty(PhoneNumber) || !string.IsNullOrEmpty(UniqueCode);


        /// <summary>
        /// The index being used in the <see cref="CountryCodeList"/>, in order to get the
        /// correct phone number from <see cref="InternationalPhoneNumber"/>
        /// </summary>
        public int SelectedCountryCode
        {
            get => _selectedCountryCode;
            set => SetProperty(ref _selectedCountryCode, value);
        }

        #endregion Display Bindings

        /// <summary>
        /// Only public constructor available, used by IOC
        /// </summary>
        /// <param name="info"></param>
        /// <param name="msgService"></param>
        /// <param name="enumeratorService"></param>
        /// <param name="networkService"></param>
        /// <param name="surveySyncController"></param>
        /// <param name="deviceService"></param>
        /// <param name="audioRecordingPermissions"></param>
        /// <param name="locationService"></param>
        /// <param name="sampleService"></param>
        /// <param name="appService"></param>
        /// <param name="interviewProcess"></param>
        /// <param name="surveyEventLogger"></param>
        /// <param name="surveyCacher"></param>
        public InterviewHomeViewModel(Info info, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService,
            SurveySyncController surveySyncController, IDeviceService deviceService, IAccessibilityServicePermissions audioRecordingPermissions,
            ILocationService locationService, SampleService sampleService, InterviewerAppService appService, InterviewProcess interviewProcess, SurveyEventLogger surveyEventLogger,
            SurveyCacher surveyCacher)
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            // Every dependency is required; a null fails construction immediately instead of
            // surfacing later inside an async handler.
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _appService = appService ?? throw new ArgumentNullException(nameof(appService));
            _interviewProcess = interviewProcess ?? throw new ArgumentNullException(nameof(interviewProcess));
            _surveyEventLogger = surveyEventLogger ?? throw new ArgumentNullException(nameof(surveyEventLogger));
            _locationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
            _sampleService = sampleService ?? throw new ArgumentNullException(nameof(sampleService));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
        }

        /// <inheritdoc/>
        public override void OnLoad(PageBase page)
        {
            base.OnLoad(page);

            if (InterviewController != null)
            {
                // Restarts phone-call status tracking off the UI thread so page loading is not
                // blocked by the device query.
                ThreadHelper.RunOffUiThread(async () => { await InterviewController?.RestartPhoneCallStatusTrackingAsync(); });
            }

            // IsBusy stays true while the country list loads, so StartActionAsync refuses to run
            // until the finally below clears it.
            IsBusy = true;
            Task.Run(async () =>
            {
                try
                {
                    var allCountryCodes = await _appService.GetCountryCodesAsync();
                    if (allCountryCodes != null)
                    {
                        // Uses the controller's stored country short name to preselect an entry.
                        // LoadSurveyAsync writes the lowercased short name back, so the next load
                        // preselects the same country.
                        var selectCountryShortName = InterviewController?.CountryCode;
                        // Returns a tuple: Item1 is the sorted display list and Item2 is the index
                        // to select in it.
                        var sortedSelect = allCountryCodes.SortAndGetSelectedIndex(selectCountryShortName);
                        if (sortedSelect.Item1 != null && sortedSelect.Item1.Count > 0)
                        {
                            // Both bound properties are set on the UI thread and in this order, so
                            // the index is assigned only after the list it refers to exists.
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                CountryCodeList = sortedSelect.Item1;
                                SelectedCountryCode = sortedSelect.Item2;
                            });
                        }
                    }
                }
                finally
                {
                    // Runs even if fetching the codes throws, so the start button is not left
                    // blocked.
                    IsBusy = false;
                }
            });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            //Make sure the Action buttons are hidden
            InterviewController?.HideActionView();
            // Called on every appearance, so returning from an interview puts the page back into
            // its pre-interview layout.
            InterviewController?.ShowFooter();

            // Clears stored logs before the new phone status is added, so each visit starts a
            // fresh event log that begins with the current call status.
            _surveyEventLogger.ClearStoredLogs();

            ThreadHelper.RunOffUiThread(async () =>
            {
                var phoneStatus = await _deviceService.GetPhoneCallStatusAsync();
                _surveyEventLogger.AddEvent(phoneStatus);
                // Assumes the controller is still attached when the background query finishes; the
                // status list itself is optional through ?..
                InterviewController.PhoneCallStatus?.Add(phoneStatus);
            });

            TaskType = InterviewController?.SurveyContext?.Poll?.TaskType;
            // Reset first so flags from a previous visit never carry over. They are copied from
            // the controller only when the cached poll is CATI and the controller has a value.
            DialerSampleType = DialerSampleType.None;

            if (InterviewController?.SurveyContext?.Poll?.Id is not null && _surveyCacher.GetPoll(InterviewController.SurveyContext.Poll.Id).IsCati())
            {
                if (InterviewController?.DialerSampleType is not null)
                {
                    DialerSampleType = InterviewController.DialerSampleType;
                }
            }

            if (InterviewController?.SurveyContext?.IsCati() is true)
            {
                // Flag combinations select the texts. With GeoPollSample alone, the prompt is
                // empty, the info is the phone-dialer text and the button reads "Start", and a
                // sample is popped below. With ExternalDialer the prompt asks for a unique code
                // and the button reads "Verify Code & Start".
                var ExternalDialer = DialerSampleType.HasFlag(DialerSampleType.ExternalDialer);
                var GeoPollSample = DialerSampleType.HasFlag(DialerSampleType.GeoPollSample);
                var NumberGenerator = DialerSampleType.HasFlag(DialerSampleType.NumberGenerator);
                var UniqueCode = DialerSampleType.HasFlag(DialerSampleType.UniqueCode);

                // A sample-only setup shows no input prompt, because the number comes from the
                // queue rather than from the user.
                if (GeoPollSample && !NumberGenerator && !UniqueCode)
                {
                    PromptText = "";
                }
                else if (ExternalDialer)
                {
                    PromptText = Translate.GetTranslation("survey.sample_prompt_unique_code", "Unique Code:", performSubTranslation: true);
                }
                else
                {
                    PromptText = Translate.GetTranslation("survey.sample_prompt_phone_number", "Phone number:", performSubTranslation: true);
                }

                if (ExternalDialer)
                {
                    StartInfoText = Translate.GetTranslation("survey.sample_start_info_unique_code", "Pressing ‘Start’ will start the interview so please make sure that you have:\n1)\t Input the code above and then,\n2)\t Dialed the number on the other system / application\n3)\t Press 'Start'");
                    StartButtonText = Translate.GetTranslation("survey.sample_start_button_start_code_verification", "Verify Code & Start", performSubTranslation: true);
                }
                else if (NumberGenerator)
                {
                    StartInfoText = Translate.GetTranslation("survey.sample_start_info_extenal_dialer", "(Pressing ‘Start’ will start the interview so please make sure that you have dialed the number  on the other system/application before pressing ‘Start’)");
                    if (GeoPollSample)
                    {
                        StartButtonText = Translate.GetTranslation("survey.start", "Start", performSubTranslation: true);
                    }
                    else
                    {
                        StartButtonText = Translate.GetTranslation("survey.sample_start_button_verity_and_call", "Verify # and Start", performSubTranslation: true);
                    }
                }
                else
                {
                    // UniqueCode here is the local flag, which shadows the property. When set, the
                    // info text also points to the copy icon.
                    StartInfoText = UniqueCode ? Translate.GetTranslation("survey.sample_start_info_other_dialer", "(Pressing 'Start' will call the number using your phone's dialer. Copy the phone number using the icon above)") :
                        Translate.GetTranslation("survey.sample_start_info", "(Pressing 'Start' will call the number using your phone's dialer)");

                    if (GeoPollSample)
                    {
                        StartButtonText = Translate.GetTranslation("survey.start", "Start", performSubTranslation: true);
                    }
                    else
                    {
                        StartButtonText = Translate.GetTranslation("survey.sample_start_button_verity_and_call", "Verify # and Start", performSubTranslation: true);
                    }
                }

                if (GeoPollSample)
                {
                    // IsBusy is set before the pop is scheduled, so Start cannot run with an empty
                    // number. LoadNextSampleItem clears it in its finally.
                    IsBusy = true;
                    ThreadHelper.RunOffUiThread(async () => await LoadNextSampleItem());
                }
            }
            else if (InterviewController?.SurveyContext?.IsCapi() is true)
            {
                // CAPI needs no dialing; a placeholder number makes CanStart true and flows
                // through the PhoneNumber setter to the controller.
                PhoneNumber = "000";
                PromptText = Translate.GetTranslation("survey.sample_prompt_capi", "Ready to start a new interview?", performSubTranslation: true);
                StartButtonText = Translate.GetTranslation("survey.start", "Start", performSubTranslation: true);
                StartInfoText = Translate.GetTranslation("survey.sample_start_info_capi", "(Pressing 'Start' will start the interview)");
            }
            else
            {
                // Neither CATI nor CAPI could be determined from the context; the same error text
                // goes to both the prompt and the error binding.
                StartInfoText = null;
                PromptText = ErrorText = Translate.GetTranslation("survey.start_error_prompt", "Something went wrong loading the survey, please go back to the Tasks home screen and try again.", performSubTranslation: true);
            }

            // Marshalled to the UI thread because GetAppPermissionsAsync returns false without
            // asking when called from any other thread.
            ThreadHelper.RunOnUiThread(async () => { await GetAppPermissionsAsync(); });
        }

        /// <summary>
        /// Gets the phone number from the manual entry combining it with the country code
        /// </summary>
        /// <returns></returns>
        private string GetPhoneNumberManualEntry()
        {
            // Mirrors the lookup in InternationalPhoneNumber. With a selected country,
            // BuildPhoneNumber combines the raw entry with that country's data; otherwise the raw
            // entry is returned as typed.
            CountryCodeInfo countryInfo = SelectedCountryCode < 0 ? null : CountryCodeList[SelectedCountryCode].Item;

            if (countryInfo is not null)
            {
                return PhoneNumber.BuildPhoneNumber(countryInfo);
            }

            return PhoneNumber;
        }


        /// <summary>
        /// Pops a <see cref="QuaviVioSampleItem"/> off the sample queue, updated the UI as needed
        /// </summary>
        /// <returns></returns>
        private async Task LoadNextSampleItem()
        {
            try
            {
                try
                {
                    // Nothing is popped unless the GeoPollSample flag is set and ManualEntry is
                    // not, because in all other modes the number is typed in. SampleItem is
                    // cleared so a stale sample is not attached later.
                    if (!DialerSampleType.HasFlag(DialerSampleType.GeoPollSample) || DialerSampleType.HasFlag(DialerSampleType.ManualEntry))
                    {
                        Log.Info("Quick exit [LoadNextSampleItem] No need to load next when not GeoPollSample or ManualInput is enables..");
                        SampleItem = null;
                        return;
                    }
                    // Takes the next item for this poll from the sample queue, with the wait
                    // bounded by TimeoutAfter(15). A timeout or any other failure lands in the
                    // catch below.
                    var sample = await _sampleService.PopFromGeoPollSampleAsync(InterviewController.SurveyContext.Poll.Id).TimeoutAfter(15);

                    ThreadHelper.RunOnUiThread(() =>
                    {
                        if (sample != null)
                        {
                            // Normalizes to a single leading '+': " 27821234567 " becomes
                            // "+27821234567". Going through the setter also updates the controller
                            // and CanStart.
                            PhoneNumber = "+" + sample.MobileNumber.Trim().Trim('+');
                            SampleItem = sample;
                        }
                        else
                        {
                            // A null pop means there was no sample to use; the error shows,
                            // SampleItem is cleared, and the number from the previous sample, if
                            // any, is left in place.
                            ErrorText = Translate.GetTranslation("survey.start_error_prompt", "Something went wrong loading the survey, please go back to the Tasks home screen and try again.", performSubTranslation: true);
                            SampleItem = null;
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Error("Error on sample fetch.", ex);
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        PromptText = ErrorText = Translate.GetTranslation("survey.start_error_prompt", "Something went wrong loading the survey, please go back to the Tasks home screen and try again.", performSubTranslation: true);
                    });
                }
            }
            finally
            {
                // Runs after the UI update has been scheduled but possibly before it runs, so
                // IsBusy can be false briefly before PhoneNumber is filled.
                IsBusy = false;
            }
        }


        /// <summary>
        /// Copy the phone number to the clepboard
        /// </summary>
        /// <returns></returns>
        private async Task CopyPhoneNumberToClipboard()
        {
            var contentsOfClipboard = await _deviceService.ClipboardGetTextAsync();

            // Writes and shows the popup only when the clipboard does not already hold this exact
            // number, so repeated taps do not stack popups.
            if (contentsOfClipboard == null || contentsOfClipboard != InternationalPhoneNumber)
            {
                await _deviceService.ClipboardSetTextAsync(InternationalPhoneNumber);

                var translationCopied = Translate.GetTranslation("common.coppied_to_clipboard", "'#TEXT#' coppied to clipboard", new Dictionary<string, string>()
                {
                    {"TEXT", InternationalPhoneNumber }
                }, performSubTranslation: true);

                _deviceService.DevicePopup(translationCopied, PopUpTime.Short);
            }
        }

        private async Task StartActionAsync()
        {
            Log.Info("InterviewHomeViewModel.StartActionAsync");

            // The guard rejects taps while country codes load, a sample is popped, or an earlier
            // start is still running.
            if (IsBusy)
            {
                Log.Error("Cannot start a survey because IsBusy is true");
                return;
            }

            var surveyContext = InterviewController?.SurveyContext;
            if (surveyContext is null)
            {
                Log.Critical("InterviewHomeViewModel.StartActionAsync called with no InterviewController.SurveyContext");
                Alerts.ShowUnexpectedError(Page);
                return;
            }

            // Stops on a failed permission check. The request shown inside that call does not
            // retry the start, so the user must press Start again.
            if (!await GetAppPermissionsAsync())
            {
                return;
            }

            // Surveys without location go straight to loading. IsBusy is cleared here only on
            // failure; on success it stays set by LoadSurveyAsync's own paths.
            if (!surveyContext.UsesLocationServices())
            {
                try
                {
                    IsBusy = true;
                    await LoadSurveyAsync();
                }
                catch (Exception e)
                {
                    IsBusy = false;
                    throw e;
                }
            }
            else
            {

                // showWaiting is shared by the local functions below. The location caller clears
                // it so that the delayed dialog is skipped if a fix arrives first.
                bool showWaiting = IsBusy = true;

                CancellationTokenSource cts = new CancellationTokenSource();

                // Both the confirm and the dismiss callbacks cancel the token, which ends the wait
                // in WaitForLocationAsync. The IsCancellationRequested check stops a repeat
                // Cancel.
                void ShowWaiting()
                {
                    Alerts.ShowConfirmInfoDialog(Page, "",
                        Translate.GetTranslation("survey.gps_waiting", "Waiting for geolocation...", performSubTranslation: true),
                        QuickTranslate.DialogCancel,
                        () =>
                        {
                            if (!cts.IsCancellationRequested)
                            {
                                cts.Cancel();
                            }
                        },
                        () =>
                        {
                            if (!cts.IsCancellationRequested)
                            {
                                cts.Cancel();
                            }
                        },
                        true);
                }

                async void WaitForGpsAsync()
                {
                    // A 100 ms delay avoids flashing the waiting dialog when a cached location
                    // comes back almost at once.
                    await Task.Delay(100);

                    if (showWaiting)
                    {
                        ThreadHelper.RunOnUiThread(ShowWaiting);
                    }
                }


                ThreadHelper.RunOffUiThread(WaitForGpsAsync);


                async void GetLocationAsyncCaller()
                {
                    try
                    {
                        LocationResponse response = await GetLocationAsync(cts);
                        showWaiting = false;
                        // Hides the waiting dialog if it was shown, before any result handling
                        // that may show another alert.
                        Page.HideAlert();

                        // NoData, which includes a wait cancelled from the dialog, is shown as
                        // inline error text rather than a dialog, and the page is freed for
                        // another attempt.
                        if (response.Error == LocationError.NoData)
                        {
                            IsBusy = false;
                            ErrorText = Translate.GetTranslation("dialog.error_gps_nodata", InterviewHomeViewDefaultStrings.DIALOG_ErrorGpsNoData, performSubTranslation: true);
                        }
                        else
                        {
                            // Every other outcome, success included, is handled on the UI thread
                            // because ProcessLocationResponseAsync shows dialogs and may load the
                            // survey.
                            ThreadHelper.RunOnUiThread(async () => await ProcessLocationResponseAsync(response));
                        }
                    }
                    catch(Exception e)
                    {
                        IsBusy = false;
                        showWaiting = false;
                        Log.Error("Exception while getting new loation", e);
                    }
                    finally
                    {
                        // Cancels to stop any pending location request or message handler, then
                        // disposes the source. This is the last use of cts on every path through
                        // this caller.
                        cts.Cancel();
                        cts.Dispose();
                    }
                }

                try
                {
                    // The location work runs off the UI thread, and its exceptions are caught
                    // inside GetLocationAsyncCaller itself. This catch only sees failures of the
                    // scheduling call.
                    ThreadHelper.RunOffUiThread(GetLocationAsyncCaller);
                }
                catch (Exception e)
                {
                    IsBusy = false;
                    throw e;
                }

            }
        }

        private async Task<bool> GetAppPermissionsAsync()
        {
            if (!ThreadHelper.OnUiThread)
            {
                Log.Error("GetAppPermissionsAsync() needs to be run on the UI thread");
                return false;
            }

            //Request Location Permission
            var hasPermissions = await Alerts.CheckPermissionsAsync(Page, _deviceService, _audioRecordingPermissions);
            if (!hasPermissions) //Only request if not accepted
            {
                await Alerts.RequestPermissionsShortAsync(Page, _deviceService, _audioRecordingPermissions);
            }
            return hasPermissions;


        }

        /// <summary>
        /// Gets the location
        /// </summary>
        /// <returns></returns>
        private async Task<LocationResponse> GetLocationAsync(CancellationTokenSource cts = null)
        {
            // Checks run in this order: location disabled gives NotSetup, a service that cannot be
            // started gives ServiceDisabled, and only then does the method wait for a fix.
            if (!_locationService.IsLocationEnabled)
            {
                return new LocationResponse()
                {
                    Error = LocationError.NotSetup
                };
            }

            //If the location service isn't running, start it
            if (!_locationService.IsServiceRunning)
            {
                if (!await _locationService.StartServiceAsync())
                {
                    return new LocationResponse()
                    {
                        Error = LocationError.ServiceDisabled
                    };
                }
            }

            return await WaitForLocationAsync(cts);
        }

        /// <summary>
        /// Wait for the location from the service
        /// </summary>
        /// <returns></returns>
        private async Task<LocationResponse> WaitForLocationAsync(CancellationTokenSource cts = null)
        {
            // A recent event, looked up with a 15-second span, is used at once without subscribing
            // or starting a new request.
            var mostRecent = await _locationService.GetLastLocationEventAsync(TimeSpan.FromSeconds(15)); //See if there's a valid one first.
            if (mostRecent != null)
            {
                return mostRecent.ToLocationResponse();
            }

            var taskSource = new TaskCompletionSource<LocationResponse>();
            //Otherwise, let's wait for one.
            object key = new object(); //Unique key for this subscription
            // Two sources race for the result: a LocationMessage broadcast and the direct request
            // below. A fresh object key lets Unsubscribe remove only this subscription.
            _msgService.Subscribe<LocationMessage>(key, (msgService, locMsg) =>
            {
                // The handler acts only when cts exists and has not been cancelled. With a null
                // cts, the comparison null == true is false, so messages are ignored and only the
                // direct request can supply the result.
                if (!cts?.IsCancellationRequested == true)
                {
                    // Cancelling before setting the result makes the direct-request paths see the
                    // cancellation and leave the task alone.
                    cts?.Cancel();

                    if (taskSource != null && locMsg != null)
                    {
                        taskSource.SetResult(locMsg.ToLocationResponse());
                    }
                }
            });
            try
            {
                var responses = await _locationService.GetLocationAsync(cancellationToken: cts?.Token);

                // Uses the direct result only if neither a message nor the user has cancelled
                // first.
                if (cts?.IsCancellationRequested != true)
                {
                    cts?.Cancel();
                    taskSource.SetResult(responses);
                }
            }
            catch (TaskCanceledException)
            {
                if (cts?.IsCancellationRequested != true)
                {
                    cts?.Cancel();
                }
                // A cancelled request maps to NoData, unless a location message has already set
                // the result.
                var locationResponse = new LocationResponse()
                {
                    Error = LocationError.NoData
                };
                // TrySetResult leaves a result already set by the message handler intact;
                // otherwise the caller receives NoData.
                taskSource.TrySetResult(locationResponse);
            }
            catch (Exception)
            {
                if (cts?.IsCancellationRequested != true)
                {
                    cts?.Cancel();
                }
                // Any non-cancellation failure of the request is reported to the caller as
                // TimedOut.
                var locationResponse = new LocationResponse()
                {
                    Error = LocationError.TimedOut
                };
                taskSource.TrySetResult(locationResponse);
            }
            finally
            {
                // Always unsubscribes, so no later broadcast can reach this handler once the
                // method leaves the try.
                _msgService.Unsubscribe<LocationMessage>(key);
            }

            // On each path through the try/catch a result is set before this await: by the message
            // handler, by the direct request, or by one of the catch blocks.
            return await taskSource.Task;
        }

        private async Task ProcessLocationResponseAsync(LocationResponse resp)
        {
            if (resp == null)
            {
                Log.Error("ProcessLocationResponseAsync run with no resp object");
                Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, Translate.GetTranslation("dialog.error_gps_unexpected", InterviewHomeViewDefaultStrings.DIALOG_ErrorGpsUnexpected, performSubTranslation: true), QuickTranslate.DialogClose);
                IsBusy = false;
                return;
            }

            switch (resp.Error)
            {
                // Only Success continues to the survey, and IsBusy is left for LoadSurveyAsync's
                // outcome. Every other case clears IsBusy so the user can try again.
                case LocationError.Success:
                    await LoadSurveyAsync();
                    Page?.HideAlert();
                    break;
                case LocationError.NoSupport:
                    Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, Translate.GetTranslation("dialog.error_gps_unsupported", InterviewHomeViewDefaultStrings.Dialog_ErrorGpsUnsupported, performSubTranslation: true), QuickTranslate.DialogClose);
                    IsBusy = false;
                    break;
                case LocationError.NotSetup:
                    // NotSetup comes from GetLocationAsync when location is disabled, and it asks
                    // the user to turn the location service on instead of showing an error.
                    Alerts.RequestLocationServiceStart(Page, _locationService);
                    IsBusy = false;
                    break;
                case LocationError.NoPermissions:
                    await Alerts.RequestPermissionsShortAsync(Page, _deviceService, _audioRecordingPermissions);
                    IsBusy = false;
                    break;
                case LocationError.ServiceDisabled:
                    Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, Translate.GetTranslation("dialog.error_gps_off", InterviewHomeViewDefaultStrings.DIALOG_ErrorGpsOff, performSubTranslation: true), QuickTranslate.DialogClose);
                    IsBusy = false;
                    break;
                case LocationError.TimedOut:
                    Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, Translate.GetTranslation("dialog.error_gps_timeout", InterviewHomeViewDefaultStrings.Dialog_ErrorGpsTimeout, performSubTranslation: true), QuickTranslate.DialogClose);
                    IsBusy = false;
                    break;
                case LocationError.NoService:
                case LocationError.Unknown:
                    Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, Translate.GetTranslation("dialog.error_gps_unexpected", InterviewHomeViewDefaultStrings.DIALOG_ErrorGpsUnexpected, performSubTranslation: true), QuickTranslate.DialogClose);
                    IsBusy = false;
                    break;
                default:
                    Log.Error($"In {nameof(InterviewHomeViewModel)}: Unknown {nameof(LocationError)} {resp.Error}");
                    Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, Translate.GetTranslation("dialog.error_gps_unexpected", InterviewHomeViewDefaultStrings.DIALOG_ErrorGpsUnexpected, performSubTranslation: true), QuickTranslate.DialogClose);
                    IsBusy = false;
                    break;
            }
        }

        private async Task LoadSurveyAsync()
        {
            var surveyContext = InterviewController?.SurveyContext;

            // Re-reads the poll from the cache by id. The CATI branch below reads poll?.TaskType;
            // the default branch's log reads poll.PollId without a null check.
            var poll = _surveyCacher.GetPoll(surveyContext.Poll.Id);

            // Store other survey parameters
            string countryCode = null;
            string phoneNumber = null;
            switch (poll?.TaskType)
            {
                case "CATI":
                    // The bounds check covers both a negative index and a list that is missing or
                    // shorter than the index.
                    if (SelectedCountryCode >= 0 && SelectedCountryCode < (CountryCodeList?.Count ?? 0))
                    {
                        countryCode = CountryCodeList[SelectedCountryCode].Item.ShortName;
                        countryCode = countryCode?.ToLower();
                        // Stored lowercased on the controller; OnLoad uses it to preselect the
                        // same country next time.
                        InterviewController.CountryCode = countryCode;
                    }

                    var ExternalDialer = DialerSampleType.HasFlag(DialerSampleType.ExternalDialer);
                    var GeoPollSample = DialerSampleType.HasFlag(DialerSampleType.GeoPollSample);
                    // Only one source is used, in priority order: a manual entry with the country
                    // applied, then the unique code (for an external dialer), then the sample
                    // number without '+' or spaces. Without any of these flags the number stays
                    // null.
                    if (DialerSampleType.HasFlag(DialerSampleType.ManualEntry))
                    {
                        phoneNumber = GetPhoneNumberManualEntry();
                    }
                    else if (ExternalDialer)
                    {
                        phoneNumber = UniqueCode;
                    }
                    else if (GeoPollSample)
                    {
                        phoneNumber = PhoneNumber.Trim('+', ' ');
                    }

                    break;
                case "CAPI":
                    break;
                default:
                    Log.Error($"Unexpected TaskType in the poll: {poll?.TaskType} in poll {poll.PollId}");
                    break;
            }

            // Cleared before CollectDataAsync. The sample write below uses ?., so it is skipped if
            // the state is still null afterwards.
            surveyContext.UserPollState = null;
            var response = await _interviewProcess.CollectDataAsync(surveyContext, poll, countryCode, phoneNumber);

            // An ineligible respondent marks the sample as SurveyNotTransferred and immediately
            // pops the next sample; LoadNextSampleItem exits early when sample mode is off.
            if (response.IsSuccess() && !response.IsEligible)
            {
                IsBusy = false;
                _interviewProcess.ShowIneligibilityDialog(Page, response, DialerSampleType);
                await _sampleService.UpdateSampleStateAsync(poll.PollId, phoneNumber, SampleStatus.SurveyNotTransferred);
                await LoadNextSampleItem();
            }
            else
            {
                if (response.TaskType == "CATI") // Process the response to continue or cancel the process
                {
                    // SkipNumberDialer in the app config short-circuits MakeCallAsync, so no call
                    // is attempted and the start counts as verified.
                    bool callVerified = CatiApp.Config.SkipNumberDialer || await _interviewProcess.MakeCallAsync(response, DialerSampleType);
                    if (!callVerified)
                    {
                        // A failed call does not stop the flow: the number goes to the clipboard,
                        // the error is shown, and the survey message is still sent below.
                        var numberToCopy = InternationalPhoneNumber ?? response.PhoneNumberWithCountryCode; //Fallback to the original number if needed
                        await _deviceService.ClipboardSetTextAsync(numberToCopy);
                        Log.Error("Unable to make phone call");
                        Alerts.ShowUnexpectedError(Page, Translate.GetTranslation("survey.error_copied_phone_number", "Unable to make phone call. The phone number has been coppied to the clipboard.", performSubTranslation: true));
                    }

                    if (DialerSampleType.HasFlag(DialerSampleType.GeoPollSample) && SampleItem is not null)
                    {
                        var pollStateClientData = JsonSerializer.SerializeToString(SampleItem);
                        // The serialized sample is stored under the next free key based on
                        // "Sample" in the poll state's client data and is also attached to the
                        // response.
                        surveyContext.UserPollState?.ClientData.Add(surveyContext.UserPollState?.ClientData.GetNextAvailableKey("Sample"), pollStateClientData);
                        response.Sample = pollStateClientData;
                    }
                }

                // Sent as the flag enum's ToString text, so combined flags arrive as one
                // comma-separated name list.
                response.ExtraData["DialerSampleType"] = DialerSampleType.ToString();
                _msgService.Send(new CatiSurveyMessage(CatiSurveyAction.StartSurvey, response));

                //Refresh the quota data off the UI thread
                ThreadHelper.RunOffUiThread(() =>
                {
                    // Quota data is reloaded in the background after the start message is sent, so
                    // the survey start does not wait for it.
                    _surveyCacher.LoadQuotaData(surveyContext.Poll?.Id.ToString());
                });
            }
        }
    }
}
