/*
 * An empty view model that only inherits NotifyBase notification.
 */
using GarmeRia.UI.Common.ViewModels;
using GarmeRia.UI.PagesWithSubviews.ViewModels;


namespace CATI.Core.UI.Pages.CallBack
{
    public class ReconnectInterviewCommonModel : NotifyBase
    {
    }
}
