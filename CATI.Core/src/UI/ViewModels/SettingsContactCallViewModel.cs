/*
 * Shows contact instructions as HTML and handles taps on the links inside them. The instructions
 * are set once in the constructor from a translation with a built-in HTML fallback, and
 * LinkCommand passes each tapped link to LinkActionAsync. Mail links are copied to the clipboard
 * instead of being opened. Any other link is launched on the device, and an error dialog appears
 * if that fails.
 */
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using System;
using GarmeRia.Messaging.Common.Services;
using CATI.Core.Services;
using GarmeRia.Device.Services;
using System.Windows.Input;
using System.Threading.Tasks;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Components;
using System.Collections.Generic;
using GarmeRia.Package.Translator;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.Common.Helpers;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
	public class SettingsContactCallViewModel : CatiBodyViewModelBase
	{
		#region Data
		private readonly IViewFactory _viewFactory;
		private readonly IDeviceService _deviceService;
		private String _htmlInstructions;


		public string HtmlInstructions
		{
			get => _htmlInstructions;
			set => SetProperty(ref _htmlInstructions, value);
		}

		#endregion

		#region Commands

		public ICommand LinkCommand { get; private set; }

		

		#endregion

		#region Constructors

		public SettingsContactCallViewModel(IViewFactory viewFactory, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, IDeviceService deviceService)
			: base(msgService, enumeratorService, networkService,surveySyncController)
		{
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));

			// The text is looked up once, at construction, and not again on each appearance.
			HtmlInstructions = Translate.GetTranslation("settings.call_quavivio_hotline_instructions_html",
				@"We are pleased to inform you that you can call QuaviVio's hotline for support or concerns you may have as a QuaviVio Vendor.<br /><br />1. Dial +1 555 010 0100<br />2. Hang up after 2 rings<br />3. Our automated service will call you back<br />4. Follow the instructions and ensure you clearly state your name, number, company and the support you require<br />5. Once you have completed recording your support request, you may hang up<br /><br />After reviewing your support request, a QuaviVio representative will get back to you. Thank you for your continued support.<br /><br />For any other further queries, please email us at <a href=""mailto:escalationsupport@helpdesk.example"">escalationsupport@helpdesk.example</a>");

			LinkCommand = new Command(
				execute: async (data) =>
				{
					await LinkActionAsync(data);
				});
		}
		#endregion

		public override bool OnBackButton()
		{
			var view = _viewFactory.GetView<SettingsContactHomeViewModel>();
			PageController.LoadBody(view);
			return true;
		}

		#region Actions

	    private async Task LinkActionAsync(object data)
	    {
			// A parameter that is not a LinkData is ignored without logging.
			var linkData = data as LinkData;
			if (linkData != null)
			{
				var href = linkData.GetAttributeValue(HtmlHelper.ATTRIBUTE_HREF);
				// The prefix check ignores case, so both upper- and lower-case "mailto:" take this
				// branch. Removing the first 7 characters drops exactly that prefix and leaves
				// only the address part.
				if (href.StartsWith(@"mailto:", StringComparison.InvariantCultureIgnoreCase))
				{
					var mailTo = href.Remove(0, 7);
					await this._deviceService.ClipboardSetTextAsync(mailTo);
					// The #TEXT# placeholder in the translated message is replaced with the copied
					// address, and the message is shown as a device popup.
					var msg = Translate.GetTranslation("common.coppied_to_clipboard", "'#TEXT#' coppied to clipboard",new Dictionary<string, string>
					{
						{ "TEXT", mailTo }
					});
					this._deviceService.DevicePopup(msg);
				}
				else if (!await _deviceService.LaunchUriAsync(href))
				{
					// This runs only when LaunchUriAsync returns false, meaning the device could
					// not open the link. The dialog names the link through the #LINK# placeholder.
					var dict = new Dictionary<string, string>()
					{
						{"LINK", href}
					};
					Alerts.ShowConfirmErrorDialog(Page,
						QuickTranslate.DialogError,
						Translate.GetTranslation("common.error_can_not_open_link", "The device was unable to open link #LINK#",dict),
						QuickTranslate.DialogOk);
				}
			}
	    }
		#endregion
	}
}
