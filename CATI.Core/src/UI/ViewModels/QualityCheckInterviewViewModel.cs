/*
 * Drives the quality-check screen for one selected interview (Survey). It shows how to reach the
 * respondent, places the call, and then hands off to the review intro. Navigation into this view
 * model sets Polls, Poll, Surveys and Survey. On each appearance the dialer type and value are
 * copied from Survey, and SetDialerDisplay picks the label, prompt, underlines and number format
 * for that sample type. DialerClickedCommand runs Dial, which calls through InterviewProcess or
 * falls back to the clipboard. StartReviewCommand and the back button pass the shared lists on to
 * the next or previous view model.
 */
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using GarmeRia.Messaging.Common.Services;
using CATI.Core.Services;
using CATI.Core.Models;
using GarmeRia.Device.Services;
using CATI.Core.Network;
using CATI.Core.UI.Components;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GarmeRia.Core;
using System.Threading.Tasks;
using GarmeRia.Package.Survey.Services;
using Xamarin.Forms;
using GarmeRia.Package.Translator;
using GarmeRia.Package.Survey.Models;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.Device.Extensions;
using CATI.Core.UI.Dialog;

namespace CATI.Core.UI.ViewModels
{
	public class QualityCheckInterviewViewModel: CatiBodyViewModelBase
	{


		#region Data
		private readonly IViewFactory _viewFactory;
		private readonly IDeviceService _deviceService;
		private readonly InterviewProcess _interviewProcess;

		private QualityCheckPollInfo _poll;
		private String _callType;
		private String _callValue;
		private String _prompt;
		private TextDecorations _userPollStateDecorations;
		private TextDecorations _phoneDecorations;
		private bool _showNumber;
		private DialerSampleType _dialerSampleType;
		#endregion

		#region Commands

		public ICommand DialerClickedCommand { get; private set; }
		public ICommand StartReviewCommand { get; private set; }

		#endregion
		#region Constructors

		public QualityCheckInterviewViewModel(
			IMessagingService msgService, 
			EnumeratorService enumeratorService, 
			NetworkService networkService, 
			SurveySyncController surveySyncController,
			IViewFactory viewFactory,
			IDeviceService deviceService,
			InterviewProcess interviewProcess)
			: base(msgService, enumeratorService, networkService,surveySyncController)
		{
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
			this._interviewProcess = interviewProcess ?? throw new ArgumentNullException(nameof(interviewProcess));


			DialerClickedCommand = new Command(
				execute: async () =>
				{
					await DialerClickedActionAsync();
				});

			StartReviewCommand = new Command(
				execute: () =>
				{
					StartReviewAction();
				});
		}
		#endregion




		#region Properties
		/// <summary>
		/// CallBackPolls, Polls, Poll and Surveys are not used here except to be handed to the next
		/// or previous view model, so the screens reached from here keep the same lists.
		/// </summary>
		public IList<PollViewModel> CallBackPolls { get; set; }

		public IList<QualityCheckPollInfo> Polls { get; set; }
		public QualityCheckPollInfo Poll
		{
			get => _poll;
			set => SetProperty(ref _poll, value);
		}

		public IList<QualityCheckData> Surveys { get; set; }
		public QualityCheckData Survey { get; set; }

	    /// <summary>
	    /// These read Survey directly, so Survey must be assigned before the view binds them.
	    /// Survey is a plain auto-property, so replacing it raises no change notification for these
	    /// values.
	    /// </summary>
	    public String UserPollStateId => Survey.UserPollStateId;
		public String Operator => Survey.EnumeratorName;

		public string CallType
		{
			get => _callType;
			set => SetProperty(ref _callType, value);
		}

		public string CallValue
		{
			get => _callValue;
			set => SetProperty(ref _callValue, value);
		}

		public string Prompt
		{
			get => _prompt;
			set => SetProperty(ref _prompt, value);
		}

		public TextDecorations UserPollStateDecorations
		{
			get => _userPollStateDecorations;
			set => SetProperty(ref _userPollStateDecorations, value);
		}
		
		public TextDecorations PhoneDecorations
		{
			get => _phoneDecorations;
			set => SetProperty(ref _phoneDecorations, value);
		}

		public bool ShowNumer
		{
			get => _showNumber;
			set => SetProperty(ref _showNumber, value);
		}


		public DateTime CallbackDateTimeLocal => Survey.CallDateTimeLocal;
		
		public DialerSampleType DialerSampleType
		{
			get => _dialerSampleType;
			set
			{
				// Only a real change raises notifications for DialerType and SampleType, which are
				// computed from this value on each read and have no backing field.
				var isUpdated = SetProperty(ref _dialerSampleType, value);
				if (isUpdated)
				{
					NotifyWatchers(nameof(DialerType));
					NotifyWatchers(nameof(SampleType));
				}
			}
		}

		public string DialerType =>DialerSampleType.GetDialerType();

		public string SampleType => DialerSampleType.GetSampleType();
		#endregion

		#region Lifecycle
		public override void OnAppearing()
		{
			base.OnAppearing();
			// Dialer type and value are taken from Survey on every appearance, then
			// SetDialerDisplay overwrites CallValue with the "+"-prefixed form for the known
			// phone sample types.
			DialerSampleType = this.Survey.DialerType;
			CallValue = this.Survey.DialerValue;
			SetDialerDisplay();
		}

		public override bool OnBackButton()
		{
			var view = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>(vm =>
			{
				vm.CallBackPolls = this.CallBackPolls;
				vm.Polls = this.Polls;
				vm.Poll = this.Poll;
				vm.AllSurveys =this.Surveys;
			});
			PageController.LoadBody(view);
			return true;
		}

		private void SetDialerDisplay()
		{
			var number = this.Survey.DialerValue;
			// A missing "+" is added in front. For example, "441234" becomes "+441234" and
			// "+441234" stays as it is. A null DialerValue makes the condition null, which ??
			// turns into true, so number becomes just "+".
			if (!number?.StartsWith("+")??true)
			{
				number = "+" + number;
			}
			
			// Only the seven listed sample types change the display. Any other type leaves
			// CallType, Prompt, ShowNumer and both decorations as they were, and keeps CallValue
			// as the raw DialerValue set in OnAppearing.
			switch (this.DialerSampleType)
			{
				default:break;
				// For GpSample types the number is hidden and the user poll state id is
				// underlined, which matches the prompt telling the user to press the id to place
				// the call.
				case DialerSampleType.GpSampleSms:
				case DialerSampleType.GpSampleWhatsApp:
					this.ShowNumer = false;
					this.CallType = Translate.GetTranslation("survey.start_phone_manual", "Phone number:");
					this.CallValue = number;
					this.PhoneDecorations = TextDecorations.None;
					this.UserPollStateDecorations = TextDecorations.Underline;
					this.Prompt = Translate.GetTranslation("callback.quality_check_dial_gpsample", "Press the user Id to place the call and then press the \"Start Review\" button below.");
					break;
				// Manual types show the number underlined, which matches the prompt telling the
				// user to press it and copy it into another dialer app.
				case DialerSampleType.ManualSms:
				case DialerSampleType.ManualSmsWhatsApp:
					this.ShowNumer = true;
					this.CallType = Translate.GetTranslation("survey.start_phone_manual", "Phone number:");
					this.CallValue = number;
					this.PhoneDecorations = TextDecorations.Underline;
					this.UserPollStateDecorations = TextDecorations.None;
					this.Prompt = Translate.GetTranslation("callback.quality_check_dial_other_phone", "Press the phone number to copy and paste it in your other dialer app and make the call. Then press the \"Start Review\" button below.");
					break;
				// External types show the number with neither field underlined; the prompt only
				// asks the user to place the call with that number.
				case DialerSampleType.ExternalSms:
				case DialerSampleType.ExternalSmsWhatsApp:
					this.ShowNumer = true;
					this.CallType = Translate.GetTranslation("survey.start_phone_manual", "Phone number:");
					this.CallValue = number;
					this.PhoneDecorations = TextDecorations.None;
					this.UserPollStateDecorations = TextDecorations.None;
					this.Prompt = Translate.GetTranslation("callback.quality_check_dial_external", "Please place the call using the phone number and then press the \"Start Review\" button below.");
					break;
				// The unique code is shown as stored, without the "+" prefix of a phone number.
				case DialerSampleType.UniqueCodeSms:
					this.ShowNumer = true;
					this.CallType = Translate.GetTranslation("survey.sample_prompt_unique_code", "Unique Code:");
					this.CallValue = this.Survey.DialerValue;
					this.PhoneDecorations = TextDecorations.None;
					this.UserPollStateDecorations = TextDecorations.None;
					this.Prompt = Translate.GetTranslation("callback.quality_check_dial_unique_code", "Please use the Unique Code to find which number to call and then press the \"Start Review\" button below.");
					break;
			}
		}
		#endregion

		#region Actions


		private async Task DialerClickedActionAsync()
		{
			await Dial();
		}

		/// <summary>
		/// IsBusy stays set for the whole attempt, including the clipboard fallback, and is cleared
		/// in finally.
		/// </summary>
		private async Task Dial()
		{

			IsBusy = true;
			try
			{
				if (!String.IsNullOrEmpty(CallValue))
				{
					// SkipNumberDialer short-circuits the call: when it is set, no call is made,
					// the value counts as correct and the fallback below never runs.
					var isCorrectNumber = CatiApp.Config.SkipNumberDialer ||
					      await this._interviewProcess.MakeCallAsync(this.DialerSampleType, this.CallValue);

					// When MakeCallAsync returns false, the value is copied to the clipboard so
					// the user can dial it by hand, and then an error is logged and an alert is
					// shown.
					if (!isCorrectNumber)
					{
						await _deviceService.ClipboardSetTextAsync(CallValue);
						Log.Error("Unable to make phone call");
						Alerts.ShowUnexpectedError(Page, Translate.GetTranslation("survey.error_copied_phone_number", "Unable to make phone call. The phone number has been coppied to the clipboard."));
					}
				}
				else
				{
					// An empty CallValue can only occur when the sample type kept the raw
					// DialerValue, because the phone cases always produce at least "+". It gets an
					// error dialog instead of a call attempt.
					Alerts.ShowConfirmErrorDialog(Page,
						QuickTranslate.DialogError,
						Translate.GetTranslation("survey.error_no_phone", "Unable to make phone call. There is no phone number to dial"),
						QuickTranslate.DialogOk);
				}
			}
			finally
			{
				IsBusy = false;
			}
		}


		/// <summary>
		/// Unlike the back navigation, this passes Survey as well as the lists, so the intro view
		/// model receives the selected interview.
		/// </summary>
		private void StartReviewAction()
		{
			var view = _viewFactory.GetView<QualityCheckInterviewIntroViewModel>(vm =>
			{
				vm.CallBackPolls = this.CallBackPolls;
				vm.Polls = this.Polls;
				vm.Poll = this.Poll;
				vm.Surveys = this.Surveys;
				vm.Survey = this.Survey;
			});
			PageController.LoadBody(view);
		}		
		#endregion
	}
}
