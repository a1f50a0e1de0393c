using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using CATI.Core.UI.Components;
using System;
using CATI.Core.UI.UpdateApplication;
using CATI.Core.Messages;
using CATI.Core.Model;
using CATI.Core.Services;
using CATI.Core.UI.Pages.BalanceInformationTransfer;
using CATI.Core.UI.Pages.GpsInformation;
using CATI.Core.UI.Pages.Shared;
using CATI.Core.UI.Pages.TakePictureFolder;
using GarmeRia.Core;
using GarmeRia.Core.Extensions.Solid;
using GarmeRia.Device.Options;
using GarmeRia.Device.Permissions;
using GarmeRia.Device.Services;
using GarmeRia.DataTransfer.Services;
using GarmeRia.Device.Extensions;
using GarmeRia.Mobile.Web.Controllers;
using GarmeRia.Mobile.Web.Enums;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Mobile.Web.Services;
using GarmeRia.Package.Survey.Exceptions;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Extensions;
using GarmeRia.UI.PagesWithSubviews.Options;
using Newtonsoft.Json;
using Xamarin.Forms.Extended;
using CATI.Core.UI.Pages.Schedule;
using CATI.Core.UI.UI;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Survey.Handlers;
using GarmeRia.Mobile.Web.Models.Cati;
using GarmeRia.Quavivio.GpProcessor.Common.Control;
using GarmeRia.Package.Survey.Controls;
using GarmeRia.Device.Options.CustomAlerts;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator.Extensions;
using Xamarin.Forms.Internals;
using CATI.Core.UI.Pages.Index;
using Plugin.Permissions.Abstractions;
using CATI.Core.UI.Pages.FinishedInterview;
using CATI.Core.UI.UpdateAvailable;
using GarmeRia.Mobile.Web.Attributes;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.Authentication.Services;
using GarmeRia.Package.Network.Model;
using GarmeRia.Package.Survey.Network;
using Device = GarmeRia.Device.Model.Device;
using DateTime = System.DateTime;
using GarmeRia.Package.Survey.Clean.Repository;
using GarmeRia.Package.Survey.Configuration;


namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewPageController
    {
    }
}
