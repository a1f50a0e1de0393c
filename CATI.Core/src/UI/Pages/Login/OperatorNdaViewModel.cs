/*
 * Shows a login step that displays an NDA web page and reacts to the URLs and load events raised
 * by its web view. Navigation requests arrive through OverrideUri: a URL containing
 * "continue:loadApp" moves the login flow on, and one whose query asks for external=1 is handed to
 * the device to open. The page controller's busy flag is raised when a page starts loading and
 * cleared when loading ends or a resource fails. The login controller is read on each use from the
 * page's binding context.
 */
using System;
using System.Collections.Generic;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Mobile.Web.Components;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.Pages.Login
{
   public class OperatorNdaViewModel : CatiBodyViewModelBase, IScanData, IWebEventsBridge
   {
      private readonly IDeviceService _deviceService;
      private readonly EnumeratorService _enumeratorService;

      private string _url;

      /// <summary>
      /// Resolved afresh on every access; null when there is no page or its binding context is not
      /// a LoginPageController.
      /// </summary>
      private LoginPageController LoginController => Page?.BindingContext as LoginPageController;

      public string Url
      {
         get => _url;
         set => SetProperty(ref _url, value);
      }

      public OperatorNdaViewModel (
         Info info,
         IMessagingService msgService,
         EnumeratorService enumeratorService,
         NetworkService networkService,
         SurveySyncController surveySyncController,
         IDeviceService deviceService )
         : base( info, msgService, enumeratorService, networkService, surveySyncController )
      {
         _enumeratorService = enumeratorService;
         _deviceService = deviceService;
      }

      public override void OnShow()
      {
         base.OnShow();

         // Back navigation is turned off and the footer's custom view is cleared, so this step
         // shows no extra footer content.
         LoginController.IsBackAvailable = false;

         LoginController.FooterViewModel.CustomView = null;
      }

      public override void OnAppearing()
      {
         base.OnAppearing();

         // Recomputed each time the page appears, so it follows the enumerator info current at
         // that moment; a null service passes null.
         Url = AppConsts.GetNdaUrl( _enumeratorService?.EnumeratorInfo );
      }

      public override bool OnBackButton() => true;

      private void NextStep()
      {
         // Load the next step, or enter the application when there is none
         if ( LoginController.ProfileConfigService.HasNextStep )
         {
            // The next step's page is loaded as the body through the page controller.
            var page = LoginController.ProfileConfigService.GetNextStep();
            PageController.LoadBody( page );
         }
         else
         {
            LoginController.ProfileConfigService.EnterApplication();
         }
      }

      private WebViewHybrid GetWebView() => ( LoginController?.Body as OperatorNdaView )?.WebView;

      #region IScanData

      public IScanData ScanData => this;

      public void DataReceived( string data ) => Log.Info( $"IScanData.DataReceived: {data?.Length ?? 0}" );

      public bool OverrideUri( string url )
      {
         Log.Info( "IScanData.OverrideUri: " + url );
         // Plain substring test anywhere in the URL, checked before parsing; a match returns true
         // without the URL being parsed.
         if ( url.Contains( "continue:loadApp" ) )
         {
            NextStep();
            return true;
         }

         var uri = new Uri( url );
         // Lowercasing makes the match case-insensitive, so "EXTERNAL=1" also qualifies; the
         // substring test would also accept "external=10".
         var query = uri.Query?.ToLower();
         if ( !string.IsNullOrEmpty( query ) && query.Contains( "external=1" ) )
         {
            // open with an external application
            ThreadHelper.RunOffUiThread( async () =>
            {
               // A thrown exception and a false result both end with launched false, so either
               // failure leads to the same log and error dialog.
               var launched = false;
               try
               {
                  launched = await _deviceService.LaunchUriAsync( url );
               }
               catch ( Exception e )
               {
                  launched = false;
                  Log.Error( "Error launching " + url, e );
               }

               if ( !launched )
               {
                  Log.Error( "Unable to open " + url + " externally." );
                  Alerts.ShowConfirmErrorDialog( Page,
                     QuickTranslate.DialogError,
                     Translate.GetTranslation( "dialog.error_no_external_interface", "No application found that can support #URI#", new Dictionary<string, string> { { "URI", url } } ),
                     QuickTranslate.DialogOk );
               }
            } );

            // Returns true at once, before the background launch finishes or fails.
            return true;
         }

         return false;
      }

      public void UrlRequested( string url ) => Log.Info( "IScanData.UrlRequested: " + url );

      #endregion

      #region IWebEventsBridge

      public IWebEventsBridge WebEvents => this;

      public void PageLoadingStarted( string uri )
      {
         Log.Info( "IWebEventsBridge.PageLoadingStarted: " + uri );
         // Paired with PageLoadingFinished and PageResourceError, which both clear the flag.
         PageController.IsBusy = true;
      }

      public void PageResourceError( string uri, string msg = null )
      {
         Log.Info( "IWebEventsBridge.PageResourceError: " + uri + " - " + msg );
         PageController.IsBusy = false;
      }

      public void PageLoadingFinished( bool success, string uri, string msg = null )
      {
         Log.Info( $"IWebEventsBridge.PageLoadingFinished: {success} {uri} - {msg}" );
         PageController.IsBusy = false;
      }

      #endregion
   }
}
