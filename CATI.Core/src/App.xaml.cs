/*
 * Runs the Xamarin.Forms application for a phone-interview app: it shows a splash page, hands
 * start-up work to a LoadProcess, and then turns app-wide messages into page changes. The OnStart,
 * OnSleep and OnResume hooks subscribe or unsubscribe the message handlers. Until loading finishes
 * they start or stop the loader; after that they pause or resume periodic checks and network event
 * messaging. AppActionMessage drives entering the app, logging out, syncing, the back button and
 * the callback count. PageLoadMessage picks a page controller from the Ioc container, fills it
 * from the message's extra data and passes it to LoadPage. The current controller is always read
 * from MainPage's BindingContext.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Core.Reporting;
using GarmeRia.Device.Services;
using GarmeRia.Device.Extensions;
using GarmeRia.InversionOfControl.AutoFac;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Xamarin;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using CATI.Core.Messages;
using CATI.Core.Reporting;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages;
using CATI.Core.UI.Pages.Login;
using CATI.Core.UI.Pages.Interview;
using CATI.Core.UI.Pages.Tasks;
using CATI.Core.UI.Pages.CaseLog;
using CATI.Core.UI.Pages.Settings;
using CATI.Core.UI.Pages.EnumeratorStats;
using CATI.Core.UI.Pages.Shared;
using CATI.Core.UI.Pages.CallBack;
using CATI.Core.UI.Pages.Billing;
using GarmeRia.UI.PagesWithSubviews;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.Quavivio.GpProcessor.Common.Client;

namespace CATI.Core
{
  public partial class CatiApp : ApplicationPaged
	{
		/// <summary>
		/// Set once in the constructor, before InitializeApplication, with an AppInfo entry
		/// attached as extra data.
		/// </summary>
		public LogData LogData { get; private set; }
		/// <summary>
		/// Built at field initialisation, so it already exists when the constructor calls
		/// InitializeApplication; OnStart also registers it into itself so resolved classes can
		/// reach it.
		/// </summary>
		public IInversionOfControl Ioc { get; } = new InversionOfControlAutoFac();
		public IMessagingService MsgService { get; } = new MessagingServiceXamarin();

    /// <summary>
    /// IsLoaded decides whether the lifecycle hooks drive the loader or resume and pause the
    /// running app's checks.
    /// </summary>
    private LoadProcess _loader;

		/// <summary>
		/// Null until SetForegroundVaraiables runs; RunPollManagementProcess skips its cycle while
		/// it is null.
		/// </summary>
		public InterviewerPollManager InterviewerPollManager { get; private set; }

		/// <summary>
		/// Null whenever MainPage is not a PageBase.
		/// </summary>
		private PageBase _page
		{
			get { return MainPage as PageBase; }
		}
		
		/// <summary>
		/// Null when MainPage is null or its BindingContext is not a PageBaseController.
		/// </summary>
		private PageBaseController _pageController
		{
			get { return (MainPage?.BindingContext as PageBaseController); }
    }

		/// <summary>
		/// InitializeComponent must run first so the shared resources exist before any page is
		/// created; InitializeApplication relies on Ioc and MsgService already being initialised as
		/// fields.
		/// </summary>
		public CatiApp (ILoad[] loadItems)
		{
      // The shared colours, fonts and styles of App.xaml, which every page and view looks up.
      InitializeComponent();
      LogData = new LogDataCati();
      LogData.AddExtraData("App", new AppInfo { App = "GpCati", Debug = false, Store = StoreEnum.Weblink.ToString(), Version = "641" });
      InitializeApplication(loadItems);
    }

    /// <summary>
    /// Builds the loader and the splash page and puts the loading view in the splash controller's
    /// Body slot; loading itself only begins when OnStart or OnResume calls StartLoad.
    /// </summary>
    public override void InitializeApplication(ILoad[] loadItems)
    {
      ILoadApp appLoad = new AppLoad(MsgService);
      _loader = new LoadProcess(this, Ioc, MsgService, appLoad, loadItems);
      var controller = new SplashPageController();
      this.MainPage = new SplashPage { BindingContext = controller };
      controller.LoadSubview((int)PageViewType.Body, new LoadingApp { BindingContext = new LoadingAppViewModel(Ioc, MsgService) });
    }

    protected override void OnStart()
		{
			Log.Info("****** App.OnStart() ******");

			// The container and messaging service are registered as instances so controllers
			// resolved later get these same objects.
			Ioc.RegisterObject<IInversionOfControl>(Ioc, true);
			Ioc.RegisterObject<IMessagingService>(MsgService, true);
			
			// Subscribing here and unsubscribing in OnSleep keeps the message handlers inactive
			// while the app is in the background.
			RegisterForMessages();

      // Before loading completes, the loader is (re)started; afterwards, sending Enter makes
      // AppActionHandler start network messaging and run EnterApp.
      if (!_loader.IsLoaded)
      {
        _loader.StartLoad();
      }
      else
      {
        ResumePeriodicForegroundChecks();
        MsgService.Send(new AppActionMessage(AppAction.Enter));
      }

      if (MainPage is PageBase basePage)
      {
        basePage.OnShow();
      }
		}

    /// <summary>
    /// Mirrors OnStart: handlers are removed first, then either the unfinished load is stopped or
    /// checks and network messaging are paused.
    /// </summary>
    protected override void OnSleep()
		{
			Log.Info("****** App.OnSleep() ******");

			DeregisterForMessages();
      if (!_loader.IsLoaded)
      {
        _loader.StopLoad();
      }
      else
      {
        PausePeriodicStatusChecks();
        StopNetworkEventMessaging();
      }

			if (MainPage is PageBase basePage)
			{
				basePage.OnHide();
			}
		}

    /// <summary>
    /// Unlike OnStart, a loaded app starts network messaging directly instead of sending Enter, so
    /// EnterApp does not replace the current page.
    /// </summary>
    protected override void OnResume()
		{
			Log.Info("****** App.OnResume() ******");
			
			RegisterForMessages();

      if (!_loader.IsLoaded)
      {
        _loader.StartLoad();
      }
      else
      {
        ResumePeriodicForegroundChecks();
        StartNetworkEventMessaging();
      }

      if (MainPage is PageBase basePage)
			{
				basePage.OnShow();
			}
		}

		/// <summary>
		/// Failures are logged rather than thrown, so a lifecycle hook keeps running even if the
		/// device service is missing or throws.
		/// </summary>
		private void StartNetworkEventMessaging()
		{
			try
			{
				if (Ioc?.TryGet(typeof(IDeviceService)) is IDeviceService service)
				{
					service.StartNetworkEventMessaging();
				}
				else
				{
					Log.Error("Unable to get type IDeviceService, TryGet returned null");
				}

			}
			catch (Exception e)
			{
				Log.Error("Error trying to START the network even messaging", e);
			}
		}

		private void StopNetworkEventMessaging()
		{
			try
			{
				if (Ioc?.TryGet(typeof(IDeviceService)) is IDeviceService service)
				{
					service.StopNetworkEventMessaging();
				}
				else
				{
					Log.Error("Unable to get type IDeviceService, TryGet returned null");
				}

			}
			catch (Exception e)
			{
				Log.Error("Error trying to STOP the network even messaging", e);
			}
		}

    public void SetForegroundVaraiables()
		{
      InterviewerPollManager = Ioc.Get<InterviewerPollManager>();
    }

		/// <summary>
		/// Starts the automatic poll processes only when the manager exists, is not already running
		/// them and ShouldSync returns true; each failed check logs and returns.
		/// </summary>
		public void RunPollManagementProcess()
		{
			Log.Info("Check RunPollManagementProcess at " + DateTime.UtcNow.ToLongTimingString());
			if (InterviewerPollManager == null)
			{
				Log.Info("InterviewerPollManager not instantiated yet, skipping and waiting for the next cycle.");
				return;
			}

			if (InterviewerPollManager.AutomaticProcessRunning)
			{
				Log.Info("Automatic process already running, nothing to do");
				return;
			}

			if (!InterviewerPollManager.ShouldSync())
			{
				Log.Info("Time to sync has not yet been reached according to CatiPollManager");
				return;
			}

			Log.Info("Automatic process should be started");
			InterviewerPollManager.StartAutomaticProcesses();
		}
		
		private void RegisterForMessages()
		{
			// Subscriptions are keyed by this, which is what Unsubscribe uses to remove them.
			MsgService.Subscribe<AppActionMessage>(this, AppActionHandler);
			MsgService.Subscribe<PageLoadMessage>(this, PageLoadHandler);
		}
		
		private void DeregisterForMessages()
		{
			MsgService.Unsubscribe<AppActionMessage>(this);
			MsgService.Unsubscribe<PageLoadMessage>(this);
		}
		
		public void ResumePeriodicForegroundChecks()
		{
			Log.Info("Resume Periodic Checks");
			
			if(Ioc.TryGet(typeof(AppPeriodicCheckService)) is AppPeriodicCheckService service)
			{
				service.ResumeChecks();
			}
			else
			{
				Log.Error("Unable to get type AppPeriodicCheckService, unable to resume checks");
			}
		}

		public void PausePeriodicStatusChecks()
		{
			Log.Info("Pause Periodic Checks");
			
			if(Ioc.TryGet(typeof(AppPeriodicCheckService)) is AppPeriodicCheckService service)
			{
				service.PauseChecks();
			}
			else
			{
				Log.Error("Unable to get type AppPeriodicCheckService, unable to pause checks");
			}
		}
		
		/// <summary>
		/// Refresh is a deliberate no-op, and actions without a case are ignored.
		/// </summary>
		private void AppActionHandler(IMessagingService msgService, AppActionMessage action)
		{
			switch (action.AppAction)
			{
				case AppAction.Enter:
					StartNetworkEventMessaging();
					EnterApp();
					break;
				case AppAction.UpdateInfoFlow:
					UpdateInfo(action.ActionData);
					break;
				case AppAction.UpdateCallbackCount:
					{
            // A direct cast: a null TryGet result stays null and is logged below, while an object
            // of another type would throw InvalidCastException.
            var interviewerAppService = (InterviewerAppService)Ioc.TryGet(typeof(InterviewerAppService));
						if (interviewerAppService != null)
						{
							ThreadHelper.RunOffUiThread(async () =>
							{
								await interviewerAppService.UpdateCallBackCountAsync();
							});
						}
            else
						{
							Log.Error("Unable to update the call back count because InterviewerAppService could not be loaded");
						}
					}
					break;
				case AppAction.BackButton:
				{
					// The current controller decides whether it consumed the back press; an
					// unhandled press is only logged.
					bool handled = false;
					if (_pageController != null) {
						handled = _pageController.OnBackButton();
					}
					if (!handled)
					{
						Log.Info("Back not handled");
					}
				}
					break;
				case AppAction.LogOut:
					LogOutApp();
					break;
				case AppAction.SyncEntries:
					// Queued onto the UI thread because SyncEntriesAsync shows and hides a dialog
					// on the current page.
					ThreadHelper.RunOnUiThread(async () =>
					{
						await SyncEntriesAsync();
					});
					break;
				case AppAction.Refresh:
					break;
			}
		}
		
		private void PageLoadHandler(IMessagingService msgService, PageLoadMessage pageLoad)
		{
			PageLoadAction(pageLoad.Load, pageLoad.ExtraData);
		}
		
		private void PageLoadAction(PageLoad page, IDictionary<string, object> extraData)
		{
			switch (page)
			{
				// Busy is set before and cleared after LoadPage, both by work queued onto the UI
				// thread.
				case PageLoad.Tasks:
					ThreadHelper.RunOnUiThread(() => {
						_pageController.IsBusy = true;
					});

					TasksPageController tasksController = Ioc.Get<TasksPageController>();
					// Opened from a message without refreshing its data, unlike EnterApp, which
					// sets UpdateData to true.
					tasksController.UpdateData = false;
					LoadPage(tasksController);

					ThreadHelper.RunOnUiThread(() => {
						_pageController.IsBusy = false;
					});

					break;
				case PageLoad.Interview:
					ThreadHelper.RunOnUiThread(() => {
						_pageController.IsBusy = true;
					});
					// Without a survey context the page is not changed; a critical log and an
					// error alert are shown, and busy is still cleared below.
					if(extraData == null || !extraData.ContainsKey(InterviewPageLoadConsts.KEY_SURVEY_CONTEXT)){
						Log.Critical("Unable to load the InterviewPageController without a survey context");
            Alerts.ShowUnexpectedError(_page);
          }
          else
					{
						// LOAD THE INTERVIEW PAGE
						var surveyContext = (QuavivioSurveyContext)extraData[InterviewPageLoadConsts.KEY_SURVEY_CONTEXT];
						string countryCode = null;
						string phoneNumber = null;

            /*
             * DIALER SAMPLE
             */
            var sampleType = DialerSampleType.NotSet;
						if(extraData.ContainsKey(InterviewPageLoadConsts.KEY_SAMPLE_DIALER_TYPE))
						{
							sampleType = (DialerSampleType)extraData[InterviewPageLoadConsts.KEY_SAMPLE_DIALER_TYPE];
						}

						/*
						 * COUNTRY CODE
						 */
						if(extraData.ContainsKey(InterviewPageLoadConsts.KEY_COUNTRY_CODE))
						{
							countryCode = (string)extraData[InterviewPageLoadConsts.KEY_COUNTRY_CODE];
						}
						// An absent or blank code falls back to the country from
						// EnumeratorService's IP data, and may still end up null.
						if(string.IsNullOrWhiteSpace(countryCode))
						{
							var service = (EnumeratorService)Ioc.TryGet(typeof(EnumeratorService));
							if(service != null)
							{
								countryCode = service?.IpData?.CountryCode;
							}
						}

						/*
						 * PHONE INFO
						 */
						if(extraData.ContainsKey(InterviewPageLoadConsts.KEY_PHONE_NUMBER))
						{
							phoneNumber = (string)extraData[InterviewPageLoadConsts.KEY_PHONE_NUMBER];
						}

						/*
						 * CONTINUE EXISTING CALL
						 */
						bool continueNewCall = false;
						// When resuming with no number supplied, the survey's stored mobile number
						// is used; for example, a missing KEY_PHONE_NUMBER with a MobileNumber of
						// "0712…" dials that stored number.
						if(extraData.ContainsKey(InterviewPageLoadConsts.KEY_RESUME_SURVEY))
						{
							continueNewCall = (bool)extraData[InterviewPageLoadConsts.KEY_RESUME_SURVEY];

							if(string.IsNullOrEmpty(phoneNumber))
							{
								if(!string.IsNullOrEmpty(surveyContext?.UserPollState?.MobileNumber))
								{
									phoneNumber = surveyContext.UserPollState.MobileNumber;
								}
							}
						}
						
						// LOAD THE PAGE
						var interviewController = Ioc.Get<InterviewPageController>();
						interviewController.SetSurveyContext(surveyContext);
            interviewController.PhoneNumber = phoneNumber;
            // The same raw number is used for both the local and the international field.
            interviewController.PhoneNumberInternational = phoneNumber;
            // Lower-cased, so "GB" becomes "gb"; a null code stays null.
            interviewController.CountryCode = countryCode?.ToLower();
            interviewController.DialerSampleType = sampleType; 
						interviewController.ContinueExistingSurvey = continueNewCall;
						LoadPage(interviewController);
					}
					ThreadHelper.RunOnUiThread(()=>{
						_pageController.IsBusy = false;
					});
					break;
				case PageLoad.CallBack:
					{
						CallsPageController callBackController = Ioc.Get<CallsPageController>();
						LoadPage(callBackController);
					}
					break;
				case PageLoad.CaseLog:
					{
						CaseLogPageController controller = Ioc.Get<CaseLogPageController>();
						LoadPage(controller);
					}
					break;
				case PageLoad.Stats:
					{
						StatsPageController controller = Ioc.Get<StatsPageController>();
						LoadPage(controller);
					}
					break;
				case PageLoad.Billing:
					{
						// When extraData is not null it must contain "Refresh", since the indexer
						// throws if the key is absent; a value of "TRUE" sets ForceRefresh, while
						// null extraData gives "" and false.
						string refresh = extraData != null ? (string)extraData["Refresh"] : "";
						BillingPageController controller = Ioc.Get<BillingPageController>();
						controller.ForceRefresh = "true".Equals(refresh, StringComparison.InvariantCultureIgnoreCase);
						LoadPage(controller);
					}
					break;
				case PageLoad.Settings:
					{
						SettingsPageController controller = Ioc.Get<SettingsPageController>();
						LoadPage(controller);
					}
					break;
				default:
					// do nothing
					break;
			}
		}
		
		/// <summary>
		/// A user with both a UserId and a Token goes straight to the tasks page with fresh data.
		/// Otherwise the token is cleared and a new login page becomes MainPage on the UI thread.
		/// </summary>
		private void EnterApp()
		{
      var auth = Ioc.Get<Authentication>();
      if (!string.IsNullOrEmpty(auth.UserId) && !string.IsNullOrEmpty(auth.Token))
			{
				TasksPageController tasksController = Ioc.Get<TasksPageController>();
				tasksController.UpdateData = true;
				LoadPage(tasksController);
      }
      else
      {
        auth.ClearToken(); // for when the user exits the app before the DB logs out
        ThreadHelper.RunOnUiThread(()=>{
					LoginPageController loginController = new LoginPageController(Ioc);
					MainPage = LoadPage(new LoginPage { BindingContext = loginController });
					if(MainPage is PageBase basePage)
					{
						basePage.OnShow();
					}
				});
			}
		}
    
		/// <summary>
		/// Shows the login page again and first hands it any ProfileConfigProcess carried in the
		/// message; the as cast passes null if the value has another type.
		/// </summary>
		private void UpdateInfo(Dictionary<string, object> data)
		{
			LoginPageController controller = new LoginPageController(Ioc);
			var enumeratorService = Ioc.Get<EnumeratorService>();
			if (data.ContainsKey(AppActionMessage.UPDATE_PROFILE_CONFIG_KEY))
			{
				controller.ProfileConfigService.SetProfileConfigProcess(data[AppActionMessage.UPDATE_PROFILE_CONFIG_KEY] as ProfileConfigProcess);
			}

			ThreadHelper.RunOnUiThread(()=>{
        MainPage = LoadPage(new LoginPage { BindingContext = controller });
        if (MainPage is PageBase basePage)
        {
          basePage.OnShow();
        }
      });
		}
		
		/// <summary>
		/// Logout runs only when a controller exists and is not busy: with a null controller, null
		/// == false is false, so nothing happens. Busy is set before the off-UI-thread LogOut so a
		/// second request is ignored.
		/// </summary>
		private void LogOutApp()
		{
			if(Ioc.TryGet(typeof(Authentication)) is Authentication auth)
			{
				if(_pageController?.IsBusy == false)
				{
					if(_pageController != null)
					{
						_pageController.IsBusy = true;
					}
					
					try
					{
						ThreadHelper.RunOffUiThread(()=>{
							LogOut();
						});
					}
					catch(Exception e)
					{
						// Busy is cleared again only when scheduling the logout throws here.
						if(_pageController != null)
						{
							_pageController.IsBusy = false;
						}
						Log.Error("Error processing Logout", e);
					}
				}
			}
      else
      {
        Log.Critical("Unable to logout because Authentication cannot be found");
			}
		}

		/// <summary>
		/// Sync runs only when the current controller is not busy, and only when both the sync
		/// controller and the network service resolve. The progress dialog is bound to the
		/// transfer, and the finally block hides it even when a service is missing or the transfer
		/// throws.
		/// </summary>
		private async Task SyncEntriesAsync()
		{
			if(!_pageController.IsBusy)
			{
        try
        {
					Console.WriteLine("Syncing");
					if (Ioc.TryGet(typeof(SurveySyncController)) is SurveySyncController syncController && Ioc.TryGet(typeof(NetworkService)) is NetworkService networkService)
					{
            IProgressUpdate progress = new ProgressDisplaySync(Alerts.ShowLoadingDialogWarn(_page, Translate.GetTranslation("dialog.syncing_progress_title", "Syncing Entries", null, true), Translate.GetTranslation("dialog.syncing_progress_msg_html", "Your entries are being synced. Please wait until the progress bar shows this is completed and then press \"Update Now\" to update the app.", null, true), networkService.HasInternet));
            await syncController.TransferAllUnsyncedDataAsync(progress);
            if (Ioc.TryGet(typeof(IDeviceService)) is IDeviceService deviceService)
            {
              // The completion popup appears only when a device service can be resolved; the
              // upload itself does not depend on it.
              deviceService.DevicePopup("Upload Finished", PopUpTime.Long);
            }
          }
        }
        finally
        {
          _page.HideAlert();
        }
      }
		}
  }
}
