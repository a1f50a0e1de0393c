/*
 * Shows the NDA as a web page during login profile setup and moves on when the page signals
 * completion. The URL is built from the current enumerator info each time the view appears. The
 * hybrid web view reports navigations through IScanData and load progress through
 * IWebEventsBridge, which this class exposes as ScanData and WebEvents. OverrideUri catches a
 * continue marker to advance setup, and hands URLs flagged as external to the device. Back
 * navigation is disabled for this step.
 */
using CATI.Core.Services;
using CATI.Core.UI.Pages;
using CATI.Core.UI.View;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.PagesWithSubviews.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using CATI.Core.Extensions;
using CATI.Core.UI.Dialog;
using GarmeRia.Mobile.Web.Components;
using System.Collections.Generic;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.ViewModels
{
	public class OperatorNdaViewModel : CatiBodyViewModelBase, IScanData, IWebEventsBridge
	{
		//
		// Properties / Members
		//
		private readonly IDeviceService _deviceService;
		private readonly EnumeratorService _enumeratorService;

		private string _url;

		private LoginPageController LoginController => (Page?.BindingContext as LoginPageController);

		public string Url
		{
			get => _url;
			set => SetProperty(ref _url, value);
		}

		public IScanData ScanData => this;
		public IWebEventsBridge WebEvents => this;


		//
		// Constructors
		//

		public OperatorNdaViewModel(IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, IDeviceService deviceService) :
			base(msgService, enumeratorService, networkService, surveySyncController)
		{
			_enumeratorService = enumeratorService;
			_deviceService = deviceService;
		}



		public override void OnShow()
		{
			base.OnShow();

			// Back is disabled so the user cannot leave the NDA step.
			LoginController.IsBackAvailable = false;
			LoginController.FooterViewModel.CustomView = null;
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// The null-conditional passes null to GetNdaUrl when no enumerator service was
			// supplied.
			Url = AppConsts.GetNdaUrl(_enumeratorService?.EnumeratorInfo);
		}

		public override bool OnBackButton()
		{
			// Do nothing...
			return true;
		}

		/// <summary>
		/// Moves to the next profile setup step if one remains, otherwise enters the application.
		/// </summary>
		private void NextStep()
		{
			if (LoginController.ProfileConfigService.HasNextStep)
			{
				Xamarin.Forms.View view = LoginController.ProfileConfigService.GetNextStep();
				PageController.LoadBody(view);
			}
			else
			{
				LoginController.ProfileConfigService.EnterApplication();
			}
		}

		private WebViewHybrid GetWebView()
		{
			if (LoginController?.Body is OperatorNdaView bodyView)
			{
				return bodyView.WebView;
			}

			return null;
		}


		//
		// IScanData Implementation
		//
		public void DataReceived(string data)
		{
			Log.Info($"IScanData.DataReceived: {data?.Length ?? 0}");
		}

		public bool OverrideUri(string url)
		{
			Log.Info($"IScanData.OverrideUri: {url}");

			// Matches the marker anywhere in the URL, before any URI parsing.
			if (url.Contains("continue:loadApp"))
			{
				NextStep();
				return true;
			}

			// External?
			var uri = new Uri(url);
			// The query is lowercased so "External=1" also matches.
			string query = uri.Query?.ToLower();
			if (!string.IsNullOrEmpty(query) && query.Contains("external=1"))
			{
				// Launching runs in the background, so true is returned at once and failures are
				// only reported afterwards through a dialog.
				Task.Run(async () =>
				{
					bool success = false;
					try
					{
						success = await _deviceService.LaunchUriAsync(url);
					}
					catch (Exception ex)
					{
						success = false;
						Log.Error("Error launching " + url, ex);
					}

					if (!success)
					{
						Log.Error("Unable to open " + url + " externally.");
						Alerts.ShowConfirmErrorDialog(
							Page,
							QuickTranslate.DialogError,
							Translate.GetTranslation(
								"dialog.error_no_external_interface",
								"No application found that can support #URI#",
								new Dictionary<string, string>() { { "URI", url } }),
							QuickTranslate.DialogOk);
					}
				});

				return true;
			}

			// Returning false leaves every other URL for the web view to handle.
			return false;
		}

		public void UrlRequested(string url)
		{
			Log.Info($"IScanData.UrlRequested: {url}");
		}


		//
		// IWebEventsBridge Implementation
		//

		public void PageLoadingStarted(string uri)
		{
			Log.Info($"IWebEventsBridge.PageLoadingStarted: {uri}");
			// The busy indicator is set on load start and cleared by either the error or the
			// finished callback.
			PageController.IsBusy = true;
		}

		public void PageResourceError(string uri, string msg = null)
		{
			Log.Info($"IWebEventsBridge.PageResourceError: {uri} - {msg}");
			PageController.IsBusy = false;
		}

		public void PageLoadingFinished(bool success, string uri, string msg = null)
		{
			Log.Info($"IWebEventsBridge.PageLoadingFinished: {success} {uri} - {msg}");

			PageController.IsBusy = false;
		}
	}
}
