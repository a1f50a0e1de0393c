/*
 * Drives a developer settings screen for testing call recording. It asks for record permission,
 * records an audio file, plays it back, encrypts and decrypts it through EncryptorTripleDes, and
 * places a phone call to a number built from a chosen country code. The controls depend on three
 * flags: the recording service's IsRecording, the local IsPlaying and _hasRecording. After each
 * action, UpdateButtonActiveStates turns these into the enabled states of Record, Play and Pause.
 * Record and Play only start something when nothing is recording or playing, and PauseAction is
 * the one path that ends either activity, which is also where a finished recording's file path is
 * captured.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core.Extensions;
using GarmeRia.Core.Models;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.Common.Models;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Plugin.Permissions.Abstractions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using CATI.Core.UI.Components;

namespace CATI.Core.UI.Pages.Settings
{
    public class DeveloperRecordingViewModel : CatiBodyViewModelBase
    {
        /// <summary>
        /// Button label used while CanRecord is false; UpdateLoadText switches to UNLOAD_RECORDING
        /// once recording is possible.
        /// </summary>
        private const string LOAD_RECORDING = "Load Rec. Object";
        private const string UNLOAD_RECORDING = "Unload Rec. Object";
        private string _loadText;
        /// <summary>
        /// Assigned only when PauseAction stops a recording; Play, Encrypt and Decrypt all take
        /// their folder and file name from it.
        /// </summary>
        private string _recordedFilePath;

        IList<ListDisplayTemplate<CountryCodeInfo>> _countryCodeList;

        string _phoneNumber;

        bool _recordActive;
        bool _playActive;
        bool _isPlaying;
        bool _pauseActive;

        private readonly IViewFactory _viewFactory;
        private readonly IFileSystemMobile _fileSystem;
        private readonly IMediaService _mediaService;
        private readonly IDeviceService _deviceService;
        private readonly IAudioRecordingService _audioRecordingService;
        private readonly EnumeratorService _enumeratorService;
        private readonly InterviewerAppService _appService;

        private const string KEY_ENUMERATORID = "EnumeratorId";

        /// <summary>
        /// Set from the path returned by StopRecord, so a blank path turns it back to false; it is
        /// what DoesRecordingExist reports for enabling Play.
        /// </summary>
        private bool _hasRecording;

        public ICommand LoadRecordingCommand { get; }
        public ICommand CallCommand { get; }

        /// <summary>
        /// Computed from the service on every read, so nothing raises a change for it
        /// automatically; code that may have altered permission calls
        /// NotifyWatchers(nameof(RecordingSetUp)).
        /// </summary>
        public bool RecordingSetUp
        {
            get
            {
                return _audioRecordingService?.CanRecord() ?? false;
            }
        }

        public String LoadText
        {
            get
            {
                return _loadText;
            }

            set
            {
                SetProperty(ref _loadText, value);
            }
        }

        public String RecordedFilePath
        {
            get
            {
                return _recordedFilePath;
            }

            set
            {
                SetProperty(ref _recordedFilePath, value);
            }
        }

        public IList<ListDisplayTemplate<CountryCodeInfo>> CountryCodeList
        {
            get
            {
                return _countryCodeList;
            }
            set
            {
                SetProperty(ref _countryCodeList, value);
            }
        }

        public String PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }
            set
            {
                SetProperty(ref _phoneNumber, value);
            }
        }

        /// <summary>
        /// -1 means no selection, which CallActionAsync treats as out of range, so Call does
        /// nothing until OnLoad supplies a real index.
        /// </summary>
        int _selectedCountryCode = -1;
        public int SelectedCountryCode
        {
            get
            {
                return _selectedCountryCode;
            }
            set
            {
                SetProperty(ref _selectedCountryCode, value);
            }
        }

        public ICommand RecordCommand { get; }

        public bool RecordActive
        {
            get
            {
                return _recordActive;
            }
            set
            {
                SetProperty(ref _recordActive, value);
            }
        }

        /// <summary>
        /// Read live from the service like RecordingSetUp, so RecordAction and PauseAction notify
        /// watchers by name after starting or stopping a recording.
        /// </summary>
        public bool IsRecording
        {
            get
            {
                return _audioRecordingService?.IsRecording ?? false;
            }
        }

        public ICommand PlayCommand { get; }

        public bool PlayActive
        {
            get
            {
                return _playActive;
            }
            set
            {
                SetProperty(ref _playActive, value);
            }
        }

        /// <summary>
        /// Unlike IsRecording this is a local flag: set from PlayAudioFromFile's result and cleared
        /// by PauseAction or by the playback-finished callback.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                SetProperty(ref _isPlaying, value);
            }
        }

        public ICommand PauseCommand { get; }

        public bool PauseActive
        {
            get
            {
                return _pauseActive;
            }
            set
            {
                SetProperty(ref _pauseActive, value);
            }
        }

        public ICommand EncryptFileCommand { get; }
        public ICommand DecryptFileCommand { get; }

        public DeveloperRecordingViewModel(
            Info info,
            IViewFactory viewFactory,
            IMessagingService msgService,
            SurveySyncController surveySyncController,
            IFileSystemMobile fileSystem,
            IMediaService mediaService,
            IDeviceService deviceService,
            IAudioRecordingService audioRecordingService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            InterviewerAppService appService) 
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            // Each dependency is checked here so the actions below can call the services without
            // null checks.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _mediaService = mediaService ?? throw new ArgumentNullException(nameof(mediaService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingService = audioRecordingService ?? throw new ArgumentNullException(nameof(audioRecordingService));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _appService = appService ?? throw new ArgumentNullException(nameof(appService));

            // Record, Play and Pause run synchronously; the other commands wrap async methods.
            CallCommand = new Command(async () => await CallActionAsync());
            LoadRecordingCommand = new Command(async () => await LoadRecordingAction());
            RecordCommand = new Command(() => RecordAction());
            PlayCommand = new Command(() => PlayAction());
            PauseCommand = new Command(() => PauseAction());
            EncryptFileCommand = new Command(async () => await EncryptActionAsync());
            DecryptFileCommand = new Command(async () => await DecryptActionAsync());

            // At construction _hasRecording is false and nothing is active, so Play and Pause
            // start disabled, Record enabled, and the label matches the current permission.
            UpdateLoadText();
            UpdateButtonActiveStates();
        }

        public override void OnLoad(PageBase page)
        {
            base.OnLoad(page);

            // Country codes are fetched off the UI thread so the page can appear before the list
            // is ready.
            ThreadHelper.RunOffUiThread(async () =>
            {
                IsBusy = true;

                try
                {
                    var allCodes = await _appService.GetCountryCodesAsync();
                    if (allCodes != null)
                    {
                        // Item1 is the sorted list and Item2 the index to preselect for the
                        // country code from IpData; a missing IpData passes null.
                        var sortedAndSelected = allCodes.SortAndGetSelectedIndex(_enumeratorService?.IpData?.CountryCode);

                        // An empty or missing result leaves the earlier list and the -1 selection
                        // untouched, so Call stays inert.
                        if (sortedAndSelected.Item1 != null && sortedAndSelected.Item1.Count > 0)
                        {
                            // Both bound properties are set on the UI thread in one step, so the
                            // selected index is applied to the list it belongs to.
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                CountryCodeList = sortedAndSelected.Item1;
                                SelectedCountryCode = sortedAndSelected.Item2;
                            });
                        }
                    }
                }
                finally
                {
                    // Cleared in finally so a failed fetch does not leave the page stuck busy.
                    IsBusy = false;
                }
            });
        }

        public override bool OnBackButton()
        {
            // Back replaces this body with the view for DeveloperViewModel instead of leaving the
            // page.
            View view = _viewFactory.GetView<DeveloperViewModel>();
            PageController.LoadBody(view);
            return true;
        }

        private async Task CallActionAsync()
        {
            // Call does nothing until SelectedCountryCode is a valid index into CountryCodeList.
            var list = CountryCodeList;
            var index = SelectedCountryCode;
            if (list == null || index < 0 || index >= list.Count)
            {
                return;
            }
            // Example: with three codes and index 1, the second entry's Item is passed to
            // BuildPhoneNumber together with PhoneNumber.
            var countryCode = list[index]?.Item;
            var phone = PhoneNumber.BuildPhoneNumber(countryCode);
            await _deviceService.MakeCallAsync(phone);
        }

        private async Task LoadRecordingAction()
        {
            // Without permission the button requests it; with permission it only stops current
            // activity, and in both cases the label and buttons are refreshed afterwards.
            if (!_audioRecordingService.CanRecord())
            {
                //ask for permissions
                await _audioRecordingService.RequestRecordAccessAsync();
                NotifyWatchers(nameof(RecordingSetUp));
            }
            else
            {
                // Stops playback or ends a recording in progress.
                if (IsPlaying || IsRecording)
                {
                    // PauseAction stops playback first or, if only recording, stops it and records
                    // the file path.
                    PauseAction();
                }
                NotifyWatchers(nameof(RecordingSetUp));
            }

            UpdateLoadText();
            UpdateButtonActiveStates();
        }

        private void RecordAction()
        {

            if (!IsRecording && !IsPlaying)
            {
                // A new GUID per recording gives each file a distinct name under the relative
                // Calls folder; the enumerator id travels with it as metadata.
                var path = $"./Calls/Test_{Guid.NewGuid()}";
                _audioRecordingService.StartRecord(path,
                    new Dictionary<string, string>
                    {
                        { KEY_ENUMERATORID, _enumeratorService.UserId }
                    });

                // Needed because IsRecording has no setter that would raise the change.
                NotifyWatchers(nameof(IsRecording));
            }

            UpdateButtonActiveStates();

        }

        private void PlayAction()
        {
            if (!IsRecording && !IsPlaying)
            {
                // Before any recording has been stopped the path is empty, so an error dialog
                // appears instead of playback.
                if (String.IsNullOrEmpty(RecordedFilePath))
                {
                    Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, $"{nameof(RecordedFilePath)} does not have a value");
                }
                else
                {
                    var path = RecordedFilePath.SplitPathAndFile();
                    // The callback may arrive off the UI thread, so it clears IsPlaying and
                    // refreshes the buttons on the UI thread.
                    IsPlaying = _mediaService.PlayAudioFromFile(path.Item1, path.Item2, () =>
                    {
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            IsPlaying = false;

                            UpdateButtonActiveStates();
                        });
                    });
                }
            }

            // Runs even when nothing started, so the buttons always match the current flags.
            UpdateButtonActiveStates();
        }

        private void PauseAction()
        {
            // Playback is checked before recording; the media service is asked again because
            // playback may have ended before its callback cleared IsPlaying.
            if (IsPlaying)
            {
                if (_mediaService.IsPlaying())
                {
                    _mediaService.StopAudio();
                }

                IsPlaying = false;
            }
            else if (IsRecording)
            {
                // Stopping is what yields the file path, which then enables Play and gives Encrypt
                // and Decrypt their source.
                RecordedFilePath = _audioRecordingService.StopRecord();
                _hasRecording = !String.IsNullOrWhiteSpace(RecordedFilePath);
                NotifyWatchers(nameof(IsRecording));
            }

            UpdateButtonActiveStates();
        }

        private async Task EncryptActionAsync()
        {
            var path = RecordedFilePath.SplitPathAndFile();
            // Encrypts the recorded file into rec.enc in the same folder as the recording.
            var success = await new EncryptorTripleDes("REPLACE_WITH_24_CHAR_KEY", "8CHAR_IV").EncryptFileAsync(
                _fileSystem,
                path.Item1, path.Item2,
                path.Item1, "rec.enc");

            if (success)
            {
                Alerts.ShowConfirmInfoDialog(Page, String.Empty, "Successful Encryption", QuickTranslate.DialogOk, null);
            }
            else
            {
                Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, "Error during Encryption");
            }
        }

        private async Task DecryptActionAsync()
        {
            var path = RecordedFilePath.SplitPathAndFile();
            // Reads rec.enc from the recording's folder, so Encrypt must have run first, and
            // writes the result as dec.3gp beside it.
            var success = await new EncryptorTripleDes("REPLACE_WITH_24_CHAR_KEY", "8CHAR_IV").DecryptFileAsync(
                _fileSystem,
                path.Item1, "rec.enc",
                path.Item1, "dec.3gp");

            if (success)
            {
                Alerts.ShowConfirmInfoDialog(Page, String.Empty, "Successful Decryption", QuickTranslate.DialogOk, null);
            }
            else
            {
                Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, "Error during Decryption");
            }
        }

        private void UpdateLoadText()
        {
            if (RecordingSetUp)
            {
                LoadText = UNLOAD_RECORDING;
            }
            else
            {
                LoadText = LOAD_RECORDING;
            }
        }

        private void UpdateButtonActiveStates()
        {
            // Marshalled to the UI thread because callers include the playback callback and async
            // actions.
            ThreadHelper.RunOnUiThread(() =>
            {
                // Example: after a recording is stopped (_hasRecording true, nothing active) Play
                // and Record are enabled and Pause is disabled; while recording only Pause is
                // enabled.
                PlayActive = !IsRecording && !IsPlaying && DoesRecordingExist();
                RecordActive = !IsPlaying && !IsRecording;
                PauseActive = IsRecording || IsPlaying;
            });
        }

        private bool DoesRecordingExist()
        {
            return _hasRecording;
        }
    }
}
