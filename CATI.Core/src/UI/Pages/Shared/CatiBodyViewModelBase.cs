/*
 * Base view model for body views: it exposes the app version, the release strings and the
 * enumerator's email for binding, tracks internet connectivity while the view is shown, and builds
 * the logout and info dialogs. OnAppearing subscribes to connectivity messages and seeds
 * HasInternet, and OnDisappearing unsubscribes, so the handler runs only between those two calls.
 * NotYouCommand awaits CreateLogoutDialogAsync and shows its result. That method picks a dialog
 * with a Sync Now option when the sync controller reports pending transfers, and a plain
 * confirmation otherwise. In both dialogs the Logout button closes the dialog and sends a LogOut
 * app action message instead of logging out here.
 */
using System;
using System.Threading.Tasks;
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public class CatiBodyViewModelBase : CatiViewModelBase
    {
        private readonly Info _info;
        private readonly IMessagingService _msgService;
        private readonly EnumeratorService _enumeratorService;
        private readonly NetworkService _networkService;
        private readonly SurveySyncController _surveySyncController;

        /// <summary>
        /// Backing field for HasInternet. It changes only through the property's private setter, so
        /// SetProperty handles every update.
        /// </summary>
        private bool _hasInternet;

        public int AppVers => CatiApp.Config.AppVersion;
        public string AppReleaseNumber => AppConsts.APP_RELEASE_NUMBER;
        public string AppReleaseName => "Fox";
        public string AppPatchName => "Apricot";
        /// <summary>
        /// Only the first character of the patch name is used, so "Fox" and "Apricot" give "Fox -
        /// A".
        /// </summary>
        public string AppReleaseString => $"{AppReleaseName} - {AppPatchName[0]}";
        public string Email => _enumeratorService.EnumeratorInfo.Email;

        public bool IsDebug => CatiApp.Config.Debug;

        public CatiBodyViewModelBase(Info info, IMessagingService msgService, EnumeratorService enumeratorService,
            NetworkService networkService, SurveySyncController surveySyncController)
        {
            // Each dependency is checked, so a null argument fails at construction instead of at
            // first use.
            _info = info ?? throw new ArgumentNullException(nameof(info));
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(EnumeratorService));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _surveySyncController =
                surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));

            // Both commands wrap the async actions in lambdas, so executing a command starts the
            // action without waiting for it to finish.
            NotYouCommand = new Command(async () => await NotYouActionAsync());
            NoVersionCommand = new Command(async () => await NoVersionActionAsync());
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The subscription is keyed on this instance, which lets the Unsubscribe in
            // OnDisappearing remove it when the view goes away.
            _msgService.Subscribe<DeviceEventNetworkConnectivityMessage>(this, DeviceEventNetworkConnectivityHandler);
            // Seeds the flag from the service's current value, so the binding is right before any
            // connectivity message arrives.
            HasInternet = _networkService.HasInternet;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            _msgService.Unsubscribe<DeviceEventNetworkConnectivityMessage>(this);
        }

        #region Action

        public System.Windows.Input.ICommand NotYouCommand { get; }
        public System.Windows.Input.ICommand NoVersionCommand { get; }

        #endregion

        #region property

        /// <summary>
        /// Bindable connectivity flag. It is written on appearing and from the connectivity
        /// handler, which sets it on the UI thread.
        /// </summary>
        public bool HasInternet
        {
            get => _hasInternet;
            private set => SetProperty(ref _hasInternet, value);
        }
        #endregion

        /// <summary>
        /// Returns the view for the logout dialog. The caller has to show it, as NotYouActionAsync
        /// does with Page.ShowCustomAlert.
        /// </summary>
        public async Task<View> CreateLogoutDialogAsync()
        {
            // When transfers are pending, the user gets the dialog that offers to sync before
            // logging out.
            if (await _surveySyncController?.HasPendingTransfersAsync())
                return CreateLogoutSyncDialog();

            // Plain confirmation: Cancel and the dismiss action only close the dialog, and Logout
            // closes it and then sends the LogOut message.
            return Alerts.CreateDoubleButtonDialogWithBackground(Page,
                    Translate.GetTranslation("dialog.confirm_logout", "Confirm Logout"),
                    Translate.GetTranslation("dialog.confirm_logout_msg", "Do you want to continue?"),
                    "DialogLogout", QuickTranslate.DialogCancel, QuickTranslate.DialogLogout,
                    Alerts.CreateDialogCloseAction(Page), Alerts.CreateDialogCloseAction(Page, () =>
                        _msgService.Send(new AppActionMessage(AppAction.LogOut))),
                    Alerts.CreateDialogCloseAction(Page), "Start", true);
        }
        /// <summary>
        /// Builds the pending-sync logout dialog: an HTML warning above a 2x2 grid with Close and
        /// Sync Now in the top row and Logout across the bottom row.
        /// </summary>
        private View CreateLogoutSyncDialog()
        {
            var body = Translate.GetTranslation("dialog.logout_msg_html",
                "<strong>Are you sure you want to logout?</strong><br />\nPlease note that if you have been working offline, some of the <strong>un-synced data</strong> will be erased from this device once you logout.<br />\nTo sync entries, please press \"Sync Now\"<br />\nDo you want to continue with logging out?<br />Press \"Logout\"");

            // Two equal star columns split the top row between two buttons. The auto-height rows
            // size to the buttons.
            var g = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 10,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                    {Width = GridLength.Star},
                    new ColumnDefinition()
                    {Width = GridLength.Star}
                },
                RowDefinitions =
                {
                    new RowDefinition()
                    {Height = GridLength.Auto},
                    new RowDefinition()
                    {Height = GridLength.Auto}
                }
            };

            // Children.Add takes the view, then the column and row, so Close goes in column 0, row
            // 0.
            g.Children.Add(new Button
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = AppResourceConstants.ButtonNotPreferredColor,
                TextColor = AppResourceConstants.PrimaryWhite,
                Text = QuickTranslate.DialogClose,
                Command = new Command(Alerts.CreateDialogCloseAction(Page)),
                Margin = new Thickness(15, 0)
            }, 0, 0);

            // Column 1, row 0. The dialog closes first and then the SyncEntries message is sent.
            g.Children.Add(new Button
            {
                BackgroundColor = AppResourceConstants.PrimaryRed,
                VerticalOptions = LayoutOptions.Center,
                TextColor = AppResourceConstants.PrimaryWhite,
                Text = QuickTranslate.DialogSyncNow,
                Command = new Command(Alerts.CreateDialogCloseAction(Page, () =>
                    _msgService.Send(new AppActionMessage(AppAction.SyncEntries)))),
                Margin = new Thickness(15, 0)
            }, 1, 0);

            var logoutButton = new Button
            {
                BackgroundColor = AppResourceConstants.ButtonProceedColor,
                VerticalOptions = LayoutOptions.Center,
                TextColor = AppResourceConstants.PrimaryWhite,
                Text = QuickTranslate.DialogLogout,
                Command = new Command(Alerts.CreateDialogCloseAction(Page, () =>
                    _msgService.Send(new AppActionMessage(AppAction.LogOut)))),
                Margin = new Thickness(15, 0)
            };
            // Row 1 with a span of 2 and the default column 0 lets Logout fill the whole bottom
            // row.
            Grid.SetRow(logoutButton, 1);
            Grid.SetColumnSpan(logoutButton, 2);
            g.Children.Add(logoutButton);

            // The warning is rendered as HTML and placed in a ScrollView, so a long translated
            // message scrolls instead of pushing the buttons off the dialog.
            var label = new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                Html = body,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(0, 5, 0, 5)
            };

            var cc = Alerts.CreateDialogCatiBase(Page,
                Translate.GetTranslation("dialog.confirm_logout", "Confirm Logout"), "DialogLogout",
                new ScrollView
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                    Padding = new Thickness(0, 0, 10, 0),
                    Content = label
                }, g,
                () =>
                {
                    // The dialog's own close action only writes a log entry and sends no app
                    // action.
                    Log.Info("Close Action");
                }, true);

            // The dialog is wrapped in the shared background container, in the same way as
            // NoVersionActionAsync.
            var ret = Alerts.CreateDialogBackground();
            ret.Content = cc;

            return ret;
        }

        /// <summary>
        /// Executed through NotYouCommand. It awaits the pending-transfer check before showing the
        /// chosen dialog.
        /// </summary>
        private async Task NotYouActionAsync()
        {
            var content = await CreateLogoutDialogAsync();
            Page.ShowCustomAlert(content);
        }

        /// <summary>
        /// The work here is synchronous. It returns a completed Task so that NoVersionCommand can
        /// await it like the other action.
        /// </summary>
        private Task NoVersionActionAsync()
        {
            // The info dialog shows the app HTML from the injected Info object in a web view
            // dialog.
            var html = _info.GetAppHtml();

            var cc = Alerts.CreateWebviewDialog(Page, Translate.GetTranslation("log.info", "Info"), "DialogBase", html, null, null, true);
            cc.NavHeight = 4;

            var circ = Alerts.CreateDialogBackground();
            circ.Content = cc;

            Page.ShowCustomAlert(circ);

            return Task.CompletedTask;
        }
        /// <summary>
        /// Runs on whatever thread delivers the message. Only the property update is sent to the UI
        /// thread.
        /// </summary>
        private void DeviceEventNetworkConnectivityHandler(IMessagingService msgService, DeviceEventNetworkConnectivityMessage msg)
        {
            // An unchanged value is ignored, so repeated messages with the same state do not queue
            // UI-thread work.
            if (HasInternet != msg.HasInternet)
            {
                // The new value is copied into a local, and the UI-thread lambda captures that
                // local instead of reading the message later.
                var hasInternetNew = msg.HasInternet;
                ThreadHelper.RunOnUiThread(() =>
                {
                    HasInternet = hasInternetNew;
                });
            }
        }
    }
}
