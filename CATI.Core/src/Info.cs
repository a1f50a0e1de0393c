/*
 * Builds an HTML summary string for an about or info screen from the app's release constants, the
 * device's OS and model, and the install id from the app database. In debug configuration it also
 * adds the API endpoint and user id from the network settings. Info keeps no state of its own
 * beyond the services handed to its constructor, and GetAppHtml rebuilds the whole string on every
 * call.
 */
using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using System;
using System.Text;
using CATI.Core.Storage;
using GarmeRia.Package.Authentication;

namespace CATI.Core
{
    public class Info
    {
        private IPackageInfo _appInfo;
        private IDeviceInfo _deviceInfo;
        private INetworkSettings _networkSettings;
        private AppDatabase _appDatabase;
        private IAuthenticationSettings _authenticationSettings;
        private IAppUserData _userData;

        public Info(IPackageInfo appInfo, IDeviceInfo deviceInfo, INetworkSettings networkSettings, AppDatabase appDatabase,
            IAuthenticationSettings authenticationSettings, IAppUserData userData)
        {
            // Every dependency is required, so a null argument throws ArgumentNullException with
            // that parameter's name and no partly built Info can exist.
            _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
            _deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _appDatabase = appDatabase ?? throw new ArgumentNullException(nameof(appDatabase));
            _authenticationSettings = authenticationSettings ?? throw new ArgumentNullException(nameof(authenticationSettings));
            _userData = userData ?? throw new ArgumentNullException(nameof(userData));
        }

        public string GetAppHtml()
        {
            // The markup is assembled in sections, each a div with its own font size, separated by
            // br tags. Service values are appended as they are, with no escaping.
            StringBuilder info = new StringBuilder();
            info.AppendLine("<htlm><head></head><body>");

            info.AppendLine("<div style=\"font-size: 1.2em\">");
            info.AppendLine("<b>QuaviVio Interviewer</b></br>");
            info.Append("Fox").Append(" - ").Append("Apricot").AppendLine("</br>");
            info.AppendLine("</div>");
            info.AppendLine("<div style=\"font-size: 1em\">");
            // Release number, then the build number in parentheses. The release date is added only
            // when the nullable constant has a value, and it is formatted day-month-year with
            // dashes.
            info.Append(AppConsts.APP_RELEASE_NUMBER).Append(" (").Append(641).AppendLine(")");
            if(AppConsts.RELEASE_DATE_CONST.HasValue)
            {
                info.Append(" ").Append(AppConsts.RELEASE_DATE_CONST.Value.ToString("dd-MM-yyyy"));
            }
            info.AppendLine("</div>");
            info.AppendLine("</br>");
            info.AppendLine("<div style=\"font-size: 1em\">");
            info.AppendLine("<b>Device Info</b></br>");
            info.Append(_deviceInfo.Os).Append(" ").Append(_deviceInfo.OsVersion).AppendLine("</br>");
            info.Append(_deviceInfo.Manufacturer).Append(" ").Append(_deviceInfo.Model).AppendLine("</br>");
            info.Append(_appDatabase.InstallId).AppendLine("</br>");
            info.AppendLine("</div>");
            info.AppendLine("</br>");
            // The network section appears only when the config's Debug flag is set, so normal
            // builds never show the endpoint or user id.
            if (CatiApp.Config.Debug)
            {
                info.AppendLine("<div style=\"font-size: 1em\">");
                info.AppendLine("<b>Network Info</b></br>");
                info.Append(_networkSettings.ApiEndpoint).AppendLine("</br>");
                info.Append(_networkSettings.UserId).AppendLine("</br>");
                info.AppendLine("</div>");
                info.AppendLine("</br>");
            }

            info.AppendLine("</body></htlm>");

            return info.ToString();
        }
    }
}
