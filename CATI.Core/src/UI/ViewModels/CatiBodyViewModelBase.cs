/*
 * Shared base for body view models that adds network status, app and user info for binding, and a
 * logout flow. OnAppearing subscribes to connectivity messages and seeds HasInternet from
 * NetworkService, and OnDisappearing unsubscribes, so updates arrive only while the page is shown.
 * NotYouCommand builds a dialog with CreateLogoutDialogAsync and shows it on the page. When the
 * sync controller reports pending transfers, the dialog offers Close, Sync Now or Logout;
 * otherwise it is a plain cancel or logout confirmation. Logout and sync are requested by sending
 * AppActionMessage through the messaging service, not carried out here.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
	public class CatiBodyViewModelBase : CatiViewModelBase
	{
#region Backing Variables
		/// <summary>
		/// Backs HasInternet. It is written in OnAppearing, and by the connectivity handler on the
		/// UI thread.
		/// </summary>
		private bool               _hasInternet;
		private readonly IMessagingService      _msgService;
		private readonly EnumeratorService      _enumeratorService;
		private readonly NetworkService         _networkService;
		private readonly SurveySyncController   _surveySyncController;
#endregion

#region Properties


		/// <summary>
		/// These four are computed on every read from CatiApp.Config and the enumerator service and
		/// raise no change notification of their own.
		/// </summary>
		public int      AppVers         => CatiApp.Config.AppVersion;
		public string   AppVersDisplay  => CatiApp.Config.AppVersionDisplay;
		public string   Email           => _enumeratorService.EnumeratorInfo.Email;
		public bool     IsDebug         => CatiApp.Config.Debug;

#endregion
#region Constructor
		public CatiBodyViewModelBase(IMessagingService      msgService, 
									      EnumeratorService      enumeratorService,
									      NetworkService         networkService,
									      SurveySyncController   surveySyncController)
		{
			_msgService           = msgService ?? throw new ArgumentNullException(nameof(msgService));
			_enumeratorService    = enumeratorService ?? throw new ArgumentNullException(nameof(EnumeratorService));
			_networkService       = networkService ?? throw new ArgumentNullException(nameof(networkService));
			_surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));

			// Created in the constructor, so the command exists before the page appears.
			NotYouCommand = new Command(async () => await NotYouActionAsync());
		}
#endregion

		public override void OnAppearing()
		{
			base.OnAppearing();
			// The subscriber key is this instance, matching the Unsubscribe call in
			// OnDisappearing.
			_msgService.Subscribe<DeviceEventNetworkConnectivityMessage>(this, DeviceEventNetworkConnectivityHandler);

			// Seeds the current state, since the messages only report changes that happen after
			// subscribing.
			HasInternet = _networkService.HasInternet;
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			// From here on, connectivity messages no longer update HasInternet until the page
			// appears again.
			_msgService.Unsubscribe<DeviceEventNetworkConnectivityMessage>(this);
		}

#region Binding Properties
		public ICommand NotYouCommand { get; }

		public bool HasInternet
		{
			get => _hasInternet;
			// Private setter: only OnAppearing and the connectivity handler change this value.
			private set { SetProperty(ref  _hasInternet, value); }
		}
#endregion

#region Actions
		/// <summary>
		/// Picks the dialog by sync state. If transfers are still pending, it returns the
		/// three-button sync dialog; otherwise it returns a two-button confirmation whose Logout
		/// action sends the logout message.
		/// </summary>
		public async Task<View> CreateLogoutDialogAsync()
		{
			if (await _surveySyncController?.HasPendingTransfersAsync())
			{
				return CreateLogoutSyncDialog();
			}
			
			// Local function used only as the Logout button's close action; it sends
			// AppAction.LogOut with a null payload.
			void NotifyLogout()
			{
				_msgService.Send(new AppActionMessage(AppAction.LogOut, null));
			}

			// Arguments by position: page, title, message, dialog id, cancel text, logout text,
			// then three close actions. Only the second close action carries NotifyLogout; the
			// other two just close the dialog.
			return Alerts.CreateDoubleButtonDialogWithBackground(Page,
				Translate.GetTranslation("dialog.confirm_logout", "Confirm Logout"),
				Translate.GetTranslation("dialog.confirm_logout_msg", "Do you want to continue?"),
				"DialogLogout",
				QuickTranslate.DialogCancel,
				QuickTranslate.DialogLogout,
				Alerts.CreateDialogCloseAction(Page),
				Alerts.CreateDialogCloseAction(Page, NotifyLogout),
				Alerts.CreateDialogCloseAction(Page),
				"Start");
		}

		/// <summary>
		/// Builds the pending-transfer dialog: an HTML warning inside a scroll view above a button
		/// grid, wrapped in a background ContentView that the caller shows.
		/// </summary>
		private View CreateLogoutSyncDialog()
		{
			// Looks up a translated HTML message by key, with the English HTML as the fallback
			// text.
			string syncMessage = Translate.GetTranslation("dialog.logout_msg_html",
				"<strong>Are you sure you want to logout?</strong>" +
				"<br /><br />Please note that if you have been working offline, some of the <strong>un-synced data</strong> will be erased from this device once you logout." +
				"<br /><br />To sync entries, please press \"Sync Now\"" +
				"<br /><br />Do you want to continue with logging out?" +
				"<br />Press \"Logout\"");

			// Two equal-width columns and two auto-height rows. Close sits at column 0, row 0 (no
			// position given). Sync Now sits at column 1, row 0. Logout spans both columns of row
			// 1 (left 0, right 2, top 1, bottom 2).
			Grid grid = new Grid
			{
				VerticalOptions = LayoutOptions.Start,
				RowSpacing      = 10,
				Padding         = new Thickness(0),
				Margin          = new Thickness(0),

				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
				},
				Children =
				{
					new Button
					{
						// Close only dismisses the dialog.
						VerticalOptions = LayoutOptions.Center,
						BackgroundColor = AppResourceConstants.ButtonNotPreferredColor,
						TextColor       = AppResourceConstants.PrimaryWhite,
						Text            = QuickTranslate.DialogClose,
						Command         = new Command(Alerts.CreateDialogCloseAction(Page)),

						Margin = new Thickness(15, 0)
					},
					{
						new Button
						{
							VerticalOptions = LayoutOptions.Center,
							BackgroundColor = AppResourceConstants.PrimaryRed,
							TextColor       = AppResourceConstants.PrimaryWhite,
							Text            = QuickTranslate.DialogSyncNow,
							Command         = new Command(Alerts.CreateDialogCloseAction(Page, () =>
							                                                                   {
								                                                                   // Sync Now asks for a sync through the messaging
								                                                                   // service; it sends no logout.
								                                                                   _msgService.Send(new AppActionMessage(AppAction.SyncEntries, null));
							                                                                   })),

							Margin = new Thickness(15, 0)
						},
						1,    //column
						0     //row
					},
					{
						new Button
						{
							VerticalOptions = LayoutOptions.Center,
							BackgroundColor = AppResourceConstants.ButtonProceedColor,
							TextColor       = AppResourceConstants.PrimaryWhite,
							Text            = QuickTranslate.DialogLogout,
							Command         = new Command(Alerts.CreateDialogCloseAction(Page, () =>
							                                                                   {
								                                                                   // Logout sends the same AppAction.LogOut message as
								                                                                   // the plain confirmation dialog.
								                                                                   _msgService.Send(new AppActionMessage(AppAction.LogOut, null));
							                                                                   })),

							Margin = new Thickness(15, 0)
						},
						0,    //left
						2,    //right
						1,    //top
						2     //bottom
					}
				}
			};

			View labelHtml = new LabelHtmlSimple
			{
				HorizontalOptions     = LayoutOptions.Fill,
				VerticalOptions       = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment   = TextAlignment.Start,

				Html          = syncMessage,
				LineBreakMode = LineBreakMode.WordWrap,
				Margin        = new Thickness(0, 5, 0, 5)
			};

			// Passes the title, the dialog id, the scrollable HTML content, the button grid, and a
			// close callback that only writes a log line.
			DialogCatiBase dialog = Alerts.CreateDialogCatiBase(Page,
			                                                    Translate.GetTranslation("dialog.confirm_logout", "Confirm Logout"),
			                                                    "DialogLogout",
			                                                    new ScrollView
			                                                    {
				                                                    Margin              = new Thickness(0, 0, 0, 0),
				                                                    HorizontalOptions   = LayoutOptions.Fill,
				                                                    VerticalOptions     = LayoutOptions.Fill,
				                                                    VerticalScrollBarVisibility = ScrollBarVisibility.Always,
				                                                    Padding             = new Thickness(0,0,10,0),
				                                                    Content             = labelHtml
			                                                    }, 
			                                                    grid, 
			                                                    () => GarmeRia.Core.Log.Info("Close Action"));

			// The dialog is placed inside a background view, and that wrapper is what the caller
			// shows.
			ContentView cv = Alerts.CreateDialogBackground();
			cv.Content     = dialog;

			return cv;
		}

		private async Task NotYouActionAsync()
		{
			View viewDialog = await CreateLogoutDialogAsync();
			// Shows whichever dialog CreateLogoutDialogAsync chose as a custom alert on the
			// current page.
			Page.ShowCustomAlert(viewDialog);
		}
#endregion

#region Delegate Functions
		/// <summary>
		/// Acts only when the reported state differs from HasInternet. The new value is copied into
		/// a local and assigned on the UI thread through ThreadHelper, since HasInternet raises
		/// binding notifications.
		/// </summary>
		private void DeviceEventNetworkConnectivityHandler(IMessagingService messagingService, DeviceEventNetworkConnectivityMessage msg)
		{
			if (HasInternet != msg.HasInternet)
			{
				bool hasInternetNew = msg.HasInternet;
				ThreadHelper.RunOnUiThread(()=> HasInternet = hasInternetNew);
			}

		}
#endregion
	}
}
