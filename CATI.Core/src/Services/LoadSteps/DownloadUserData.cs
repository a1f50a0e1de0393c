/*
 * Refreshes the list of the user's past polls as a load step, but only when Authentication reports
 * a login and NetworkService reports a connection. The refresh runs through Task.Run and is
 * awaited, so loading waits for it to finish. Any exception is logged, and the step returns true
 * either way.
 */
using System;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Authentication;
using CATI.Core.UI.Components;

namespace CATI.Core.Services.LoadSteps
{
    public class DownloadUserData : LoadStep
    {
        private readonly IInversionOfControl _ioc;

        public DownloadUserData(CatiApp app, IInversionOfControl ioc) : base(app)
        {
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
        }

        public override async Task<bool> LoadAsync()
        {
            try
            {
                //only download the user's data if they are logged in and have an internet connection
                var networkService = _ioc.Get<NetworkService>();
                // Both services are resolved before the check, so a failed resolution is caught
                // and logged below.
                var authentication = _ioc.Get<Authentication>();
                if (authentication.IsLoggedIn && networkService.HasInternet)
                {
                    // Task.Run moves the refresh onto a thread-pool thread, but the await still
                    // holds the step until it finishes, and exceptions from the lambda surface
                    // here and reach the catch.
                    await Task.Run(async () =>
                    {
                        //download the users past survey data
                        var interviewerPollManager = _ioc.Get<InterviewerPollManager>();
                        await interviewerPollManager.RefreshPastPollsListAsync();
                    });

                }
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step DownloadUserData", e);
            }

            return true;
        }

        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingAppData;
            if (CatiApp.Config.Debug)
            {
                msg = msg + " (DownloadUserData)";
            }

            return msg;
        }
    }
}
