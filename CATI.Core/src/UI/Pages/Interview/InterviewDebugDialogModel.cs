/*
 * View model behind the interview debug dialog, offering commands to export or share the survey
 * HTML file that the app writes. Export reads that file from the app directory and writes a copy
 * under the same name into the public directory, while share passes the app-directory path to the
 * device's native share sheet. Both actions first check SurveyConfig.WriteHtmlFile and, when it is
 * off, show an error dialog and stop without touching the file system. The file system and device
 * services are injected and required.
 */
using System;
using System.Windows.Input;
using GarmeRia.FileSystem.Common;
using Xamarin.Forms;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Services; 
using GarmeRia.Core;
using GarmeRia.Package.Survey;
using System.IO;
using System.Threading.Tasks;

namespace CATI.Core.UI.Pages.Interview
{
    /// <summary>
    /// InterviewDebugDialogModel class
    /// </summary>
    public class InterviewDebugDialogModel : CatiViewModelBase
    {
        /// <summary>
        /// Unlike the other commands, this one is not built in the constructor and has a public
        /// setter, so its value comes from whoever sets up the dialog.
        /// </summary>
        private ICommand _closeCommand;
        /// <summary>
        /// Gets or sets the CloseCommand
        /// </summary>
        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }
        /// <summary>
        /// Backing field for the ExportCommand
        /// </summary>
        private ICommand _exportCommand;
        /// <summary>
        /// Gets or sets the ExportCommand
        /// </summary>
        public ICommand ExportCommand
        {
            get => _exportCommand;
            // The private setter means only this class, in its constructor, assigns the export
            // command.
            private set => SetProperty(ref _exportCommand, value);
        }
        /// <summary>
        /// Local storage for FileSystem
        /// </summary>
        private readonly IFileSystemMobile _fileSystem;

        private readonly IDeviceService _deviceService;
        /// <summary>
        /// Initializes a new instance of the <see cref="InterviewDebugDialogModel"/> class.
        /// </summary>
        public InterviewDebugDialogModel(IFileSystemMobile fileSystem, IDeviceService deviceService)
        {
            // A null file system or device service throws ArgumentNullException at construction,
            // so the actions can use both without further null checks.
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            // Command takes a plain action, so the async lambda runs fire-and-forget and the view
            // does not wait for the copy to finish.
            ExportCommand = new Command(async () => await ExportActionAsync());
            ShareCommand = new Command(async () => await ShareActionAsync());
        }

        /// <summary>
        /// Backing field for the ShareCommand
        /// </summary>
        private ICommand _shareCommand;
        /// <summary>
        /// Gets the share command action
        /// </summary>
        public ICommand ShareCommand
        {
            get => _shareCommand;
            private set => SetProperty(ref _shareCommand, value);
        }
        /// <summary>
        /// Handles the exportaction
        /// </summary>
        private async Task ExportActionAsync()
        {
            // With HTML writing switched off there is no file to copy, so the method reports this
            // and returns before any read or write.
            if (!SurveyConfig.WriteHtmlFile)
            {
                Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, $"Application is not currently writing {SurveyConfig.HtmlFileName}", true);
                return;
            }

            var appDir = _fileSystem.GetAppDirectory();
            var publicDir = _fileSystem.GetPublicDirectory();
            var fileName = SurveyConfig.HtmlFileName;
            // The combined public path is used only in log and dialog messages; the write itself
            // takes the directory and name separately.
            var outPath = Path.Combine(publicDir, fileName);

            var contents = await _fileSystem.ReadFileAsync(appDir, fileName);
            var resultSave = await _fileSystem.WriteFileAsync(publicDir, fileName, contents);
            // WriteFileAsync's string result is the success signal: null or empty counts as
            // failure, and any other value as success.
            if (string.IsNullOrEmpty(resultSave))
            {
                Log.Error($"Problem writing to {outPath}");
                Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, $"Error writing to {outPath}. ", true);
                return;
            }
            Log.Info($"Coppied {Path.Combine(appDir, fileName)} to {Path.Combine(publicDir, fileName)}");
            // The success message reuses the error-dialog helper, with an empty title.
            Alerts.ShowNoActionErrorDialog(Page, string.Empty, $"SurveyDom coppied to {outPath}", true);
        }
        /// <summary>
        /// Handles the share action
        /// </summary>
        private async Task ShareActionAsync()
        {
            // Same guard as export, but shown as a confirm dialog with an OK button and no
            // callbacks.
            if (!SurveyConfig.WriteHtmlFile)
            {
                Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, $"Application is not currently writing {SurveyConfig.HtmlFileName}",
                                                    QuickTranslate.DialogOk, null, null, true);
                return;
            }
            var appDir = _fileSystem.GetAppDirectory();
            var fileName = SurveyConfig.HtmlFileName;
            // Share points at the app-directory file itself, so it does not depend on export
            // having run first.
            var outPath = Path.Combine(appDir, fileName);

            // The title and the content-type string are passed to the native share call exactly as
            // written.
            await _deviceService.LaunchNativeShareAsync("Share...", outPath, "plain/text");

        }
    }
}
