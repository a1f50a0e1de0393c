/*
 * Developer test screen for audio recording, playback, file encryption and dialling a number.
 * OnLoad fetches country codes on a background task, sorts them with a selection based on the
 * enumerator's IP country, and publishes them on the UI thread. Record starts a recording at a new
 * path under Calls, tagged with the user id. Pause stops playback or ends the recording and keeps
 * the returned file path, and Play plays that file. UpdateButtonActiveStates recomputes which
 * buttons are enabled after every action, from IsRecording, IsPlaying and whether a finished
 * recording exists. Encrypt and Decrypt work on files in the recording's directory.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.View;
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
using Xamarin.Forms;
using QuickTranslate = CATI.Core.UI.Components.QuickTranslate;

namespace CATI.Core.UI.ViewModels
{
	public class DeveloperRecordingViewModel: CatiBodyViewModelBase
	{
#region Constants

		/// <summary>
		/// Button captions picked by UpdateLoadText according to RecordingSetUp.
		/// </summary>
		private const string LOAD_RECORDING   = "Load Rec. Object";
		private const string UNLOAD_RECORDING = "Unload Rec. Object";
		/// <summary>
		/// Metadata key under which RecordAction stores the user id when starting a recording.
		/// </summary>
		private const string KEY_ENUMERATORID = "EnumeratorId";

#endregion

		#region Backing Values
		private string                                                 _loadText;
		private string                                                 _recordedFilePath;
		private IList<ListDisplayTemplate<CountryCodeInfo>> _countryCodeList;
		private string                                                 _phoneNumber;
		private bool                                                   _recordActive;
		private bool                                                   _playActive;
		private bool                                                   _isPlaying;
		private bool                                                   _pauseActive;
        /// <summary>
        /// -1 means no country is selected; CallActionAsync dials nothing while the value is below
        /// 0.
        /// </summary>
        private int                                                    _selectedCountryCode = -1;
        
        private readonly IViewFactory                                   _viewFactory;
		private readonly IFileSystemMobile                              _fileSystem;
		private readonly IMediaService                                  _mediaService;
		private readonly IDeviceService                                 _deviceService;
		private readonly IAudioRecordingService                         _audioRecordingService;
		private readonly EnumeratorService                              _enumeratorService;
		private readonly InterviewerAppService                          _appService;
		/// <summary>
		/// Set only when StopRecord returns a non-blank path; DoesRecordingExist reads it to enable
		/// Play.
		/// </summary>
		private          bool                                           _hasRecording;
		#endregion

		#region Commands
		public ICommand LoadRecordingCommand { get; }
		public ICommand CallCommand          { get; }
		#endregion

		#region Binding Properties

		/// <summary>
		/// Queried from the recording service on every read; LoadRecordingAction calls
		/// NotifyWatchers so bindings read it again.
		/// </summary>
		public bool RecordingSetUp => _audioRecordingService?.CanRecord() ?? false;

		public string LoadText
        {
            get => _loadText;
            set { SetProperty(ref _loadText, value); }
        }

        public string RecordedFilePath
        {
            get => _recordedFilePath;
            set { SetProperty(ref _recordedFilePath, value); }
        }

        public IList<ListDisplayTemplate<CountryCodeInfo>> CountryCodeList
        {
            get => _countryCodeList;
            set { SetProperty(ref _countryCodeList, value); }
        }
        
        public string PhoneNumber
        {
            get => _phoneNumber;
            set { SetProperty(ref _phoneNumber, value); }
        }

        public int SelectedCountryCode
        {
            get => _selectedCountryCode;
            set { SetProperty(ref _selectedCountryCode, value); }
        }

        public ICommand RecordCommand { get; }

        public bool RecordActive
        {
            get => _recordActive;
            set { SetProperty(ref _recordActive, value); }
        }

        /// <summary>
        /// Read live from the recording service with no backing field, so RecordAction and
        /// PauseAction notify watchers explicitly after changing it.
        /// </summary>
        public bool IsRecording => _audioRecordingService?.IsRecording ?? false;

        public ICommand PlayCommand { get; }

        public bool PlayActive
        {
            get => _playActive;
            set { SetProperty(ref _playActive, value); }
        }

        /// <summary>
        /// Unlike IsRecording, this value is stored here. It is cleared by PauseAction or by the
        /// playback-finished callback in PlayAction.
        /// </summary>
        public bool IsPlaying
        {
            get => _isPlaying;
            set { SetProperty(ref _isPlaying, value); }
        }

        public ICommand PauseCommand { get; }

        public bool PauseActive
        {
            get => _pauseActive;
            set { SetProperty(ref _pauseActive, value); }
        }
        public ICommand EncryptFileCommand { get; }
        public ICommand DecryptFileCommand { get; }
        #endregion
        #region Constructor

        public DeveloperRecordingViewModel(IViewFactory                      viewFactory,
                                             IMessagingService               msgService,
                                             SurveySyncController            surveySyncController,
                                             IFileSystemMobile               fileSystem,
                                             IMediaService                   mediaService,
                                             IDeviceService                  deviceService,
                                             IAudioRecordingService          audioRecordingService,
                                             EnumeratorService               enumeratorService,
                                             NetworkService                  networkService,
                                             InterviewerAppService appService) : base(msgService, enumeratorService, networkService, surveySyncController)
		{
            _viewFactory           = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_fileSystem            = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
			_mediaService          = mediaService ?? throw new ArgumentNullException(nameof(mediaService));
			_deviceService         = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
			_audioRecordingService = audioRecordingService ?? throw new ArgumentNullException(nameof(audioRecordingService));
			_enumeratorService     = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
			_appService 		   = appService ?? throw new ArgumentNullException(nameof(appService));
			
			CallCommand       = new Command(async () => await CallActionAsync());

			LoadRecordingCommand     = new Command(async () => await LoadRecordingAction());
			RecordCommand = new Command(() => RecordAction());
			PlayCommand   = new Command(() => PlayAction());
			PauseCommand  = new Command(() => PauseAction());
			EncryptFileCommand = new Command(async () => await EncryptActionAsync());
			DecryptFileCommand = new Command(async () => await DecryptActionAsync());

			// Initial caption and button states are computed in the constructor, before any page
			// is attached.
			UpdateLoadText();
			UpdateButtonActiveStates();

		}
		#endregion

		public override void OnLoad(PageBase page)
		{
			base.OnLoad(page);

			// Runs on the thread pool, so the list is assigned on the UI thread; IsBusy is reset
			// in finally even when the fetch throws.
			Task.Run(async () =>
			         {
				         IsBusy = true;
				         try
				         {
					         IList<CountryCodeInfo> countryCodeItems = await _appService.GetCountryCodesAsync();
					         // A null result, or a sorted result with no entries, leaves
					         // CountryCodeList and the selection unchanged.
					         if (countryCodeItems != null)
					         {
						         (IList<ListDisplayTemplate<CountryCodeInfo>> results, int selectedIndex) = countryCodeItems
						                                                                                      .SortAndGetSelectedIndex(_enumeratorService?.IpData?.CountryCode);

						         if (results != null && results.Count > 0)
						         {
							         // The list and the selected index are published together on
							         // the UI thread, so a binding sees the index only with its
							         // list.
							         ThreadHelper.RunOnUiThread(() =>
							                                    {
								                                    CountryCodeList    = results;
								                                    SelectedCountryCode = selectedIndex;
							                                    });
						         }
					         }
				         }
				         finally
				         {
					         IsBusy = false;
				         }
			         });
		}

		public override bool OnBackButton()
		{
			// Back navigation replaces the body with the view for DeveloperViewModel and returns
			// true.
			View viewDeveloper = _viewFactory.GetView<DeveloperViewModel>();
			PageController.LoadBody(viewDeveloper);

			return true;
		}

		#region Action Methods

		private async Task CallActionAsync()
		{
			// Requires the country list to be loaded and a country selected; otherwise nothing is
			// dialled.
			if (CountryCodeList == null || SelectedCountryCode < 0 || SelectedCountryCode >= CountryCodeList.Count)
			{
				return;
			}
			// BuildPhoneNumber combines the typed PhoneNumber with the selected country entry
			// before the device places the call.
			CountryCodeInfo country     = CountryCodeList[SelectedCountryCode]?.Item;
			string                phoneNumber = PhoneNumber.BuildPhoneNumber(country);

			await _deviceService.MakeCallAsync(phoneNumber);
		}

		/// <summary>
		/// Without record permission, this asks for access. Otherwise it stops any playback or
		/// recording in progress. In both cases watchers re-read RecordingSetUp, and the caption
		/// and button states are refreshed.
		/// </summary>
		private async Task LoadRecordingAction()
		{
			if (!_audioRecordingService.CanRecord())
			{
				await _audioRecordingService.RequestRecordAccessAsync();
				this.NotifyWatchers(nameof(RecordingSetUp));
			}
			else
			{
				// PauseAction stops playback, or ends a recording in progress.
				if (IsPlaying || IsRecording)
				{
					PauseAction();
				}

				this.NotifyWatchers(nameof(RecordingSetUp));
			}

			UpdateLoadText();
			UpdateButtonActiveStates();
		}

		private void RecordAction()
		{
			// Ignored while recording or playing, but button states are still refreshed.
			if (!IsRecording && !IsPlaying)
			{
				// The GUID makes each test path unique, for example ./Calls/Test_ followed by a
				// new GUID.
				string path = $"./Calls/Test_{Guid.NewGuid()}";

				_audioRecordingService.StartRecord(path, new Dictionary<string, string>{
						{KEY_ENUMERATORID, _enumeratorService.UserId}
					});

				// IsRecording has no setter, so bindings are told to read it again.
				this.NotifyWatchers(nameof(IsRecording));
			}

			UpdateButtonActiveStates();
		}

		private void PlayAction()
		{
			if (!IsRecording && !IsPlaying)
			{
				// Shows an error dialog until a finished recording has set RecordedFilePath.
				if (string.IsNullOrEmpty(RecordedFilePath))
				{
					Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, "RecordedFilePath does not have a value");
				}
				else
				{
					(string directoryPath, string fileName) = RecordedFilePath.SplitPathAndFile();

					// IsPlaying takes the result of PlayAudioFromFile. The completion callback
					// clears it and refreshes the buttons on the UI thread.
					IsPlaying = _mediaService.PlayAudioFromFile(directoryPath, fileName, () =>
					                                                                                           {
						                                                                                           ThreadHelper.RunOnUiThread(() =>
						                                                                                                                      {
							                                                                                                                      IsPlaying = false;
							                                                                                                                      UpdateButtonActiveStates();
						                                                                                                                      });
					                                                                                           });
				}
			}

			UpdateButtonActiveStates();
		}

		private void PauseAction()
		{
			// Playback is checked first, so if both flags were set, only playback would be stopped
			// on this call.
			if (IsPlaying)
			{
				// The player is stopped only if it reports playing, but IsPlaying is cleared
				// either way.
				if (_mediaService.IsPlaying())
				{
					_mediaService.StopAudio();
				}

				IsPlaying = false;
			}
			else if (IsRecording)
			{
				// The path returned by StopRecord becomes RecordedFilePath; a blank path leaves
				// _hasRecording false, so Play stays disabled.
				RecordedFilePath = _audioRecordingService.StopRecord();
				_hasRecording    = !string.IsNullOrWhiteSpace(RecordedFilePath);
				this.NotifyWatchers(nameof(IsRecording));
			}

			UpdateButtonActiveStates();
		}

		
		/// <summary>
		/// Splits RecordedFilePath and writes an encrypted copy named rec.enc into the same
		/// directory, then reports success or failure in a dialog.
		/// </summary>
		private async Task EncryptActionAsync()
		{
			(string directoryPath, string fileName) = RecordedFilePath.SplitPathAndFile();

			bool retVal = await new EncryptorTripleDes("ENCRYPTION_KEY_PLACEHOLD", "IV_PLACE").EncryptFileAsync(_fileSystem,
			                                                                           directoryPath, fileName,
			                                                                           directoryPath, "rec.enc");
			if (retVal)
			{
				Alerts.ShowConfirmInfoDialog(Page,
				                             string.Empty, "Successful Encryption",
				                             Components.QuickTranslate.DialogOk, null, null);
			}
			else
			{
				Alerts.ShowNoActionErrorDialog(Page,
				                               Components.QuickTranslate.DialogError, "Error during Encryption");
			}
		}

		private async Task DecryptActionAsync()
		{
			(string directoryPath, string fileName) = RecordedFilePath.SplitPathAndFile();

			// Reads rec.enc from the recording's directory and writes dec.3gp beside it, so it
			// decrypts whatever the last Encrypt produced there.
			bool retVal = await new EncryptorTripleDes("ENCRYPTION_KEY_PLACEHOLD", "IV_PLACE").DecryptFileAsync(_fileSystem,
			                                                                               directoryPath, "rec.enc", 
			                                                                               directoryPath, "dec.3gp");

			if (retVal)
			{
				Alerts.ShowConfirmInfoDialog(Page,
				                             string.Empty, "Successful Decryption",
				                             Components.QuickTranslate.DialogOk, null, null);
			}
			else
			{
				Alerts.ShowNoActionErrorDialog(Page,
				                               Components.QuickTranslate.DialogError, "Error during Decryption");
			}
		}
		#endregion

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
			// All three flags are recomputed together on the UI thread. Recording gives Play off,
			// Record off, Pause on. Idle with a recording gives Play on, Record on, Pause off.
			// Idle without one gives Play off, Record on, Pause off.
			ThreadHelper.RunOnUiThread(() =>
			                           {
				                           PlayActive    = !IsRecording && !IsPlaying && DoesRecordingExist();
				                           RecordActive  = !IsPlaying && !IsRecording;
				                           PauseActive   = IsRecording || IsPlaying;
			                           });
		}

		/// <summary>
		/// check if a recorded file exists
		/// </summary>
		private bool DoesRecordingExist()
		{
			return _hasRecording;
		}
	}
}
