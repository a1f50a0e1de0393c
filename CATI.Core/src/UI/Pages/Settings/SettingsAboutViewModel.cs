using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Settings
{
	/// <summary>
	/// About page view model
	/// </summary>
	public class SettingsAboutViewModel : CatiBodyViewModelBase
	{
		/// <summary>
		/// Total amount of milliseconds that must have elapsed for the click count to be reset
		/// </summary>
		private const int CLICK_TIME_SPAN_MS = 15000;

		/// <summary>
		/// Amounts of clicks needed for the hidden command
		/// </summary>
		private const int CLICKS_NEEDED = 10;

		/// <summary>
		/// Holds the value for <see cref="AppReleaseAndPatchName"/>
		/// </summary>
		private string _appReleaseAndPatchName;

		/// <summary>
		/// Holds the value for <see cref="AppVersion"/>
		/// </summary>
		private string _appVersion;

		/// <summary>
		/// Holds the value for <see cref="AppReleaseDate"/>
		/// </summary>
		private string _appReleaseDate;

		/// <summary>
		/// Holds the value for <see cref="Store"/>
		/// </summary>
		private string _store;

		/// <summary>
		/// The view factory
		/// </summary>
		private readonly IViewFactory _viewFactory;

		/// <summary>
		/// The messaging service
		/// </summary>
		private readonly IMessagingService _messagingService;

		/// <summary>
		/// Device Service
		/// </summary>
		private readonly IDeviceService _deviceService;

		/// <summary>
		/// Number of times the body was tapped. Will be reset after x seconds or the body is reloaded
		/// </summary>
		private int _clickCount;

		/// <summary>
		/// The token source used to cancel the current resetting of click count task
		/// </summary>
		private CancellationTokenSource _cancelationSource;

		/// <summary>
		/// Whether the developer view is being entered
		/// </summary>
		private bool _enteringApp;

		/// <summary>
		/// Instantiate an instance of <see cref="SettingsAboutViewModel"/>
		/// </summary>
		/// <param name="info"></param>
		/// <param name="viewFactory"></param>
		/// <param name="msgService"></param>
		/// <param name="enumeratorService"></param>
		/// <param name="networkService"></param>
		/// <param name="surveySyncController"></param>
		/// <param name="deviceService"></param>
		public SettingsAboutViewModel(Info info, IViewFactory viewFactory, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, IDeviceService deviceService) :
			base(info, msgService, enumeratorService, networkService, surveySyncController)
		{
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_messagingService = msgService ?? throw new ArgumentNullException(nameof(msgService));
			_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));

			// Taps on the page body feed the counter that opens the developer view after
			// CLICKS_NEEDED taps.
			HiddenCommand = new Command(() => HiddenAction());
			LinkCommand = new Command((object data) => LinkAction(data));
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			AppReleaseAndPatchName = "Fox - Apricot";
			// Shows the release number followed by a build number in brackets.
			AppVersion = $"{AppConsts.APP_RELEASE_NUMBER} ({641})";
			AppReleaseDate = CatiApp.Config.ReleaseDate?.ToString("dd-MM-yyyy");
			Store = Models.StoreEnumHelper.GetDisplayString(Models.StoreEnum.Weblink);
		}

		public override bool OnBackButton()
		{
			var view = _viewFactory.GetView<SettingsHomeViewModel>();
			PageController.LoadBody(view);

			return true;
		}

		#region Properties

		public string AppReleaseAndPatchName { get => _appReleaseAndPatchName; set => SetProperty(ref _appReleaseAndPatchName, value); }
		public string AppVersion { get => _appVersion; set => SetProperty(ref _appVersion, value); }
		public string AppReleaseDate { get => _appReleaseDate; set => SetProperty(ref _appReleaseDate, value); }
		public string Store { get => _store; set => SetProperty(ref _store, value); }

		#endregion

		#region Commands

		public ICommand HiddenCommand { get; }
		public ICommand LinkCommand { get; }

		#endregion

		#region Actions

		/// <summary>
		/// Launch the url for the link clicked
		/// </summary>
		/// <param name="data"></param>
		private void LinkAction(object data)
		{
			// Only link payloads carrying a non-empty href are opened; any other payload is logged
			// and ignored.
			if (data is LinkData linkData)
			{
				var url = linkData.GetAttributeValue("href");
				if (!string.IsNullOrEmpty(url))
				{
					_deviceService.LaunchUriAsync(url);
				}
			}
			else
			{
				GarmeRia.Core.Log.Error("Unexpected object in SettingsAboutViewModel is not a LinkData");
			}
		}

		/// <summary>
		/// Execute the hidden command
		/// </summary>
		private object _clickCountLock = new object();
		private void HiddenAction()
		{
			try
			{
				if (!_enteringApp)
				{
					bool wasFirstTap = false;
					bool wasLastTap = false;
					bool hitClickGoal = false;

					lock (_clickCountLock)
					{
						// Both flags start true on the first tap of a sequence so any leftover
						// reset timer is cancelled before a new one is started below.
						wasFirstTap = wasLastTap = _clickCount == 0;

						_clickCount++;

						hitClickGoal = _clickCount == CLICKS_NEEDED;

						GarmeRia.Core.Log.Info($"Special Click {_clickCount}");

						//If this is the last click to get us where we need to go
						//then allow the other thread to change _clickCount
						if (hitClickGoal)
						{
							wasLastTap = true;
							_enteringApp = true;
						}
					}

					//If this is the first tap in the sequence
					//cancel the current counter that may incomplete
					if (wasLastTap && _cancelationSource != null)
					{
						_cancelationSource.Cancel();
						_cancelationSource = null;
					}

					if (wasFirstTap)
					{
						// A first tap arrives with the source already cleared above, so a source
						// still present here means the counter state is inconsistent; the throw is
						// caught and logged by the outer catch.
						if (_cancelationSource != null)
						{
							var msg = "_cancelationSource should be null in this method";
							GarmeRia.Core.Log.Error(msg);
							throw new ArgumentException(msg);
						}

						_cancelationSource = new CancellationTokenSource();
						// Starts a 15000 ms window from the first tap; all ten taps must land
						// before it elapses, otherwise the count drops back to zero and the next
						// tap starts a new window.
						Task t = Task.Run(async () =>
						{
							try
							{
								// The delay is not given the token, so cancelling after the task
								// has started does not end this wait early.
								await Task.Delay(CLICK_TIME_SPAN_MS);

								//if we did not trigger a tap count then reset the click count
								if (!_enteringApp)
								{
									lock (_clickCountLock)
									{
										_clickCount = 0;
									}

									_cancelationSource = null;
								}
							}
							catch (Exception ex)
							{
								GarmeRia.Core.Log.Error("async crash", ex);
							}

						}, _cancelationSource.Token);
					}

					// Only the tap that makes the count exactly equal to CLICKS_NEEDED gets here,
					// so the developer view is loaded once per sequence.
					if (hitClickGoal)
					{
						GarmeRia.Core.Log.Info($"Enter Developer View");

						_cancelationSource?.Cancel();
						_cancelationSource = null;


						// The tap may be handled off the UI thread, and loading a page body must
						// happen on it.
						ThreadHelper.ForceOnUiThread(() =>
						{
							var developerView = _viewFactory.GetView<DeveloperViewModel>(vm => { });
							PageController.LoadBody(developerView);
						});
					}
				}
			}
			catch (Exception ex)
			{
				GarmeRia.Core.Log.Error("Crash in action", ex);
			}
		}

		#endregion
	}
}
