/*
 * Shows the app version and release date, opens tapped links, and hides an entrance to the
 * developer view behind repeated taps. HiddenCommand counts the taps. The first tap starts a
 * 15-second window on a background task, and reaching ten taps within that window opens the
 * developer view, after which further taps are ignored. If the window ends first, the count drops
 * back to zero. The tap count is shared with the background task under _clickCountLock, and
 * _cancelationSource holds the pending reset so that it can be cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using GarmeRia.UI.Common.Helpers;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class SettingsAboutViewModel : CatiBodyViewModelBase
    {

        #region Data
        /// <summary>
        /// Length of the tap window in milliseconds, counted from the first tap of a sequence.
        /// </summary>
        private const int CLICK_TIME_SPAN_MS = 15000;
        private const int CLICKS_NEEDED = 10;
        /// <summary>
        /// Guards _clickCount, which is written both by the tap handler and by the delayed reset
        /// task.
        /// </summary>
        private object _clickCountLock = new object();
        private string _appVersion;
        private string _appReleaseDate;
        private readonly IViewFactory _viewFactory;
        private readonly IMessagingService _messagingService;
		private readonly IDeviceService _deviceService;

        private int _clickCount = 0;
        private CancellationTokenSource _cancelationSource;
        /// <summary>
        /// Set once the tenth tap is reached. From then on HiddenAction does nothing, and the
        /// delayed reset leaves the count alone.
        /// </summary>
        private bool _enteringApp;
        #endregion

        #region Properties
        public string AppVersion
        {
            get => _appVersion;
            set => SetProperty(ref _appVersion, value);
        }

        public string AppReleaseDate
        {
            get => _appReleaseDate;
            set => SetProperty(ref _appReleaseDate, value);
        }


		#endregion
		#region Commands

		public ICommand HiddenCommand { get; private set; }
		public ICommand LinkCommand { get; private set; }


		

		#endregion

		#region Constructors

		public SettingsAboutViewModel(
            IViewFactory viewFactory,
			IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
			IDeviceService deviceService
			)
			: base(msgService, enumeratorService, networkService, surveySyncController)
		{
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_messagingService = msgService ?? throw new ArgumentNullException(nameof(msgService));
			_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));

			HiddenCommand = new Command(execute: () =>
            {
                HiddenAction();
            });

            LinkCommand = new Command(
                execute: (data) =>
                {
                    LinkAction(data);
                });
        }
        #endregion


        public override void OnAppearing ()
        {
            base.OnAppearing();
            

            // For example, a display version of "2.1" and a version of "45" give "2.1 (45)". The
            // release date is null when ReleaseDate is null; otherwise it is formatted
            // day-month-year.
            AppVersion = $"{CatiApp.Config.AppVersionDisplay} ({CatiApp.Config.AppVersion})";
            AppReleaseDate = CatiApp.Config.ReleaseDate?.ToString("dd-MM-yyyy");
		}

		public override bool OnBackButton ()
		{
            var view = this._viewFactory.GetView<SettingsHomeViewModel>();
            this.PageController.LoadBody(view);
            return true;
		}

		#region Actions
		/// <summary>
		/// Only a LinkData with a non-empty href is launched. The launch task is not awaited, so
		/// its result is ignored.
		/// </summary>
		private void LinkAction(object data)
		{
			var linkData = data as LinkData;
			if (linkData != null)
			{
				var href = linkData.GetAttributeValue(HtmlHelper.ATTRIBUTE_HREF);
				if (!String.IsNullOrEmpty(href))
				{
					_deviceService.LaunchUriAsync(href);
				}
			}
			else
			{
				Log.Error("Unexpected object in SettingsAboutViewModel is not a LinkData");
			}
		}

		private void HiddenAction()
        {
            try
            {
                if (!_enteringApp)
                {
                    bool isDead = false;
                    bool isFirst = false;
                    bool isEnteringDeverloperView = false;

                    lock (_clickCountLock)
                    {
                        // A count of zero means this tap starts a new sequence, and isDead then
                        // marks that any earlier reset source should be cancelled and cleared.
                        isDead = isFirst = _clickCount == 0;

                        _clickCount++;
                        // The count is compared for equality with CLICKS_NEEDED. For example, taps
                        // 1 to 9 only increment it, and the tenth tap makes this true.
                        isEnteringDeverloperView = _clickCount == CLICKS_NEEDED;

                        Log.Info($"Special Click {_clickCount}");

                        if (isEnteringDeverloperView)
                        {
                            isDead = true;
                            _enteringApp = true;
                        }
                    }


                    if (isDead && _cancelationSource != null)
                    {
                        _cancelationSource.Cancel();
                        _cancelationSource = null;
                    }

                    // Only the first tap of a sequence starts the reset task. Any previous source
                    // has already been cancelled and cleared above, so a non-null one here throws,
                    // and the outer catch logs it.
                    if (isFirst)
                    {
                        if (_cancelationSource != null)
                        {
                            var msg = "_cancelationSource should be null in this method";
                            Log.Error(msg);
                            throw new ArgumentException(msg);
                        }
                        _cancelationSource = new CancellationTokenSource();
                        // The task waits the full window and then zeroes the count under the lock,
                        // unless the developer view is being entered, so the next tap starts a new
                        // sequence. The source's token is passed to Task.Run.
                        Task.Run(async () =>
                        {
                            try
                            {
                                await Task.Delay(CLICK_TIME_SPAN_MS);

                                if (!_enteringApp)
                                {
                                    lock (_clickCountLock)
                                    {
                                        _clickCount = 0;
                                    }

                                    _cancelationSource = null;
                                }
                            }
                            catch (Exception x)
                            {
                                Log.Error("async crash", x);
                            }
                        }, _cancelationSource.Token);
                    }

                    // The pending reset source is cancelled and cleared before switching to the
                    // developer view, which is loaded through ThreadHelper.ForceOnUiThread.
                    if (isEnteringDeverloperView)
                    {
                        Log.Info("Enter Developer View");
                        _cancelationSource?.Cancel();
                        _cancelationSource = null;

                        ThreadHelper.ForceOnUiThread(() =>
                        {
                            var view = _viewFactory.GetView<DeveloperViewModel>(
                                vm =>
                                {
                                });
                            PageController.LoadBody(view);
                        });
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception in the handler is logged and not rethrown, including the one
                // thrown for a leftover cancellation source.
                GarmeRia.Core.Log.Error("Crash in action", x);
            }
        }
        #endregion
    }
}
