/*
 * View model for a settings page that shows translated HTML instructions for reaching a support
 * line and reacts to taps on links inside that HTML. The rendered content invokes LinkCommand with
 * the tapped link's data. Mail links have their address copied to the clipboard and confirmed with
 * a short popup, while any other link is handed to the device to open, with an error dialog if
 * that fails. The back button swaps the page body to the contact home view rather than leaving the
 * page.
 */
using CATI.Core.UI.Pages.Shared;
using CATI.Core.UI.Components;
using CATI.Core.Services;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Command = Xamarin.Forms.Command;
using System.Windows.Input;
using GarmeRia.Package.Survey.Services;
using View = Xamarin.Forms.View;

namespace CATI.Core.UI.Pages.Settings
{
    public class SettingsContactCallViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly IDeviceService _deviceService;

        private string _htmlInstructions;
        public string HtmlInstructions
        {
            get => _htmlInstructions;
            set => SetProperty(ref _htmlInstructions, value);
        }

        public SettingsContactCallViewModel(Info info,
            IViewFactory viewFactory,
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            GarmeRia.Device.Services.NetworkService networkService,
            SurveySyncController surveySyncController,
            IDeviceService deviceService) : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            // Both dependencies are checked here because back navigation and link handling use
            // them later without further null checks.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));

            // The text is stored as HTML markup for the view to render, and its mailto anchor is
            // what reaches LinkActionAsync when tapped.
            HtmlInstructions = Translate.GetTranslation("settings.call_geopoll_hotline_instructions_html", "We are pleased to inform you that you can call Northwind's hotline for support or concerns you may have as a Northwind Vendor.<br /><br />1. Dial +1 555 010 0100<br />2. Hang up after 2 rings<br />3. Our automated service will call you back<br />4. Follow the instructions and ensure you clearly state your name, number, company and the support you require<br />5. Once you have completed recording your support request, you may hang up<br /><br />After reviewing your support request, a Northwind representative will get back to you. Thank you for your continued support.<br /><br />For any other further queries, please email us at <a href=\"mailto:support@helpdesk.example\">support@helpdesk.example</a>", null, false);

            LinkCommand = new Command(async (data) => await LinkActionAsync(data));
        }

        /// <summary>
        /// Replaces the current body with the contact home view built by the view factory, and
        /// returns true to report that the back press was handled here.
        /// </summary>
        public override bool OnBackButton()
        {
            View view = _viewFactory.GetView<SettingsContactHomeViewModel>();
            this.PageController.LoadBody(view);
            return true;
        }

        public ICommand LinkCommand { get; }

        private async Task LinkActionAsync(object data)
        {
            // Any command parameter that is not LinkData is ignored without feedback.
            if (data is LinkData linkData)
            {
                string href = linkData.GetAttributeValue("href");

                // The comparison ignores case, so "MAILTO:" and "mailto:" both take this branch.
                if (href.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase))
                {
                    string mailTo = href.Remove(0, 7);
                    await _deviceService.ClipboardSetTextAsync(mailTo);

                    // The #TEXT# placeholder is filled with the copied address.
                    string message = Translate.GetTranslation("common.coppied_to_clipboard", "'#TEXT#' coppied to clipboard", new Dictionary<string, string>() { { "TEXT", mailTo } }, true);
                    _deviceService.DevicePopup(message, PopUpTime.Short);
                }
                else
                {
                    // Links with any other scheme, such as http or tel, go to the device; a false
                    // result means the link could not be opened and triggers the dialog below,
                    // where #LINK# shows the href.
                    bool openSucceeded = await _deviceService.LaunchUriAsync(href);
                    if (!openSucceeded)
                    {
                        Dictionary<string, string> placeholders = new Dictionary<string, string>() { { "LINK", href } };
                        Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, Translate.GetTranslation("common.error_can_not_open_link", "The device was unable to open link #LINK#", placeholders, true), QuickTranslate.DialogOk);
                    }
                }
            }
        }
    }
}
