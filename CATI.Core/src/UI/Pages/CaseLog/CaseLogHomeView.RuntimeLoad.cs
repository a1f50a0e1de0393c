/*
 * Builds the case-log home view, a Grid whose content comes from a runtime component-building
 * call. The constructor first asks EP.Context for a CaseLogGateway, then builds the components,
 * writing a debug marker before, between and after these steps. Any exception is logged and
 * swallowed, so the view is still returned.
 */
using CATI.Core.Logic.ThinData.CaseLog;
using CATI.Core.UI.CaseControlers;
using GarmeRia.Package.Authentication.Gateway;
using GarmeRia.UI.Common;
using GarmeRia.UI.Common.Toast;
using System;
using GarmeRia.Core.Constructs;
using Xamarin.Essentials;
using GarmeRia.Device.Common;
using GarmeRia.FileSystem.Common;
using GarmeRia.Core.FileSystem;
using GarmeRia.Core.FileSystemLocal;
using GarmeRia.Mobile.Web;
using GarmeRia.Package.Survey.Entities;
using System.Linq;
using CATI.Core.SystemLocals.ThinData.CaseLog;
using GarmeRia.Package.Authentication;

namespace CATI.Core.UI.Pages.CaseLog
{
    using GarmeRia.ApiClient;
    using GarmeRia.FileSystem.Common.Constructs;
    using GarmeRia.Mobile.Web.GeopollProcessor;
    using GarmeRia.Package.Survey.Gateway;
    using GarmeRia.Package.Survey.Gateway.StandardComponents;
    using GarmeRia.Package.Survey.UI.Pages;
    using GarmeRia.Package.Survey.UI.Pages.ViewSubmissions;
    using GarmeRia.UI;
    using GarmeRia.UI.Common.Dialogs;
    using Newtonsoft.Json;
    using System.Diagnostics;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class CaseLogHomeView : Grid
    {

        /// <summary>
        /// Conditional = false keeps this constructor through linker stripping whether or not the
        /// type looks used.
        /// </summary>
        [Xamarin.Forms.Internals.Preserve(Conditional = false)]
        public CaseLogHomeView()
        {
            try
            {
                MxLog.Debug("823674631972834");
                // The returned gateway is discarded. If this lookup throws, component building
                // below is skipped and the Grid stays empty.
                EP.Context.Get<CaseLogGateway>();
                MxLog.Debug("823674631972835");

                this.__InitComponentRuntime();
                MxLog.Debug("823674631972836");
                
            }
            catch (Exception ex)
            {
                // Logging without rethrowing means callers cannot tell a failed build from a
                // successful one.
                MxLog.Error(ex, "|1d476c74-173d-4463-a299-91b9b36be224|");
            }
        }
    }
}
