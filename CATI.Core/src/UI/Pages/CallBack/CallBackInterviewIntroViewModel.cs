/*
 * View model for the intro screen shown before resuming a callback or reconnect interview. When
 * the view appears it checks that its inputs were supplied, then reads the callback settings off
 * the UI thread, picks an introduction text by language and publishes both back on the UI thread.
 * The yes command opens the verification view and passes the shared context along. The refusal
 * command records the refusal, removes the record, saves and syncs the survey state in the
 * background, and then picks a list view to return to. The back button goes to the callback or
 * reconnect interview view, depending on the record's ReContactType. IsBusy keeps a second load or
 * a second refusal from starting while one is running.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
	public class CallBackInterviewIntroViewModel : CATI.Core.UI.Pages.CallBack.CallBackInterviewBaseViewModel
	{
		private readonly SurveySyncController _surveySyncController;

		private readonly SurveyProcessor _surveyProcessor;

		private readonly InterviewProcess _interviewProcess;

		private readonly CATI.Core.Services.ReConnectService _reConnectService;

		private readonly IViewFactory _viewFactory;

		private Poll _poll;

		private string _introHtml;

		private GarmeRia.Quavivio.GpProcessor.Common.Client.CallBackSettings _callBackSettings;

		public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }

		public IEnumerable<ReconnectSurveyViewModel> ReconnectModels { get; set; }

		public ICommand YesCommand { get; }

		public ICommand RefusalCommand { get; }

		public ICommand NewRespondentCommand { get; }

		/// <summary>
		/// True only when the poll's TaskType is exactly "CAPI", since string Equals compares
		/// case-sensitively. False when Poll is null.
		/// </summary>
		public bool Appointment => "CAPI".Equals(Poll?.TaskType);

		public Poll Poll
		{
			get
			{
				return _poll;
			}
			set
			{
				// SetProperty returns true only when the value changed. Only then is Appointment
				// announced, because its value is derived from Poll.
				if (SetProperty(ref _poll, value))
				{
					NotifyWatchers("Appointment");
				}
			}
		}

		/// <summary>
		/// Read through the base Record, so it is null while Record is unset.
		/// </summary>
		public string Notes => Record?.Notes;

		public string IntroHtml
		{
			get
			{
				return _introHtml;
			}
			set
			{
				SetProperty(ref _introHtml, value);
			}
		}

		public GarmeRia.Quavivio.GpProcessor.Common.Client.CallBackSettings CallBackSettings
		{
			get
			{
				return _callBackSettings;
			}
			set
			{
				SetProperty(ref _callBackSettings, value);
			}
		}

		public CallBackInterviewIntroViewModel(Info info, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, SurveyCacher surveyCacher, SurveyProcessor surveyProcessor, InterviewProcess interviewProcess, CATI.Core.Services.ReConnectService callBackService, InterviewerAppService interviewerAppService, IViewFactory viewFactory)
			: base(info, msgService, enumeratorService, networkService, surveySyncController, surveyCacher, interviewProcess, callBackService, interviewerAppService)
		{
			if (surveySyncController == null)
			{
				throw new ArgumentNullException("surveySyncController");
			}
			_surveySyncController = surveySyncController;
			if (surveyProcessor == null)
			{
				throw new ArgumentNullException("surveyProcessor");
			}
			_surveyProcessor = surveyProcessor;
			if (interviewProcess == null)
			{
				throw new ArgumentNullException("interviewProcess");
			}
			_interviewProcess = interviewProcess;
			if (callBackService == null)
			{
				throw new ArgumentNullException("callBackService");
			}
			_reConnectService = callBackService;
			if (viewFactory == null)
			{
				throw new ArgumentNullException("viewFactory");
			}
			_viewFactory = viewFactory;
			YesCommand = new Command(delegate ()
			{
				YesAction();
			});
			// The delegate is async, so running the command returns at the first await, and
			// RefusalActionAsync carries on from there.
			RefusalCommand = new Command(async delegate ()
			{
				await RefusalActionAsync();
			});
			NewRespondentCommand = new Command(delegate ()
			{
				ResumeNewRespondent();
			});
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// These checks run after base.OnAppearing. The caller must set SurveyContext, Poll,
			// Record and IntervieweeData before the view appears, or an ArgumentNullException is
			// thrown.
			if (base.SurveyContext == null)
			{
				throw new ArgumentNullException("SurveyContext must be supplied to this view");
			}
			if (Poll == null)
			{
				throw new ArgumentNullException("Poll must be supplied to this view");
			}
			if (base.Record == null)
			{
				throw new ArgumentNullException("Record must be supplied to this view");
			}
			if (base.IntervieweeData == null)
			{
				throw new ArgumentNullException("IntervieweeData must be supplied to this view");
			}
			// IsBusy stays true until LoadUserSurveyContext clears it on the UI thread, so
			// appearing again in the meantime does not start a second load.
			if (!base.IsBusy)
			{
				base.IsBusy = true;
				ThreadHelper.RunOffUiThread(delegate
				{
					LoadUserSurveyContext(hideLoadingWhenDone: true);
				});
			}
		}

		/// <summary>
		/// With hideLoadingWhenDone false, IsBusy is left as it is, and on failure the error is
		/// only logged, with no alert.
		/// </summary>
		private void LoadUserSurveyContext(bool hideLoadingWhenDone)
		{
			try
			{
				GarmeRia.Quavivio.GpProcessor.Common.Client.CallBackSettings callBackSettings = base.SurveyContext.GetCallBackSettings();
				// The record's ClientLanguage comes first and the poll's DefaultLanguage is the
				// fallback. For example, ClientLanguage "" and DefaultLanguage "fr" look up the
				// "fr" entry.
				string language = base.Record.ClientLanguage;
				string introHtml = null;
				if (string.IsNullOrEmpty(language))
				{
					language = base.SurveyContext?.Poll?.DefaultLanguage;
				}
				// When ClientLanguage and the poll's DefaultLanguage are both empty, or
				// verificationResource is null, the default text below is used.
				if (language != null && (callBackSettings?.verificationResource?.ContainsKey(language) ?? false))
				{
					// The dictionary entry itself may be null; the null-conditional then yields
					// null, and the translated default below is used.
					introHtml = callBackSettings.verificationResource[language]?.introductionText;
				}
				if (string.IsNullOrEmpty(introHtml))
				{
					introHtml = Translate.GetTranslation("callback.default_intro_html", "We are calling you back regarding a survey you had previously started. Are you able to take the survey now?");
				}
				// CallBackSettings and IntroHtml raise change notifications, so they are assigned
				// on the UI thread rather than on the background thread that computed them.
				ThreadHelper.RunOnUiThread(delegate
				{
					CallBackSettings = callBackSettings;
					IntroHtml = introHtml;
					if (hideLoadingWhenDone)
					{
						base.IsBusy = false;
					}
				});
			}
			catch (Exception ex)
			{
				Log.Error("Loading getting Callback SurveyContext", ex);
				ThreadHelper.RunOnUiThread(delegate
				{
					if (hideLoadingWhenDone)
					{
						Alerts.ShowUnexpectedError(base.Page);
						base.IsBusy = false;
					}
				});
			}
		}

		public override bool OnBackButton()
		{
			// The Callback branch hands the interview view the SurveyContext. The Reconnect branch
			// hands it ReconnectModels and ReContactRecord instead.
			if (base.Record.ReContactType == GarmeRia.Quavivio.GpProcessor.Common.Client.EReContactType.Callback)
			{
				View body4 = _viewFactory.GetView<CallBackInterviewViewModel>(delegate(CallBackInterviewViewModel vm)
				{
					vm.QualityCheckPolls = QualityCheckPolls;
					vm.ReConnectRecords = base.ReConnectRecords;
					vm.Poll = Poll;
					vm.Record = base.Record;
					vm.SurveyContext = base.SurveyContext;
				});
				base.PageController.LoadBody(body4);
			}
			else if (base.Record.ReContactType == GarmeRia.Quavivio.GpProcessor.Common.Client.EReContactType.Reconnect)
			{
				View body3 = _viewFactory.GetView<ReconnectInterviewViewModel>(delegate(ReconnectInterviewViewModel vm)
				{
					vm.QualityCheckPolls = QualityCheckPolls;
					vm.ReConnectRecords = base.ReConnectRecords;
					vm.ReconnectModels = ReconnectModels;
					vm.Poll = Poll;
					vm.Record = base.Record;
					vm.ReContactRecord = base.ReContactRecord;
				});
				base.PageController.LoadBody(body3);
			}
			else
			{
				GarmeRia.Core.Log.Error("Unknown and unplanned for type " + base.Record.ReContactType.ToString() + " in CallBackInterviewIntroViewModel.OnBackButton");
				CATI.Core.UI.Pages.Shared.Alerts.ShowUnexpectedError(base.Page);
			}
			// Returns true in every branch, including the unknown type where only an error is
			// shown.
			return true;
		}

		private void YesAction()
		{
			// Unlike refusal, this has no IsBusy check. Every piece of context, including
			// IntervieweeData, is forwarded for the verification step.
			View body = _viewFactory.GetView<CallBackInterviewVerifyViewModel>(delegate(CallBackInterviewVerifyViewModel vm)
			{
				vm.QualityCheckPolls = QualityCheckPolls;
				vm.ReConnectRecords = base.ReConnectRecords;
				vm.SurveyContext = base.SurveyContext;
				vm.Poll = Poll;
				vm.Record = base.Record;
				vm.ReContactRecord = base.ReContactRecord;
				vm.IntervieweeData = base.IntervieweeData;
			});
			base.PageController.LoadBody(body);
		}

		private async Task RefusalActionAsync()
		{
			View backView = null;
			// A refusal already in progress makes this return at once, without touching IsBusy.
			if (base.IsBusy)
			{
				return;
			}
			base.IsBusy = true;
			try
			{
				// When the refusal is not accepted, the early return skips the removal and
				// navigation, and the finally block still clears IsBusy.
				if (!_interviewProcess.RefuseResumeInterview(base.SurveyContext, base.Record))
				{
					return;
				}
				await RemoveCurrentRecordAsync(false);
				// Copied to a local so the background delegate works on this context even if
				// base.SurveyContext is reassigned later.
				GarmeRia.Quavivio.GpProcessor.Common.Client.QuavivioSurveyContext surveyContext = base.SurveyContext;
				// This is not awaited, so the back view is worked out and loaded while the save
				// may still be running. The update and full backup are queued only after the save
				// completes.
				ThreadHelper.RunOffUiThread(async delegate
				{
					await _surveyProcessor.SaveSurveyStateAsync(surveyContext);
					_surveySyncController.QueueUpdate(surveyContext.UserPollState);
					_surveySyncController.QueueFullBackup(surveyContext.UserPollState);
				});
				backView = await CalculateBackViewAfterDelete();
			}
			finally
			{
				base.IsBusy = false;
			}
			// The view is loaded after the finally block, so IsBusy is already false when
			// navigation happens.
			if (backView != null)
			{
				base.PageController.LoadBody(backView);
			}
		}

		/// <summary>
		/// Tries targets in order. First comes the filtered list for the record's type while
		/// ReConnectRecords is non-empty. Next comes the grouped callback list when the service
		/// still reports callback interviews for this poll. Last comes the polls view. For example,
		/// a Reconnect record with an empty ReConnectRecords skips the first two and gets the polls
		/// view.
		/// </summary>
		private async Task<View> CalculateBackViewAfterDelete()
		{
			View backView = null;
			// backView is still null at this point, so the choice rests on the count of
			// ReConnectRecords.
			if (backView == null && base.ReConnectRecords.Count > 0)
			{
				if (base.Record.ReContactType == GarmeRia.Quavivio.GpProcessor.Common.Client.EReContactType.Callback)
				{
					backView = _viewFactory.GetView<CallBacksInterviewsFilteredViewModel>(delegate(CallBacksInterviewsFilteredViewModel vm)
					{
						vm.ReConnectRecords = base.ReConnectRecords;
						vm.QualityCheckPolls = QualityCheckPolls;
						vm.Poll = Poll;
					});
				}
				else if (base.Record.ReContactType == GarmeRia.Quavivio.GpProcessor.Common.Client.EReContactType.Reconnect)
				{
					backView = _viewFactory.GetView<ReconnectInterviewsListViewModel>(delegate(ReconnectInterviewsListViewModel vm)
					{
						vm.ReConnectRecords = base.ReConnectRecords;
						vm.QualityCheckPolls = QualityCheckPolls;
						vm.Poll = Poll;
					});
				}
			}
			// Because of short-circuit evaluation, the service is queried only for Callback
			// records when no view was chosen yet.
			if (backView == null && base.Record.ReContactType == GarmeRia.Quavivio.GpProcessor.Common.Client.EReContactType.Callback && (await _reConnectService.GetCallbackInterviewsAsync(Poll.PollId)).Count > 0)
			{
				backView = _viewFactory.GetView<CallBacksInterviewsGroupedViewModel>(delegate(CallBacksInterviewsGroupedViewModel vm)
				{
					vm.QualityCheckPolls = QualityCheckPolls;
					vm.Poll = Poll;
				});
			}
			if (backView == null)
			{
				backView = _viewFactory.GetView<CallBacksPollsViewModel>(delegate(CallBacksPollsViewModel vm)
				{
					vm.QualityCheckPolls = QualityCheckPolls;
				});
			}
			return backView;
		}
	}
}
