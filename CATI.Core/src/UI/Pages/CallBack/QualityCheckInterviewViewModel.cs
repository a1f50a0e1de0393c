/*
 * Shows the dialing details for one quality-check interview, lets the user place the call, then
 * moves on to the review. The caller must set Survey, Surveys, Polls, Poll and CallBackPolls
 * before the page appears. OnAppearing copies the dialer type and value from Survey, and
 * SetDialerDisplay then picks the labels, underlines and prompt for that type. The dial command
 * hands CallValue to the interview process and copies it to the clipboard if the call fails. Back
 * and Start Review each build the next view through the view factory and pass the same lists
 * forward, so the selection is kept.
 */
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
  public class QualityCheckInterviewViewModel : CatiBodyViewModelBase
  {
    private readonly IViewFactory _viewFactory;
    private readonly IDeviceService _deviceService;
    private readonly InterviewProcess _interviewProcess;

    public ICommand DialerClickedCommand { get; }
    public ICommand StartReviewCommand { get; }

    public IList<PollViewModel> CallBackPolls { get; set; }
    public IList<QualityCheckPollInfo> Polls { get; set; }

    private QualityCheckPollInfo _poll;
    public QualityCheckPollInfo Poll
    {
      get => _poll;
      set => SetProperty(ref _poll, value);
    }

    public IList<QualityCheckData> Surveys { get; set; }
    public QualityCheckData Survey { get; set; }

    /// <summary>
    /// These pass-through properties read Survey directly, so reading them while Survey is null
    /// throws a NullReferenceException.
    /// </summary>
    public string UserPollStateId => Survey.UserPollStateId;
    public string Operator => Survey.EnumeratorName;

    private string _callType;
    public string CallType
    {
      get => _callType;
      set => SetProperty(ref _callType, value);
    }

    private string _callValue;
    public string CallValue
    {
      get => _callValue;
      set => SetProperty(ref _callValue, value);
    }

    private string _prompt;
    public string Prompt
    {
      get => _prompt;
      set => SetProperty(ref _prompt, value);
    }

    private TextDecorations _userPollStateDecorations;
    public TextDecorations UserPollStateDecorations
    {
      get => _userPollStateDecorations;
      set => SetProperty(ref _userPollStateDecorations, value);
    }

    private TextDecorations _phoneDecorations;
    public TextDecorations PhoneDecorations
    {
      get => _phoneDecorations;
      set => SetProperty(ref _phoneDecorations, value);
    }

    private bool _showNumber;
    public bool ShowNumer
    {
      get => _showNumber;
      set => SetProperty(ref _showNumber, value);
    }

    public DateTime CallbackDateTimeLocal => Survey.CallDateTimeLocal;

    private DialerSampleType _dialerSampleType;

    public DialerSampleType DialerSampleType
    {
      get => _dialerSampleType;
      set
      {
        // DialerType and SampleType are derived from DialerSampleType and have no backing fields.
        // Their change notifications are raised here, and only when SetProperty reports that the
        // value changed.
        if (!SetProperty(ref _dialerSampleType, value))
          return;

        NotifyWatchers(nameof(DialerType));
        NotifyWatchers(nameof(SampleType));
      }
    }

    public string DialerType => DialerSampleType.GetDialerType();
    public string SampleType => DialerSampleType.GetSampleType();

    public QualityCheckInterviewViewModel(
      Info info,
      IMessagingService msgService,
      EnumeratorService enumeratorService,
      NetworkService networkService,
      SurveySyncController surveySyncController,
      IViewFactory viewFactory,
      IDeviceService deviceService,
      InterviewProcess interviewProcess)
      : base(info, msgService, enumeratorService,
        networkService, surveySyncController)
    {
      // All three dependencies are required. A null one fails at construction rather than later,
      // when a command runs.
      _viewFactory = viewFactory
        ?? throw new ArgumentNullException(nameof(viewFactory));

      _deviceService = deviceService 
        ?? throw new ArgumentNullException(nameof(deviceService));

      _interviewProcess = interviewProcess
        ?? throw new ArgumentNullException(nameof(interviewProcess));

      // The async lambda means Execute returns before the dial finishes, and IsBusy covers the
      // time in between.
      DialerClickedCommand = new Command(async () =>
        await DialerClickedActionAsync());

      StartReviewCommand = new Command(StartReviewAction);
    }

    public override void OnAppearing()
    {
      base.OnAppearing();

      // DialerSampleType must be assigned before SetDialerDisplay, because its switch reads it.
      // For a dialer type the switch does not list, CallValue keeps this raw value and the other
      // display fields keep whatever they held before.
      DialerSampleType = Survey.DialerType;
      CallValue = Survey.DialerValue;

      SetDialerDisplay();
    }

    public override bool OnBackButton()
    {
      // Going back rebuilds the performed-interviews page with the poll lists and all surveys but
      // not the single Survey, so that page opens at the poll level.
      var view = _viewFactory
        .GetView<QualityCheckInterviewsPerformedViewModel>(vm =>
          {
            vm.CallBackPolls = CallBackPolls;
            vm.Polls = Polls;
            vm.Poll = Poll;
            vm.AllSurveys = Surveys;
          });

      PageController.LoadBody(view);

      return true;
    }

    private void SetDialerDisplay()
    {
      var displayValue = Survey.DialerValue;
      // A null DialerValue skips the prefix and stays null, while a value without a leading "+"
      // gets one, e.g. "15551234" becomes "+15551234". Unique codes use the raw value instead.
      if (!(displayValue?.StartsWith("+") ?? true))
      {
        displayValue = $"+{displayValue}";
      }

      // Every listed case sets all six display fields, so each case fully replaces what a previous
      // call showed.
      switch (DialerSampleType)
      {
        // For the user phone types the number is hidden and the user poll state id is underlined
        // as the element to press.
        case DialerSampleType.GpUserPhone:
        case DialerSampleType.GpUserBackupPhone:
          ShowNumer = false;
          CallType = Translate.GetTranslation("survey.start_phone_manual", "Phone number:");
          CallValue = displayValue;
          PhoneDecorations = TextDecorations.None;
          UserPollStateDecorations = TextDecorations.Underline;
          Prompt = Translate.GetTranslation("callback.quality_check_dial_gpsample",
            "Press the user Id to place the call and then press the \"Start Review\" button below.");
          break;
        // For these types the number is shown and underlined so it can be copied into another
        // dialer.
        case DialerSampleType.BrcPhone:
        case DialerSampleType.GpUserCell:
          ShowNumer = true;
          CallType = Translate.GetTranslation("survey.start_phone_manual", "Phone number:");
          CallValue = displayValue;
          PhoneDecorations = TextDecorations.Underline;
          UserPollStateDecorations = TextDecorations.None;
          Prompt = Translate.GetTranslation("callback.quality_check_dial_other_phone",
            "Press the phone number to copy and paste it in your other dialer app and make the call. Then press the \"Start Review\" button below.");
          break;
        // External phones show the number with nothing underlined, because the user dials by hand.
        case DialerSampleType.GpUserExternalPhone:
        case DialerSampleType.GpUserExternalBackupPhone:
          ShowNumer = true;
          CallType = Translate.GetTranslation("survey.start_phone_manual", "Phone number:");
          CallValue = displayValue;
          PhoneDecorations = TextDecorations.None;
          UserPollStateDecorations = TextDecorations.None;
          Prompt = Translate.GetTranslation("callback.quality_check_dial_external",
            "Please place the call using the phone number and then press the \"Start Review\" button below.");
          break;
        // A unique code is shown as the raw DialerValue. The "+" prefix built above is skipped,
        // because this value is not a phone number.
        case DialerSampleType.CatiUniqueCode:
          ShowNumer = true;
          CallType = Translate.GetTranslation("survey.sample_prompt_unique_code", "Unique Code:");
          CallValue = Survey.DialerValue;
          PhoneDecorations = TextDecorations.None;
          UserPollStateDecorations = TextDecorations.None;
          Prompt = Translate.GetTranslation("callback.quality_check_dial_unique_code",
            "Please use the Unique Code to find which number to call and then press the \"Start Review\" button below.");
          break;
      }
    }

    private async Task DialerClickedActionAsync()
    {
      await Dial();
    }

    private async Task Dial()
    {
      // IsBusy is cleared in the finally block, so an exception from dialing or the clipboard
      // cannot leave the page stuck busy.
      IsBusy = true;
      try
      {
        // A null or empty CallValue never reaches the dialer and shows an error dialog instead.
        if (!string.IsNullOrEmpty(CallValue))
        {
          // When SkipNumberDialer is set, success is taken as true without placing any call, so
          // nothing is copied and no error is shown.
          var success = CatiApp.Config.SkipNumberDialer 
            ? true 
            : await _interviewProcess.MakeCallAsync(
              DialerSampleType, CallValue);

          if (!success)
          {
            // The value is copied before the alert is shown, so the clipboard already holds it
            // when the user reads the message.
            await _deviceService.ClipboardSetTextAsync(CallValue);
            Log.Error("Unable to make phone call");
            Alerts.ShowUnexpectedError(
              Page, Translate.GetTranslation("survey.error_copied_phone_number",
                "Unable to make phone call. The phone number has been coppied to the clipboard."));
          }
        }
        else
        {
          Alerts.ShowConfirmErrorDialog(Page,
            QuickTranslate.DialogError,
            Translate.GetTranslation("survey.error_no_phone",
              "Unable to make phone call. There is no phone number to dial"),
            QuickTranslate.DialogOk);
        }
      }
      finally
      {
        IsBusy = false;
      }
    }

    private void StartReviewAction()
    {
      // Unlike going back, starting the review also passes the selected Survey, which the intro
      // page needs for the interview it reviews.
      var view = _viewFactory.GetView<QualityCheckInterviewIntroViewModel>(vm =>
      {
        vm.CallBackPolls = CallBackPolls;
        vm.Polls = Polls;
        vm.Poll = Poll;
        vm.Surveys = Surveys;
        vm.Survey = Survey;
      });
      PageController.LoadBody(view);
    }
  }
}
