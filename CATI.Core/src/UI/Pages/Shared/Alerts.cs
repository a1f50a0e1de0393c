/*
 * Extension methods on PageBase that build modal dialogs, show them through page.ShowCustomAlert,
 * and run permission checks. Most public Show* methods only choose a style resource key and hand
 * off to ShowSingleButtonDialog or ShowDoubleButtonDialog. Those wrap a dialog view in a padded
 * backdrop ContentView from CreateDialogBackground before showing it. Every button, cancel and
 * close command is built through CreateDialogCloseAction, so pressing it hides the current alert
 * and then runs the caller's optional callback. The Create* methods return views without showing
 * them, and each permission method builds its own ApprovePermissions for the given services.
 */
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Tasks;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public static class Alerts
    {
        #region Permissions dialog

        /// <summary>
        /// Reports whether the permissions are already granted, using a fresh ApprovePermissions;
        /// it only checks and never starts a request flow.
        /// </summary>
        public static async Task<bool> CheckPermissionsAsync(
            this PageBase page,
            IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions)
        {
            ApprovePermissions approvePermissions = new ApprovePermissions(page, deviceService, audioRecordingPermissions);

            var ret = await CheckPermissionsAsync(page, approvePermissions);
            return ret;            
        }


        private static async Task<bool> CheckPermissionsAsync(
                    this PageBase page,
            ApprovePermissions approvePermissions)
        {
            var result = await approvePermissions.HasPermissionsAsync();
            return result;
        }


        /// <summary>
        /// Checks permissions and, only when they are missing, runs the long request flow and then
        /// checks again on the same ApprovePermissions instance. The returned value therefore
        /// reflects the permission state after the flow has finished, not what the user chose
        /// inside it. onEnd is passed to the long flow as is.
        /// </summary>
        public static async Task<bool> CheckAndRequestPermissionsAsync(
            this PageBase page,
            IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions,
            Action onEnd = null)
        {
            ApprovePermissions approvePermissions = new ApprovePermissions(page, deviceService, audioRecordingPermissions);

            var retValue = await CheckPermissionsAsync(page, approvePermissions);

            if (!retValue)
            {
                // Awaiting the flow before the second check keeps the recheck from running while
                // the request is still in progress.
                await approvePermissions.CheckAndRequestPermissionsLongFlowAsync(onEnd);

                retValue = await CheckPermissionsAsync(page, approvePermissions);
            }

            return retValue;
        }

        /// <summary>
        /// Runs the short request flow and returns no result; the end callback it supplies clears
        /// page.IsBusy, so a busy state set before the call is reset when the flow ends.
        /// </summary>
        public static async Task RequestPermissionsShortAsync(
            this PageBase page,
            IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions,
            Action onEnd = null)
        {
            ApprovePermissions approvePermissions = new ApprovePermissions(page, deviceService, audioRecordingPermissions);

            await approvePermissions.CheckAndRequestPermissionsShortFlowAsync(onEnd: () =>
            {
                // The IsBusy change is marshalled to the UI thread whatever thread the flow calls
                // back on.
                ThreadHelper.RunOnUiThread(() =>
                {
                    page.IsBusy = false;
                });
            });
        }

        #endregion

        /// <summary>
        /// Asks whether to open the system location settings. Yes is the accept text and becomes
        /// the right button; No is the deny text on the left button, which only hides the alert.
        /// </summary>
        public static void RequestLocationServiceStart(
            this PageBase page,
            ILocationService locationService)
        {
            page.ShowAcceptDenyErrorDialog(QuickTranslate.DialogError,
                Translate.GetTranslation("survey.dialog_gps_off", "Your location services are not on. Would you like to go to the location settings to turn them on?"),
                QuickTranslate.DialogYes,
                QuickTranslate.DialogNo,
                () => // Right Button Action - Show system location settings
                {
                    // When this runs, the wrapping close action has already hidden the alert. If
                    // OpenLocationSettings returns false, the generic unexpected-error dialog is
                    // shown in its place.
                    if (locationService.OpenLocationSettings())
                        page.HideAlert();
                    else
                    {
                        ShowUnexpectedError(page);
                    }
                });
        }

        /// <summary>
        /// Dialog that shows a network error for a failed response. 
        /// </summary>
        ///<param name="page"></param>
        ///<param name="resp"></param>
        /// <param name="networkErrorMsg"> </param>
        /// <param name="genericNetworkError"></param>
        /// <param name="onClosedAction"></param>
        /// <returns>True if an error was shown</returns>
        public static bool ShowNetworkError(
            this PageBase page,
            IResponse resp,
            string networkErrorMsg = null,
            string genericNetworkError = null, Action onClosedAction = null)
        {
            // A missing or successful response is logged with the current stack trace and still
            // produces the generic network error dialog, but returns false, unlike the other two
            // branches.
            if (resp == null || resp.IsSuccess())
            {
                Log.Error($"ShowNetworkError was called with no resp or a successful resp (resp is {resp?.ToString() ?? "missing"}). {Environment.StackTrace}");
                // onClosedAction is passed as both the confirm and the close callback, so it runs
                // whichever of the two buttons dismisses the dialog.
                ShowConfirmErrorDialog(page,
                    QuickTranslate.DialogError,
                    QuickTranslate.DialogNetworkErrorGeneric,
                    QuickTranslate.DialogOk, onClosedAction, onClosedAction);
                return false;
            }
            // A transport-level exception takes priority. Its message is networkErrorMsg, falling
            // back to the generic text when that is null or empty.
            if (resp.NetworkEx != null)
            {
                var msg = (string.IsNullOrEmpty(networkErrorMsg))
                    ? QuickTranslate.DialogNetworkErrorGeneric
                    : networkErrorMsg;

                ShowConfirmErrorDialog(page,
                    QuickTranslate.DialogError,
                    msg,
                    QuickTranslate.DialogOk, onClosedAction, onClosedAction);
                return true;
            }

            // Any other failure uses genericNetworkError, which falls back only when null, so an
            // empty string is shown as an empty message.
            var generalMsg = (genericNetworkError == null)
                ? QuickTranslate.DialogNetworkErrorGeneric
                : genericNetworkError;
            ShowConfirmErrorDialog(page,
                QuickTranslate.DialogError,
                generalMsg,
                QuickTranslate.DialogOk, onClosedAction, onClosedAction);
            return true;
        }

        /// <summary>
        /// Displays the dialog that shows that the error was unexpected. 
        /// </summary>
        /// <param name="page">The <see cref="PageBase"/> on which the dialog is shown.</param>
        /// <param name="msg">The message shown.</param>
        /// <param name="onClosedAction">Optional action executed on dialog close.</param>
        /// <returns>True if an error was shown.</returns>
        public static bool ShowUnexpectedError(
            this PageBase page,
            string msg = null, Action onClosedAction = null)
        {
            // A null msg is replaced by the translated unexpected-error text; the method returns
            // true on every call.
            ShowConfirmErrorDialog(page,
                QuickTranslate.DialogError,
                msg ?? QuickTranslate.DialogUnexpectedError,
                QuickTranslate.DialogOk, onClosedAction, onClosedAction);
            return true;
        }

        /// <summary>
        /// Accept and deny are passed to ShowDoubleButtonDialog as the right and left buttons. The
        /// three AcceptDeny variants differ only in style key, and only the Warn variant lets the
        /// caller choose the message alignment.
        /// </summary>
        public static void ShowAcceptDenyInfoDialog(
        this PageBase page,
        string title,
        string msg,
        string acceptText = null,
        string denyText = null,
        Action onAcceptAction = null,
        Action onDenyAction = null,
        Action onCloseAction = null,
        bool showCloseButton = true)
        {
            ShowDoubleButtonDialog(page, title, msg, denyText, acceptText, onDenyAction, onAcceptAction, onCloseAction, "DialogAcceptDenyInfo", "Start", showCloseButton);
        }

        public static void ShowAcceptDenyWarnDialog(
            this PageBase page,
            string title,
            string msg,
            string acceptText = null,
            string denyText = null,
            Action onAcceptAction = null,
            Action onDenyAction = null,
            Action onCloseAction = null,
            string messageHorizontalTextAlignment = "Start",
            bool showCloseButton = true)
        {
            ShowDoubleButtonDialog(page, title, msg, denyText, acceptText, onDenyAction, onAcceptAction, onCloseAction, "DialogAcceptDenyWarn", messageHorizontalTextAlignment, showCloseButton);
        }

        public static void ShowAcceptDenyErrorDialog(
            this PageBase page,
            string title,
            string msg,
            string acceptText = null,
            string denyText = null,
            Action onAcceptAction = null,
            Action onDenyAction = null,
            Action onCloseAction = null,
            bool showCloseButton = true)
        {
            ShowDoubleButtonDialog(page, title, msg, denyText, acceptText, onDenyAction, onAcceptAction, onCloseAction, "DialogAcceptDenyError", "Start", showCloseButton);
        }

        /// <summary>
        /// The three Confirm variants pass straight to ShowSingleButtonDialog with their own style
        /// key. A null confirmText later becomes the translated OK label, and only the Warn variant
        /// exposes message alignment.
        /// </summary>
        public static void ShowConfirmInfoDialog(
            this PageBase page,
            string title,
            string msg,
            string confirmText,
            Action onConfirmAction = null,
            Action onCloseAction = null,
            bool showCloseButton = true)
        {
            ShowSingleButtonDialog(page, title, msg, confirmText, onConfirmAction, onCloseAction, "DialogConfirmInfo", "Start", showCloseButton);
        }

        public static void ShowConfirmWarnDialog(
            this PageBase page,
            string title,
            string msg,
            string confirmText,
            Action onConfirmAction = null,
            Action onCloseAction = null,
            string messageHorizontalTextAlignment = "Start",
            bool showCloseButton = true)
        {
            ShowSingleButtonDialog(page, title, msg, confirmText, onConfirmAction, onCloseAction, "DialogConfirmWarn", messageHorizontalTextAlignment, showCloseButton);
        }

        public static void ShowConfirmErrorDialog(
            this PageBase page,
            string title,
            string msg,
            string confirmText,
            Action onConfirmAction = null,
            Action onCloseAction = null,
            bool showCloseButton = true)
        {
            ShowSingleButtonDialog(page, title, msg, confirmText, onConfirmAction, onCloseAction, "DialogConfirmError", "Start", showCloseButton);
        }

        /// <summary>
        /// This dialog can be used when a confirmation is needed for something that cannot be recovered from or will work out fine in none of the options picked.
        /// Do not use this dialog in place of a network error for example, where you can retry (which is also represented by the X button).
        /// </summary>
        /// <param name="page">The page that will be tied to this dialog</param>
        /// <param name="title">The user displayed title</param>
        /// <param name="msg">The user displayed description</param>
        /// <param name="showCloseButton">True - An X button is shown for closing the dialog</param>
        public static void ShowNoActionErrorDialog(
            this PageBase page,
            string title,
            string msg,
            bool showCloseButton = true)
        {
            // Uses the literal button text "OK" and no callbacks, so both the button and the X
            // only hide the alert.
            ShowSingleButtonDialog(page, title, msg, "OK", style: "DialogConfirmError", showCloseButton: showCloseButton);
        }

        /// <summary>
        /// Shows a loading dialog in the info style and returns the inner
        /// DialogCatiLoadingProgress, so the caller keeps a reference to the visible dialog rather
        /// than to its backdrop.
        /// </summary>
        public static DialogCatiLoadingProgress ShowLoadingDialogInfo(
            this PageBase page,
            string title,
            string msg,
            bool networkAvailable,
            string cancelText = null,
            Action onCancelAction = null,
            Action onCloseAction = null,
            bool showCloseButton = true)
        {
            var dialog = CreateLoadingDialogWithBackground(page, title, msg, "DialogConfirmInfo", networkAvailable, cancelText, onCancelAction, onCloseAction, showCloseButton);
            page.ShowCustomAlert(dialog);
            // The backdrop's Content is the DialogCatiLoadingProgress built in
            // CreateLoadingDialogWithBackground, so this cast yields that dialog and not null.
            return dialog.Content as DialogCatiLoadingProgress;
        }

        /// <summary>
        /// Same as ShowLoadingDialogInfo, but it uses the warn style key.
        /// </summary>
        public static DialogCatiLoadingProgress ShowLoadingDialogWarn(
            this PageBase page,
            string title,
            string msg,
            bool networkAvailable,
            string cancelText = null,
            Action onCancelAction = null,
            Action onCloseAction = null,
            bool showCloseButton = true)
        {
            var dialog = CreateLoadingDialogWithBackground(page, title, msg, "DialogConfirmWarn", networkAvailable, cancelText, onCancelAction, onCloseAction, showCloseButton);
            page.ShowCustomAlert(dialog);
            return dialog.Content as DialogCatiLoadingProgress;
        }

        /// <summary>
        /// Builds the mock action dialog but does not show it. The caller receives the backdrop
        /// view, whose binding context is set to the model so bindings also resolve on the wrapper.
        /// </summary>
        public static View ShowMockDialog(
            this PageBase page,
            string title,
            IList<MockActionItem> actions)
        {
            DialogCatiMockModel model = new DialogCatiMockModel()
            {
                HeaderText = title,
                ActionList = actions,
                CloseCommand = new Command(() =>
                {
                    // The close command hides the alert on the UI thread. It does not go through
                    // CreateDialogCloseAction and runs no extra callback.
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        page.HideAlert();
                    });
                }),
            };

            View mockView = new DialogCatiMock()
            {
                BindingContext = model
            };

            ContentView background = CreateDialogBackground(null);
            background.Content = mockView;
            background.BindingContext = mockView.BindingContext;
            return background;
        }

        /// <summary>
        /// Creates a dialog view, (whose background blocks all other controls from being interacted with) 
        /// that has a single button.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="title">Title - Error style</param>
        /// <param name="msg">Message -  Error Style</param>
        /// <param name="acceptText">Accept Button - Error style</param>
        /// <param name="onAcceptAction"></param>
        /// <param name="onClosedAction"></param>
        /// <param name="messageHorizontalTextAlignment"></param>
        /// <param name="showCloseButton">True - Show the X button in the top right corner to exit the dialog</param>
        public static void ShowSingleButtonDialog(
            this PageBase page,
            string title,
            string msg,
            string acceptText = null,
            Action onAcceptAction = null,
            Action onClosedAction = null,
            string style = "DialogBase",
            string messageHorizontalTextAlignment = "Start",
            bool showCloseButton = true)
        {
            // A null title becomes empty here. Further down, a null acceptText becomes the
            // translated OK label, and null callbacks still hide the alert because every command
            // is wrapped.
            ContentView dialog = CreateSingleButtonDialogWithBackground(page, title ?? "", msg, style, acceptText, onAcceptAction, onClosedAction, messageHorizontalTextAlignment, showCloseButton);
            page.ShowCustomAlert(dialog);
        }

        /// <summary>
        /// Creates a dialog view, (whose background blocks all other controls from being interacted with) 
        /// that has two buttons, one on the left and one on the right.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="title"></param>
        /// <param name="msg"></param>
        /// <param name="leftText"> Left Button Text</param>
        /// <param name="rightText">Right Button Text</param>
        /// <param name="leftAction">Left Button Action</param>
        /// <param name="rightAction">Right Button Action</param>
        /// <param name="onClosedAction">Optional X button action</param>
        /// <param name="messageHorizontalTextAlignment">Text alignment</param>
        /// <param name="showCloseButton"></param>
        public static void ShowDoubleButtonDialog(
            this PageBase page,
            string title,
            string msg,
            string leftText = null,
            string rightText = null,
            Action leftAction = null,
            Action rightAction = null,
            Action onClosedAction = null,
            string style = "DialogBase",
            string messageHorizontalTextAlignment = "Start",
            bool showCloseButton = true)
        {
            // A null title becomes empty here. A null left or right text becomes an empty button
            // label, and null actions still hide the alert because every command is wrapped.
            ContentView background = CreateDoubleButtonDialogWithBackground(page, title ?? "", msg, style, leftText, rightText, leftAction, rightAction, onClosedAction, messageHorizontalTextAlignment, showCloseButton);
            page.ShowCustomAlert(background);
        }

        /// <summary>
        /// Builds a base dialog without a backdrop and without showing it. Its body is a WebView
        /// rendering the given HTML string with a fixed height request of 300, and its Nav area is
        /// the caller's view.
        /// </summary>
        public static DialogCatiBase CreateWebviewDialog(
            this PageBase page,
            string title,
            string style,
            string html,
            View nav,
            Action onCloseAction,
            bool showCloseButton = true)
        {
            // The close command hides the current alert and then calls onCloseAction, which may be
            // null.
            Action closeAction = CreateDialogCloseAction(page, onCloseAction);
            HtmlWebViewSource htmlSource = new HtmlWebViewSource
            {
                Html = html
            };

            WebView webview = new WebView
            {
                Source = htmlSource,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 300
            };

            // Create Dialog View
            Xamarin.Forms.View dialogView = new DialogCatiBase()
            {
                Style = ApplicationExtension.GetResourceStyle(Application.Current, style),
                TitleText = title ?? string.Empty,
                CloseCommand = new Command(closeAction),
                CloseButtonIsVisible = showCloseButton,
                Body = webview,
                Nav = nav
            };

            return (DialogCatiBase)dialogView;
        }

        /// <summary>
        /// Same as CreateWebviewDialog, except that the body is any view the caller supplies; the
        /// style key is looked up in the application resources.
        /// </summary>
        public static DialogCatiBase CreateDialogCatiBase(
            this PageBase page,
            string title,
            string style,
            View body,
            View nav,
            Action onCloseAction,
            bool showCloseButton = true)
        {
            Action closeAction = CreateDialogCloseAction(page, onCloseAction);

            // Create Dialog View
            Xamarin.Forms.View dialogView = new DialogCatiBase()
            {
                Style = ApplicationExtension.GetResourceStyle(Application.Current, style),
                TitleText = title ?? string.Empty,
                CloseCommand = new Command(closeAction),
                CloseButtonIsVisible = showCloseButton,
                Body = body,
                Nav = nav
            };

            return (DialogCatiBase)dialogView;
        }

        /// <summary>
        /// Builds a loading dialog with title, message and network flag, but no cancel button and
        /// no backdrop, and does not show it; only the close command is wired.
        /// </summary>
        public static DialogCatiLoadingProgressBase CreateLoadingDialogBase(

            this PageBase page,
            string title,
            string msg,
            string style,
            bool networkAvailable,
            Action onCloseAction,
            bool showCloseButton = true)
        {
            Action closeAction = CreateDialogCloseAction(page, onCloseAction);

            // Create Dialog View
            DialogCatiLoadingProgressBase dialog = new DialogCatiLoadingProgressBase()
            {
                Style = ApplicationExtension.GetResourceStyle(Application.Current, style),
                TitleText = title ?? string.Empty,
                MessageText = msg ?? string.Empty,
                NetworkAvailable = networkAvailable,
                CloseCommand = new Command(closeAction),
                CloseButtonIsVisible = showCloseButton,
            };

            return dialog;
        }

        /// <summary>
        /// Unlike CreateLoadingDialogBase, this adds a cancel command that also hides the alert
        /// before running onCancelAction, and it wraps the dialog in the backdrop. A null
        /// cancelText is passed through unchanged.
        /// </summary>
        private static ContentView CreateLoadingDialogWithBackground(
            this PageBase page,
            string title,
            string msg,
            string style,
            bool networkAvailable,
            string cancelText = null,
            Action onCancelAction = null,
            Action onCloseAction = null,
            bool showCloseButton = true)
        {
            ContentView background = CreateDialogBackground(null);
            Action cancelAction = CreateDialogCloseAction(page, onCancelAction);
            Action closeAction = CreateDialogCloseAction(page, onCloseAction);

            // Create Dialog View
            View dialogView = new DialogCatiLoadingProgress()
            {
                Style = ApplicationExtension.GetResourceStyle(Application.Current, style),
                TitleText = title ?? string.Empty,
                MessageText = msg ?? string.Empty,
                CloseCommand = new Command(closeAction),
                CloseButtonIsVisible = showCloseButton,
                CancelButtonCommand = new Command(cancelAction),
                CancelButtonText = cancelText,
                NetworkAvailable = networkAvailable,
            };

            // Set Background Content
            background.Content = dialogView;

            return background;
        }

        /// <summary>
        /// Wraps the dialog from CreateDialogCatiMessageButtonSingle in a new backdrop and returns
        /// it without showing it.
        /// </summary>
        private static ContentView CreateSingleButtonDialogWithBackground(
            this PageBase page,
            string title,
            string msg,
            string style,
            string acceptText = null,
            Action onAcceptAction = null,
            Action onClosedAction = null,
            string messageHorizontalTextAlignment = "Start",
            bool showCloseButton = true)
        {
            ContentView background = CreateDialogBackground(null);
            DialogCatiMessageButtonSingle dialogView = CreateDialogCatiMessageButtonSingle(page, title, msg, style, acceptText, onAcceptAction,
                                                                             onClosedAction, messageHorizontalTextAlignment, showCloseButton);
            background.Content = dialogView;

            return background;
        }

        private static DialogCatiMessageButtonSingle CreateDialogCatiMessageButtonSingle(
            this PageBase page,
            string title,
            string msg,
            string style,
            string acceptText = null,
            Action onAcceptAction = null,
            Action onClosedAction = null,
            string messageHorizontalTextAlignment = "Start",
            bool showCloseButton = true)
        {
            // The accept and close commands both hide the alert first. The button text falls back
            // to the translated OK label, while the title and message fall back to empty strings.
            Action acceptAction = CreateDialogCloseAction(page, onAcceptAction);
            Action closeAction = CreateDialogCloseAction(page, onClosedAction);

            // Create Dialog View
            DialogCatiMessageButtonSingle dialogView = new DialogCatiMessageButtonSingle()
            {
                Style = ApplicationExtension.GetResourceStyle(Application.Current, style),
                TitleText = title ?? string.Empty,
                MessageText = msg ?? string.Empty,
                CloseCommand = new Command(closeAction),
                CloseButtonIsVisible = showCloseButton,
                ButtonText = acceptText ?? QuickTranslate.DialogOk,
                ButtonCommand = new Command(acceptAction),
                MessageHorizontalTextAlignment = messageHorizontalTextAlignment
            };

            return dialogView;
        }

        /// <summary>
        /// Public counterpart of the single-button builder. It returns the unshown backdrop with a
        /// two-button dialog inside, for callers that display it themselves.
        /// </summary>
        public static ContentView CreateDoubleButtonDialogWithBackground(
            this PageBase page,
            string title,
            string msg,
            string style,
            string leftText = null,
            string rightText = null,
            Action onLeftAction = null,
            Action onRightAction = null,
            Action onCloseAction = null,
            string messageHorizontalTextAlignment = "Start",
            bool showCloseButton = true)
        {
            ContentView background = CreateDialogBackground(null);
            DialogCatiMessageButtonDouble dialogView = CreateDialogCatiMessageButtonDouble(page, title, msg, style, leftText, rightText, onLeftAction,
                onRightAction, onCloseAction, messageHorizontalTextAlignment, showCloseButton);
            background.Content = dialogView;
            return background;
        }

        private static DialogCatiMessageButtonDouble CreateDialogCatiMessageButtonDouble(
            this PageBase page,
            string title,
            string msg,
            string style,
            string leftText = null,
            string rightText = null,
            Action onLeftAction = null,
            Action onRightAction = null,
            Action onCloseAction = null,
            string messageHorizontalTextAlignment = "Start",
            bool showCloseButton = true)
        {
            // Three independent wrappers, so the left button, the right button and the X each hide
            // the alert and then run only their own callback.
            Action leftAction = CreateDialogCloseAction(page, onLeftAction);
            Action rightAction = CreateDialogCloseAction(page, onRightAction);
            Action closeAction = CreateDialogCloseAction(page, onCloseAction);

            // Create Dialog View
            var dialogView = new DialogCatiMessageButtonDouble()
            {
                Style = ApplicationExtension.GetResourceStyle(Application.Current, style),
                TitleText = title ?? string.Empty,
                MessageText = msg ?? string.Empty,
                LeftButtonText = leftText ?? string.Empty,
                RightButtonText = rightText ?? string.Empty,
                LeftButtonCommand = new Command(leftAction),
                RightButtonCommand = new Command(rightAction),
                CloseCommand = new Command(closeAction),
                CloseButtonIsVisible = showCloseButton,
                MessageHorizontalTextAlignment = messageHorizontalTextAlignment
            };

            return dialogView;
        }

        /// <summary>
        /// Returns an action that hides the page's current alert and then invokes onClosedAction,
        /// if one was given. Because HideAlert returns before the callback runs, a callback can
        /// show a new dialog. For example, the location prompt's Yes handler may call
        /// ShowUnexpectedError after its own dialog has been hidden.
        /// </summary>
        public static Action CreateDialogCloseAction(PageBase pageBase, Action onClosedAction = null)
        {
            Action closeAction = () =>
            {
                pageBase.HideAlert();
                onClosedAction?.Invoke();
            };

            return closeAction;
        }

        /// <summary>
        /// Creates the backdrop that hosts a dialog, with zero size requests, the PopoverBackdrop
        /// style from application resources, and 40 units of padding around the content.
        /// </summary>
        public static ContentView CreateDialogBackground(Action onClosedAction = null)
        {
            double height = Application.Current.MainPage.Height;
            double width = Application.Current.MainPage.Width;
            Style backdropStyle = ApplicationExtension.GetResourceStyle(Application.Current, "PopoverBackdrop");

            ContentView background = new ContentView
            {
                MinimumHeightRequest = 0,
                HeightRequest = 0,
                MinimumWidthRequest = 0,
                WidthRequest = 0,
                Style = backdropStyle,
                Padding = new Thickness(40),
            };
            // A tap recognizer is added only for a non-null action. Every call in this file passes
            // null, so none of these backdrops gets a tap command here.
            if (onClosedAction != null)
            {
                background.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(onClosedAction) });
            }

            return background;
        }

        /// <summary>
        /// Wraps any view in a new backdrop, copies the view's binding context onto the backdrop,
        /// and shows it as the page's custom alert.
        /// </summary>
        public static void ShowDialog(this PageBase page, View dialogView)
        {
            ContentView dialog = Alerts.CreateDialogBackground(null);
            dialog.Content = dialogView;
            dialog.BindingContext = dialogView.BindingContext;
            page.ShowCustomAlert(dialog);
        }
    }
}
