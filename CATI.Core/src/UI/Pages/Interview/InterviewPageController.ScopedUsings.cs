namespace CATI.Core.UI.Pages.Interview
{
    using GarmeRia.Core.Net;
    using GarmeRia.Core.Utilities.Enums;
    using GarmeRia.Package.Survey.Models;
    using GarmeRia.InversionOfControl.Common;
    using GarmeRia.Package.Survey.Services;
    using GarmeRia.Mobile.Web.Models;
    using CATI.Core.Utilities.Constants;
    using CATI.Core.Services.ServerInboundServices;
    using CATI.Core.UI.Pages.Shared;
    using CATI.Core.Storage.Models;
    using CATI.Core.UI.Pages.Lobby;
    using CATI.Core.UI.Pages.Blocked;
    using CATI.Core.UI.Pages.Login;
    using CATI.Core.Utilities.Controllers;
    using CATI.Core.Abstracts.Factories;
    using CATI.Core.Utilities.Enums.Dynamic;
    using CATI.Core.Storage;
    using CATI.Core.Utilities.Models;

    public partial class InterviewPageController : CatiHeaderBodyFooterPageController, IWebEventsBridge, IScanData, IReceieveQuestionAnswer
    {
    }
}
