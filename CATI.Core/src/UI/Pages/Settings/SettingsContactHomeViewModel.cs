/*
 * Drives the settings contact screen. Three commands swap the page body: one to a hotline view,
 * one to an email view prefilled with the enumerator's email and whether the interviewer has
 * active or past polls, and one that starts a recovery run. The back button loads the settings
 * home body instead. A recovery run sets IsBusy on the UI thread, works off it through the
 * recovery service, and reports through a callback that shows dialogs. Its final result writes
 * ShowRecoverButton and the config's EmergencyBackupDone flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Settings
{
    public class SettingsContactHomeViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly NetworkService _networkService;
        private readonly InterviewerPollManager _interviewerPollManager;
        private readonly EnumeratorService _enumeratorService;
        private readonly RecoveryService _recoveryService;
        private readonly AppDatabase _appDatabase;

        /// <summary>
        /// Backing field for ShowRecoverButton. Write it only through the property, so the change
        /// goes through SetProperty.
        /// </summary>
        private bool _showRecoverButton;

        public ICommand HotlineCommand { get; }
        public ICommand EmailCommand { get; }
        public ICommand BackupProcessCommand { get; }

        public bool ShowRecoverButton
        {
            get => _showRecoverButton;
            set => SetProperty(ref _showRecoverButton, value);
        }

        /// <summary>
        /// Six of the injected services are null-checked here and throw ArgumentNullException. The
        /// info, msgService and surveySyncController arguments go straight to the base constructor
        /// without a check here.
        /// </summary>
        public SettingsContactHomeViewModel(Info info, IViewFactory viewFactory, IMessagingService msgService, InterviewerPollManager interviewerPollManager, EnumeratorService enumeratorService, SurveySyncController surveySyncController, NetworkService networkService, RecoveryService recoveryService, AppDatabase appDatabase) : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _interviewerPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _recoveryService = recoveryService ?? throw new ArgumentNullException(nameof(recoveryService));
            _appDatabase = appDatabase ?? throw new ArgumentNullException(nameof(appDatabase));

            HotlineCommand = new Command(() => { HotlineAction(); });
            EmailCommand = new Command(async () => { await EmailActionAsync(); });
            BackupProcessCommand = new Command(() => { BackupProcessAction(); });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Re-read on every appearance, so a change to the config flag made since the last
            // visit is reflected in the button.
            ShowRecoverButton = CatiApp.Config.EmergencyBackupNeeded;
        }

        public override bool OnBackButton()
        {
            // Replaces the current body with the settings home view and returns true.
            var view = _viewFactory.GetView<SettingsHomeViewModel>();
            PageController.LoadBody(view);
            return true;
        }

        private void HotlineAction()
        {
            var view = _viewFactory.GetView<SettingsContactCallViewModel>();
            PageController.LoadBody(view);
        }

        private async Task EmailActionAsync()
        {
            // If EnumeratorInfo is null, email is null and hasSetEmail is false.
            var email = _enumeratorService.EnumeratorInfo?.Email;
            var hasSetEmail = !string.IsNullOrEmpty(email);
            // Awaited before the view is built, so the initializer below receives final values
            // rather than a pending task.
            var hasProjects = await _interviewerPollManager.HasActiveOrPastPollsAsync();
            var view = _viewFactory.GetView<SettingsContactEmailViewModel>(vm =>
            {
                vm.Email = email;
                vm.HasSetEmail = hasSetEmail;
                vm.HasProjects = hasProjects;
            });
            PageController.LoadBody(view);
        }

        private void BackupProcessAction()
        {
            // Stops a second run from starting while one is active, for example on a double tap.
            // IsBusy is only cleared in the finally block of ProcessAsync.
            if (IsBusy)
            {
                return;
            }

            // Looked up once here and captured by the progress callback, so each report reuses the
            // same strings.
            var translateSuccess = GarmeRia.Package.Translator.Translate.GetTranslation("common.success", "Success");
            var translateFailed = GarmeRia.Package.Translator.Translate.GetTranslation("common.failed", "Failed");

            // A local async void, so it can be handed to RunOffUiThread. The catch logs any
            // failure, and the finally always clears IsBusy on the UI thread.
            async void ProcessAsync()
            {
                try
                {
                    // The same source is passed to the recovery service and captured by the
                    // dialog's cancel actions, so cancelling in the dialog reaches the running
                    // process.
                    var cancellationSource = new CancellationTokenSource();
                    var cancellationToken = cancellationSource.Token;

                    await _recoveryService.RunUserPollStateRecoveryProcess(cancellationSource, Progress);

                    // All UI work in this callback is marshalled to the UI thread. On completion,
                    // zero or fewer failures shows "success / total" and marks the backup done.
                    // Any failure shows "failed / total" and keeps the recover button visible.
                    void Progress(int total, int success, int failed, bool completed)
                    {
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            if (completed)
                            {
                                if (failed <= 0)
                                {
                                    var text = $"{success} / {total} {translateSuccess}";
                                    Alerts.ShowConfirmInfoDialog(Page, "", text, QuickTranslate.DialogOk);

                                    ShowRecoverButton = false;
                                    CatiApp.Config.EmergencyBackupDone = true;
                                }
                                else
                                {
                                    var text = $"{failed} / {total} {translateFailed}";
                                    Alerts.ShowConfirmErrorDialog(Page, "", text, QuickTranslate.DialogOk);

                                    ShowRecoverButton = true;
                                    CatiApp.Config.EmergencyBackupDone = false;
                                }
                            }
                            else
                            {
                                // Example: total 10, success 3, failed 1 gives queued 4, the
                                // message "4 / 10", "3 Success", "1 Failed", and a progress of
                                // 0.4.
                                var queued = success + failed;
                                var message = $"{queued} / {total}\n{success} {translateSuccess}\n{failed} {translateFailed}";
                                var cancelAction = new Action(() => cancellationSource.Cancel());
                                // A loading dialog is requested on every intermediate report, with
                                // the current message and counts.
                                var progressModal = Alerts.ShowLoadingDialogInfo(Page, "", message, _networkService.HasInternet, QuickTranslate.DialogCancel, cancelAction, () => cancellationSource.Cancel());

                                var progress = 0d;
                                // When nothing has been processed yet, progress stays at 0 and the
                                // division is skipped.
                                if (queued > 0)
                                {
                                    progress = (double)queued / total;
                                }
                                progressModal.UpdateProgress(progress);
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    Log.Critical("Error during the recovery process", e);
                }
                finally
                {
                    ThreadHelper.RunOnUiThread(() => { IsBusy = false; });
                }
            }

            // IsBusy is raised on the UI thread before the work is dispatched off it.
            ThreadHelper.RunOnUiThread(() => 
            {
                IsBusy = true;
            });
            ThreadHelper.RunOffUiThread(ProcessAsync);
        }
    }
}
