/*
 * Extension methods on PageBase that check or request app permissions and build and show modal
 * dialogs. Each public Show method picks a style resource key and passes its texts and callbacks
 * to a single-button, double-button or loading-dialog builder. The builder creates a backdrop with
 * CreateDialogBackground, puts the dialog control inside it, and hands the backdrop to
 * ShowCustomAlert. Every button and close callback goes through CreateDialogCloseAction, so the
 * alert is hidden before the caller's action runs. The permission methods build a new
 * ApprovePermissions for each call and delegate to it. The class holds no fields, so calls share
 * no state.
 */
using CATI.Core.UI.Components;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.Common.Helpers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CATI.Core.UI.Dialog
{
    /// <summary>
    /// Static holder for the PageBase extension methods. Each call creates its own dialog views and
    /// ApprovePermissions objects.
    /// </summary>
    public static class Alerts
    {
        #region permissions alerts

        /// <summary>
        /// Validate if the app has the permissions, without requesting them to the user if it does not had them
        /// </summary>        
        public static async Task<bool> CheckPermissionsAsync(
           this PageBase page,
           IDeviceService deviceService,
           IAccessibilityServicePermissions audioRecordingPermissions)
        {
            //instantiate and initialize the ApprovePermissions object
            ApprovePermissions approvePermissions = new ApprovePermissions(page, deviceService, audioRecordingPermissions);
            // This call resolves to the private overload below, because the argument is an
            // ApprovePermissions rather than the two services.
            return await page.CheckPermissionsAsync(approvePermissions);
        }

        /// <summary>
        /// Validate if the app has the permissions, without requesting them to the user if it does not had them
        /// </summary>        
        private static async Task<bool> CheckPermissionsAsync(
           this PageBase page,
           ApprovePermissions approvePermissions)
        {
            // Only queries the current state through HasPermissionsAsync, so the user is never
            // prompted on this path.
            bool isAuthorized = await approvePermissions.HasPermissionsAsync();
            return isAuthorized;
        }


        /// <summary>
        /// designed to be used when the user must open the app/page directly
        /// for example - when opening the app to Aprove Permissions page, this will invoke showing the dialog in this page,
        /// and this dialog is not a short one (since it explains what is the app and why we need the permissions if you want to still use it)
        /// (so the style of this dialog will not be the long style it has if this page will be used as independent dialog to show)
        /// </summary>
        /// <param name="page">page to show alert on</param>
        /// <param name="deviceService">device service dependency</param>
        /// <param name="audioRecordingPermissions">audio recording permissions service dependency</param>
        /// <param name="onEnd">if permissions page was needed, set the onEnd so devault onClosedAction will be triggered and call on end</param>
        public static async Task<bool> CheckAndRequestPermissionsAsync(
           this PageBase page,
           IDeviceService deviceService,
           IAccessibilityServicePermissions audioRecordingPermissions,
           Action onEnd = null)
        {
            //instantiate and initialize the ApprovePermissions object
            ApprovePermissions approvePermissions = new ApprovePermissions(page, deviceService, audioRecordingPermissions);
            // The same ApprovePermissions instance is used for the first check, the long request
            // flow and the re-check.
            bool isAuthorized = await page.CheckPermissionsAsync(approvePermissions);

            //if the app does not has permissions
            if (!isAuthorized)
            {
                //open the page and request permissions
                await approvePermissions.CheckAndRequestPermissionsLongFlowAsync(onEnd);

                //re-check if authorized, after opening the page
                isAuthorized = await page.CheckPermissionsAsync(approvePermissions);
            }

            // Returns true when permissions were already granted, or when the re-check after the
            // long flow finds them. Otherwise it returns false. onEnd reaches the long flow only
            // when the first check fails.
            return isAuthorized;
        }

        /// <summary>
        /// designed to be used when the user can continue using app as we wish even if denied permissions
        /// (besides for WebView which we need the permissions in order to call it)
        /// </summary>
        /// <param name="page">page to show alert on</param>
        /// <param name="deviceService">device service dependency</param>
        /// <param name="audioRecordingPermissions">audio recording permissions service dependency</param>
        /// <param name="onEnd">not passed on to the short flow</param>
        public static async Task RequestPermissionsShortAsync(
           this PageBase page,
           IDeviceService deviceService,
           IAccessibilityServicePermissions audioRecordingPermissions,
           Action onEnd = null)
        {
            //instantiate and initialize the ApprovePermissions object
            ApprovePermissions approvePermissions = new ApprovePermissions(page, deviceService, audioRecordingPermissions);
            // The short flow starts without a prior permission check here, and its outcome is not
            // returned to the caller.
            await approvePermissions.CheckAndRequestPermissionsShortFlowAsync(null);
        }

        #endregion permissions alerts

        #region default alerts

        #region network response

        /// <summary>
        /// Returns true when the response is not a success and an error dialog was shown, so the
        /// caller can stop its own handling. Returns false on success and shows nothing.
        /// onClosedAction is passed as both the confirm action and the close action, so it runs
        /// whichever way the dialog is dismissed.
        /// </summary>
        public static bool ShowNetworkError(
            this PageBase page,
            IResponse resp,
            string networkErrorMsg = null,
            string genericNetworkError = null,
            Action onClosedAction = null)
        {
            //if got a response and it is fail (IResponse is null on non-response cases of fail code)
            if (!resp.IsSuccess())
            {
                //check network
                if (resp.NetworkEx != null)
                {
                    // A non-null NetworkEx selects networkErrorMsg. Both branches fall back to the
                    // same translated generic network text when the caller gives no message.
                    ShowConfirmErrorDialog(
                        page,
                        QuickTranslate.DialogError,
                        networkErrorMsg ?? QuickTranslate.DialogNetworkErrorGeneric,
                        QuickTranslate.DialogOk,
                        onClosedAction,
                        onClosedAction);
                }

                //on any other kind of error return generic error
                else
                {
                    // Failures without a network exception use genericNetworkError instead of
                    // networkErrorMsg.
                    ShowConfirmErrorDialog(
                        page,
                        QuickTranslate.DialogError,
                        genericNetworkError ?? QuickTranslate.DialogNetworkErrorGeneric,
                        QuickTranslate.DialogOk,
                        onClosedAction,
                        onClosedAction);
                }
                return true;
            }
            return false;
        }

        #endregion network response

        #region unexpected error

        /// <summary>
        /// Always shows an error dialog and always returns true. A null msg falls back to the
        /// translated unexpected-error text.
        /// </summary>
        public static bool ShowUnexpectedError(this PageBase page, string msg = null, Action onClosedAction = null)
        {
            // As in ShowNetworkError, onClosedAction is used for both the OK button and the close
            // control.
            page.ShowConfirmErrorDialog(
                 QuickTranslate.DialogError,
                 msg ?? QuickTranslate.DialogUnexpectedError,
                 QuickTranslate.DialogOk,
                 onClosedAction,
                 onClosedAction);

            return true;
        }

        #endregion unexpected error

        #endregion default alerts

        #region dialogs

        public static void ShowAcceptDenyInfoDialog(
            this PageBase page,
            string title,
            string msg,
            string acceptText = null, string denyText = null,
            Action onAcceptAction = null, Action onDenyAction = null, Action onCloseAction = null)
        {
            // Arguments are reordered on the way through: deny becomes the left button and accept
            // the right button. Message alignment is fixed to "Start" in this variant.
            page.ShowDoubleButtonDialog(title, msg, denyText, acceptText, onDenyAction, onAcceptAction, onCloseAction, "DialogAcceptDenyInfo", "Start");
        }
        public static void ShowAcceptDenyWarnDialog(
            this PageBase page,
            string title,
            string msg,
            string acceptText = null, string denyText = null,
            Action onAcceptAction = null,
            Action onDenyAction = null,
            Action onCloseAction = null,
            string messageHorizontalTextAlignment = "Start")
        {
            // The warn variants are the only public dialogs that let the caller set the message
            // alignment. They still default to "Start".
            page.ShowDoubleButtonDialog(title, msg, denyText, acceptText, onDenyAction, onAcceptAction, onCloseAction, "DialogAcceptDenyWarn", messageHorizontalTextAlignment);
        }
        public static void ShowAcceptDenyErrorDialog(
            this PageBase page,
            string title,
            string msg,
            string acceptText = null, string denyText = null,
            Action onAcceptAction = null, Action onDenyAction = null, Action onCloseAction = null)
        {
            // Same left-deny, right-accept mapping as the info variant, with the error style key.
            page.ShowDoubleButtonDialog(title, msg, denyText, acceptText, onDenyAction, onAcceptAction, onCloseAction, "DialogAcceptDenyError", "Start");
        }

        public static void ShowConfirmInfoDialog(
            this PageBase page,
            string title,
            string msg,
            string confirmText,
            Action onConfirmAction = null,
            Action onCloseAction = null)
        {
            // A null confirmText is replaced with the translated OK text further down, in
            // CreateDialogCatiMessageButtonSingle.
            page.ShowSingleButtonDialog(title, msg, confirmText, onConfirmAction, onCloseAction, "DialogConfirmInfo", "Start");
        }
        public static void ShowConfirmWarnDialog(
            this PageBase page,
            string title,
            string msg,
            string confirmText,
            Action onConfirmAction = null,
            Action onCloseAction = null,
            string messageHorizontalTextAlignment = "Start")
        {
            // Passes the caller's alignment through to the single-button builder.
            page.ShowSingleButtonDialog(title, msg, confirmText, onConfirmAction, onCloseAction, "DialogConfirmWarn", messageHorizontalTextAlignment);
        }
        public static void ShowConfirmErrorDialog(
            this PageBase page,
            string title,
            string msg,
            string confirmText,
            Action onConfirmAction = null,
            Action onCloseAction = null)
        {
            // This is the dialog used by ShowNetworkError and ShowUnexpectedError.
            page.ShowSingleButtonDialog(title, msg, confirmText, onConfirmAction, onCloseAction, "DialogConfirmError", "Start");
        }
        public static void ShowNoActionErrorDialog(
            this PageBase page,
            string title,
            string msg)
        {
            // Uses the literal "OK" instead of the translated text and passes no callbacks. The
            // button and the close control therefore only hide the alert.
            page.ShowSingleButtonDialog(title, msg, "OK", null, null, "DialogConfirmError", "Start");
        }

        public static DialogCatiLoadingProgress ShowLoadingDialogInfo(
           this PageBase page,
           string title,
           string msg,
           bool networkAvailable,
           string cancelText = null,
           Action onCancelAction = null,
           Action onCloseAction = null)
        {
            // The style key "DialogConfirmInfo" is shared with the confirm info dialog. The cancel
            // and close callbacks are each wrapped to hide the alert first.
            ContentView dialog = page.CreateLoadingDialogWithBackground(
                title,
                msg,
                "DialogConfirmInfo",
                networkAvailable,
                cancelText,
                onCancelAction,
                onCloseAction);
            page.ShowCustomAlert(dialog);
            // The backdrop's Content was set to a DialogCatiLoadingProgress in
            // CreateLoadingDialogWithBackground, so this cast yields that control. Callers can
            // keep the returned control to update it while the alert is shown.
            return dialog.Content as DialogCatiLoadingProgress;
        }

        public static DialogCatiLoadingProgress ShowLoadingDialogWarn(
          this PageBase page,
          string title,
          string msg,
          bool networkAvailable,
          string cancelText = null,
          Action onCancelAction = null,
          Action onCloseAction = null)
        {
            // Identical to the info loading dialog except for the "DialogConfirmWarn" style key.
            ContentView dialog = page.CreateLoadingDialogWithBackground(
                title,
                msg,
                "DialogConfirmWarn",
                   networkAvailable,
                cancelText,
                onCancelAction,
                onCloseAction);
            page.ShowCustomAlert(dialog);
            return dialog.Content as DialogCatiLoadingProgress;
        }

        #region dialog helper functions

        /// <summary>
        /// Shared path for every single-button dialog in this class. It builds the backdrop and
        /// dialog, then shows it.
        /// </summary>
        private static void ShowSingleButtonDialog(
                    this PageBase page,
                  string title,
                string msg,
            string acceptText = null,
            Action onAcceptAction = null,
            Action onClosedAction = null,
            string style = "DialogBase", string messageHorizontalTextAlignment = "Start")
        {
            // A null title becomes an empty string here. A null msg is passed on and defaulted
            // inside the dialog builder.
            ContentView dialog = page.CreateSingleButtonDialogWithBackground(
               title ?? "",
                    msg,
                    style,
                    acceptText,
                    onAcceptAction,
                    onClosedAction, messageHorizontalTextAlignment);

            page.ShowCustomAlert(dialog);
        }

        /// <summary>
        /// show dialog with two buttons
        /// </summary>
        /// <param name="onClosedAction">is trigger on cancel button and dialog close action, you can add more actions from the page calling inside each action</param>
        private static void ShowDoubleButtonDialog(
           this PageBase page,
           string title,
           string msg,
           string leftText = null,
           string rightText = null,
           Action leftAction = null,
           Action rightAction = null,
           Action onClosedAction = null,
           string style = "DialogBase", string messageHorizontalTextAlignment = "Start")
        {
            // leftText and rightText keep their left and right positions. The
            // accept/deny-to-right/left mapping is done by the public callers.
            ContentView dialog = page.CreateDoubleButtonDialogWithBackground(
                title ?? "",
                msg,
                style,
                leftText,
                rightText,
                leftAction,
                rightAction,
                onClosedAction, messageHorizontalTextAlignment);

            page.ShowCustomAlert(dialog);
        }

        /// <summary>
        /// Builds a bare dialog shell with caller-supplied body and nav views. It is neither
        /// wrapped in a backdrop nor shown, so the caller must do both, for example with
        /// ShowDialog.
        /// </summary>
        public static DialogCatiBase CreateDialogCatiBase(
            this PageBase page,
            string title, string style, View body, View nav,
            Action onCloseAction)
        {
            // Closing the dialog hides the alert and then runs onCloseAction, if it is given.
            var closeCommand = CreateDialogCloseAction(page, onCloseAction);

            DialogCatiBase dialog = new DialogCatiBase()
            {
                Style = Application.Current.GetResourceStyle(style),
                TitleText = title ?? string.Empty,
                CloseCommand = new Command(closeCommand),
                Body = body,
                Nav = nav
            };
            return dialog;
        }
        /// <summary>
        /// Unlike the private loading builder, this sets no cancel command and adds no backdrop.
        /// Displaying it is left to the caller.
        /// </summary>
        public static DialogCatiLoadingProgressBase CreateLoadingDialogBase(
            this PageBase page,
           string title, string msg,
          string style,
          bool networkAvailable,
          Action onCloseAction)
        {
            var closeCommand = CreateDialogCloseAction(page, onCloseAction);

            DialogCatiLoadingProgressBase dialog = new DialogCatiLoadingProgressBase()
            {
                Style = Application.Current.GetResourceStyle(style),
                TitleText = title ?? string.Empty,
                MessageText = msg ?? string.Empty,
                NetworkAvailable = networkAvailable,
                CloseCommand = new Command(closeCommand),
            };
            return dialog;
        }

        private static ContentView CreateLoadingDialogWithBackground(
               this PageBase page,
              string title, string msg,
             string style,
              bool networkAvailable,
              string cancelText = null,
              Action onCancelAction = null,
              Action onCloseAction = null)
        {
            // Passing null means the backdrop gets no tap gesture. A tap outside the dialog does
            // not dismiss it.
            var background = CreateDialogBackground(null);

            // Cancel and close are wrapped separately. Each hides the alert, then runs its own
            // action.
            var cancelCommand = CreateDialogCloseAction(page, onCancelAction);

            var closeCommand = CreateDialogCloseAction(page, onCloseAction);

            DialogCatiLoadingProgress dialog = new DialogCatiLoadingProgress()
            {
                Style = Application.Current.GetResourceStyle(style),
                TitleText = title ?? string.Empty,
                MessageText = msg ?? string.Empty,
                CloseCommand = new Command(closeCommand),
                CancelButtonCommand = new Command(cancelCommand),
                NetworkAvailable = networkAvailable,
            };

            // The dialog becomes the backdrop's content. Callers that need the control read it
            // back from Content.
            background.Content = dialog;

            return background;
        }


        private static ContentView CreateSingleButtonDialogWithBackground(
              this PageBase page,
              string title, string msg,
              string style,
              string acceptText = null,
              Action onAcceptAction = null,
              Action onClosedAction = null,
              string messageHorizontalTextAlignment = "Start")
        {
            // Same backdrop without a tap gesture as the other builders.
            var background = CreateDialogBackground(null);

            var dialog = page.CreateDialogCatiMessageButtonSingle(
               title, msg, style, acceptText,
               onAcceptAction, onClosedAction, messageHorizontalTextAlignment);

            background.Content = dialog;

            return background;
        }

        private static DialogCatiMessageButtonSingle CreateDialogCatiMessageButtonSingle(
              this PageBase page,
              string title, string msg,
              string style,
              string acceptText = null,
              Action onAcceptAction = null,
              Action onClosedAction = null,
              string messageHorizontalTextAlignment = "Start")
        {
            // Even when onAcceptAction is null, the button's command still hides the alert,
            // because the wrapper always calls HideAlert.
            var buttonCloseCommand = CreateDialogCloseAction(page, onAcceptAction);

            var closeCommand = CreateDialogCloseAction(page, onClosedAction);

            // Text defaults differ by field: title and message become empty strings, while the
            // button text becomes the translated OK.
            DialogCatiMessageButtonSingle dialog = new DialogCatiMessageButtonSingle()
            {
                Style = Application.Current.GetResourceStyle(style),
                TitleText = title ?? string.Empty,
                MessageText = msg ?? string.Empty,
                CloseCommand = new Command(closeCommand),
                ButtonText = acceptText ?? QuickTranslate.DialogOk,
                ButtonCommand = new Command(buttonCloseCommand),
                MessageHorizontalTextAlignment = messageHorizontalTextAlignment
            };

            return dialog;
        }

        /// <summary>
        /// Public entry for building a two-button dialog inside a backdrop without showing it.
        /// ShowDoubleButtonDialog shows it through ShowCustomAlert.
        /// </summary>
        public static Xamarin.Forms.ContentView CreateDoubleButtonDialogWithBackground(
               this PageBase page,
              string title, string msg,
              string style,
              string leftText = null,
              string rightText = null,
              Action onLeftAction = null,
              Action onRightAction = null,
              Action onCloseAction = null,
              string messageHorizontalTextAlignment = "Start")
        {
            ContentView background = CreateDialogBackground(null);

            // Left and right texts and actions are passed through in the same positions.
            DialogCatiMessageButtonDouble dialog = page.CreateDialogCatiMessageButtonDouble(
               title, msg, style,
               leftText, rightText,
               onLeftAction, onRightAction,
               onCloseAction, messageHorizontalTextAlignment);

            background.Content = dialog;

            return background;
        }


        private static DialogCatiMessageButtonDouble CreateDialogCatiMessageButtonDouble(
              this PageBase page,
              string title, string msg,
              string style,
              string leftText = null,
              string rightText = null,
              Action onLeftAction = null,
              Action onRightAction = null,
              Action onCloseAction = null,
              string messageHorizontalTextAlignment = "Start")
        {
            // Each of the three commands gets its own wrapper. Any button or the close control
            // dismisses the alert before running its action.
            var leftButtonCloseCommand = CreateDialogCloseAction(page, onLeftAction);

            var rightButtonCloseCommand = CreateDialogCloseAction(page, onRightAction);

            var closeCommand = CreateDialogCloseAction(page, onCloseAction);


            // Missing button texts become empty strings, not a translated default as in the
            // single-button dialog.
            DialogCatiMessageButtonDouble dialog = new DialogCatiMessageButtonDouble()
            {
                Style = Application.Current.GetResourceStyle(style),
                TitleText = title ?? string.Empty,
                MessageText = msg ?? string.Empty,
                LeftButtonText = leftText ?? string.Empty,
                RightButtonText = rightText ?? string.Empty,
                LeftButtonCommand = new Command(leftButtonCloseCommand),
                RightButtonCommand = new Command(rightButtonCloseCommand),
                CloseCommand = new Command(closeCommand),
                MessageHorizontalTextAlignment = messageHorizontalTextAlignment
            };

            return dialog;
        }

        /// <summary>
        /// Wraps an action so that invoking it first calls HideAlert on the page, then runs the
        /// caller's action. A null action results in a hide-only command. Every button and close
        /// command built in this class goes through here.
        /// </summary>
        public static Action CreateDialogCloseAction(PageBase pageBase, Action onClosedAction)
        {
            Action closeAlertAction = () =>
            {
                // HideAlert runs before the caller's action, so anything that action shows appears
                // after the current alert has been hidden.
                pageBase.HideAlert();
                onClosedAction?.Invoke();
            };
            return closeAlertAction;
        }

        #endregion dialog helper functions

        #endregion dialogs

        #region general dialog


        /// <summary>
        /// shows any dialog view on a backdrop, using the view's binding context for the backdrop.
        /// </summary>
        /// <param name="page">current page</param>
        /// <param name="dialogView">dialog view to show</param>
        public static void ShowDialog(
            this PageBase page,
            View dialogView)
        {
            // The backdrop gets no tap gesture here, so the dialog view itself must offer a way to
            // close.
            ContentView background = CreateDialogBackground(null);

            background.Content = dialogView;
            // Copying the dialog's binding context lets bindings set on the backdrop resolve
            // against the same object as the dialog.
            background.BindingContext = dialogView.BindingContext;

            page.ShowCustomAlert(background);
        }

        public static ContentView CreateDialogBackground(Action onClosedAction)
        {
            var height = Application.Current.MainPage.Height;
            var width = Application.Current.MainPage.Width;

            // The backdrop's appearance comes from the "PopoverBackdrop" style resource.
            Style popoverBackdrop = Application.Current.GetResourceStyle("PopoverBackdrop");

            // All size requests are set to 0, and a 40-unit padding on every side surrounds the
            // dialog placed in Content.
            ContentView background =

                new ContentView()
                {
                    MinimumHeightRequest = 0,
                    HeightRequest = 0,
                    MinimumWidthRequest = 0,
                    WidthRequest = 0,
                    Style = popoverBackdrop,
                    Padding = new Thickness(40)
                }
                ;


            // A tap gesture is added only for a non-null action. In this class every caller passes
            // null.
            if (onClosedAction != null)
            {
                // This command runs onClosedAction directly, without going through
                // CreateDialogCloseAction. The action must hide the alert itself if that is
                // wanted.
                background.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(onClosedAction)
                });
            }

            return background;
        }

        #endregion general dialog
    }
}
