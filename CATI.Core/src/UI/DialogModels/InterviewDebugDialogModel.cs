/*
 * Debug dialog for the survey HTML file that the app writes. Export copies that file from the app
 * directory to the public directory, and Share hands the app-directory copy to the platform share
 * sheet. Both actions first check SurveyConfig.WriteHtmlFile; when it is false they show an error
 * dialog and stop. The file system and device service are required constructor arguments, while
 * the caller supplies CloseCommand.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.ViewModels;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.Package.Survey;

namespace CATI.Core.UI.DialogModels
{
    public class InterviewDebugDialogModel : CatiViewModelBase
    {
        private ICommand _closeCommand;
        private readonly IFileSystemMobile _fileSystem;
        private readonly IDeviceService _deviceService;
        private ICommand _exportCommand;
        private ICommand _shareCommand;

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }

        public ICommand ExportCommand
        {
            get => _exportCommand;
            private set => SetProperty(ref _exportCommand, value);
        }

        public InterviewDebugDialogModel(IFileSystemMobile fileSystem, IDeviceService deviceService)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));

            // Both commands are created here and have private setters, so only these two actions
            // can be bound. Each command wraps its async method in an async lambda.
            ExportCommand = new Xamarin.Forms.Command(async () =>
            {
                await ExportActionAsync();
            });

            ShareCommand = new Xamarin.Forms.Command(async () =>
            {
                await ShareActionAsync();
            });
        }

        public ICommand ShareCommand
        {
            get => _shareCommand;
            private set => SetProperty(ref _shareCommand, value);
        }

        private async Task ExportActionAsync()
        {
            if (!SurveyConfig.WriteHtmlFile)
            {
                Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, "Application is not currently writing " + SurveyConfig.HtmlFileName);
                return;
            }

            var appDir = _fileSystem.GetAppDirectory();
            var publicDir = _fileSystem.GetPublicDirectory();
            var fileName = SurveyConfig.HtmlFileName;

            // Used only in the log and alert texts; the write itself receives the directory and
            // the file name separately.
            var outPath = System.IO.Path.Combine(publicDir, fileName);

            // The whole file is read from the app directory and then written under the same name
            // in the public directory.
            var data = (await _fileSystem.ReadFileAsync(appDir, fileName));
            var result = await _fileSystem.WriteFileAsync(publicDir, fileName, data);

            // A null or empty result string from WriteFileAsync is treated as a failed write, and
            // any other value as success.
            if (string.IsNullOrEmpty(result))
            {
                GarmeRia.Core.Log.Error("Problem writing to " + outPath);
                Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, "Error writing to " + outPath + ". ");
            }
            else
            {
                GarmeRia.Core.Log.Info("Coppied " + System.IO.Path.Combine(appDir, fileName) + " to " + System.IO.Path.Combine(publicDir, fileName));
                // The success notice reuses the no-action error dialog, with an empty title.
                Alerts.ShowNoActionErrorDialog(Page, string.Empty, "SurveyDom coppied to " + outPath);
            }
        }

        private async Task ShareActionAsync()
        {
            if (!SurveyConfig.WriteHtmlFile)
            {
                Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, "Application is not currently writing " + SurveyConfig.HtmlFileName, QuickTranslate.DialogOk, null, null);
                return;
            }

            var appDir = _fileSystem.GetAppDirectory();
            var fileName = SurveyConfig.HtmlFileName;

            // Shares the app-directory file directly; nothing is copied to the public directory
            // first.
            var path = System.IO.Path.Combine(appDir, fileName);

            await _deviceService.LaunchNativeShareAsync("Share...", path, "plain/text");
        }
    }
}
