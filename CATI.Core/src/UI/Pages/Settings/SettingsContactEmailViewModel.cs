/*
 * A support-contact form model that gathers a reply email, a problem description, an optional
 * project and one optional image, then sends them through the debugging service behind a
 * cancellable upload dialog. OnAppearing first picks the mode: IsFull is false when the page is
 * hosted by the login controller, and the project list is fetched off the UI thread only when
 * IsFull and HasProjects are both true. Taps on the HTML attachment links either open the device
 * file picker or clear the attachment, and each tap rebuilds the instruction text.
 * SubmitActionAsync uses IsBusy to ignore repeated taps and navigates back on success.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Login;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Models;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Network;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Device = GarmeRia.Device.Services;
using Forms = Xamarin.Forms;
using static GarmeRia.Package.Translator.Translate;

namespace CATI.Core.UI.Pages.Settings
{
	public class SettingsContactEmailViewModel : UI.Pages.Shared.CatiBodyViewModelBase
	{
		private readonly IViewFactory _viewFactory;
		private readonly Device.IDeviceService _deviceService;
		private readonly IRestService _restService;
		private readonly INetworkSettings _networkSettings;
		private readonly Device.NetworkService _networkService;
		private readonly InterviewerPollManager _interviewerPollManager;
		private readonly EnumeratorService _enumeratorService;
		private readonly DebuggingService _debuggingService;

		#region Observables

		private string _email;
		public string Email
		{
			get => _email;
			set
			{
				// Dependants of IsValid are only notified when SetProperty reports an actual
				// change, so assigning the same text again is silent.
				if (SetProperty(ref _email, value))
					this.NotifyWatchers(nameof(IsValid));
			}
		}

		private string _details;
		public string Details
		{
			get => _details;
			set
			{
				if (SetProperty(ref _details, value))
					this.NotifyWatchers(nameof(IsValid));
			}
		}

		private bool _isFull;
		public bool IsFull
		{
			get => _isFull;
			set => SetProperty(ref _isFull, value);
		}

		/// <summary>
		/// Null Email yields false because null == true is false; whitespace-only Details still
		/// counts as filled, since only null and empty are rejected.
		/// </summary>
		public bool IsValid => !string.IsNullOrEmpty(Details)
		                       && Email?.IsEmail() == true;

		/// <summary>
		/// True whenever ErrorText holds any non-empty text.
		/// </summary>
		public bool HasNetworkError => !string.IsNullOrEmpty(ErrorText);

		private string _errorText;
		public string ErrorText
		{
			get => _errorText;
			set => SetProperty(ref _errorText, value);
		}

		private bool _hasSetEmail;
		public bool HasSetEmail
		{
			get => _hasSetEmail;
			set => SetProperty(ref _hasSetEmail, value);
		}

		private bool _hasProjects;
		public bool HasProjects
		{
			get => _hasProjects;
			set => SetProperty(ref _hasProjects, value);
		}

		/// <summary>
		/// Set from the search dialog's tap handler; submission only uses it if its PollId parses
		/// as a number.
		/// </summary>
		private PastPollRecord _selectedProject;
		public PastPollRecord SelectedProject
		{
			get => _selectedProject;
			set
			{
				if (SetProperty(ref _selectedProject, value))
					this.NotifyWatchers(nameof(IsValid));
			}
		}

		private IList<PastPollRecord> _projects;
		public IList<PastPollRecord> Projects
		{
			get => _projects;
			set => SetProperty(ref _projects, value);
		}

		private string _attachmentInstructions;
		public string AttachmentInstructions
		{
			get => _attachmentInstructions;
			set => SetProperty(ref _attachmentInstructions, value);
		}

		#endregion

		#region Commands

		public ICommand AttachItemLinkCommand { get; }
		public ICommand SearchCommand { get; }
		public ICommand SubmitCommand { get; }

		#endregion

		#region Fields

		/// <summary>
		/// The single optional image sent with the request; null means none, and it drives both the
		/// instruction HTML and the attachment list built in SubmitActionAsync.
		/// </summary>
		private FileInfo _attachment;

		#endregion

		#region Initialization

		public SettingsContactEmailViewModel(Info info,
		                                     IViewFactory viewFactory,
		                                     IMessagingService msgService,
		                                     Device.IDeviceService deviceService,
		                                     IRestService restService,
		                                     INetworkSettings networkSettings,
		                                     Device.NetworkService networkService,
		                                     SurveySyncController surveySyncController,
		                                     InterviewerPollManager interviewerPollManager,
		                                     EnumeratorService enumeratorService,
		                                     DebuggingService debuggingService)
			: base(info, msgService, enumeratorService, networkService, surveySyncController)
		{
			// Each dependency is checked here so a missing one fails at construction rather than
			// at the first tap.
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
			_restService = restService ?? throw new ArgumentNullException(nameof(restService));
			_networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
			_networkService = networkService ?? throw new ArgumentException(nameof(networkService));
			_interviewerPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
			_enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
			_debuggingService = debuggingService ?? throw new ArgumentNullException(nameof(debuggingService));

			// The link command receives the tapped link object as its parameter and passes it on
			// for the href check in AttachItemActionAsync.
			AttachItemLinkCommand = new Forms.Command(async data => await AttachItemActionAsync(data));
			SearchCommand = new Forms.Command(SearchCommandAction);
			SubmitCommand = new Forms.Command(async () => await SubmitActionAsync());
		}

		#endregion

		#region Life cycle

		public override void OnAppearing()
		{
			base.OnAppearing();

			// A login controller host means a reduced form; this flag later chooses which page the
			// back button returns to.
			IsFull = !(PageController is LoginPageController);
			AttachmentInstructions = GetAttachmentInstructions();

			
			if (IsFull && HasProjects)
			{
				// The poll fetch runs off the UI thread, and only the assignment to the bound
				// Projects property is marshalled back onto it.
				ThreadHelper.RunOffUiThread(async () =>
				{
					var projects = await _interviewerPollManager.GetActivieAndPastPollsAsync();

					ThreadHelper.RunOnUiThread(() =>
					{
						Projects = projects;
					});
				});
			}
		}

		/// <summary>
		/// Always returns true, so the back press is treated as handled here and the host's default
		/// back behaviour does not run.
		/// </summary>
		public override bool OnBackButton()
		{
			if (IsFull)
			{
				var view = _viewFactory.GetView<SettingsContactHomeViewModel>();
				PageController.LoadBody(view);
			}
			else
			{
				var view = _viewFactory.GetView<SettingsHomeViewModel>();
				PageController.LoadBody(view);
			}

			return true;
		}

		#endregion

		#region Private

		/// <summary>
		/// The dictionary pairs each #KEY# placeholder in the fallback text with its value, so the
		/// hrefs become "attach" or "remove", which AttachItemActionAsync reads back.
		/// </summary>
		private string GetAttachmentInstructions()
		{
			var data = new Dictionary<string, string>
			{
				{"ADD_LINK", "attach"},
				{"REMOVE_LINK", "remove"},
			};

			if (_attachment != null)
			{
				data.Add("FILE_NAME", _attachment.Name);

				// With a file attached the text shows its name and a remove link; without one, a
				// select link is shown instead.
				return GetTranslation("settings.support_remove_image_html", "<b>Image:</b> #FILE_NAME# (<a href=\"#REMOVE_LINK#\">Remove</a>)", data, false);
			}

			return GetTranslation("settings.support_add_image_html", "<b>Attach image:</b> <a href=\"#ADD_LINK#\">Select Image</a> <i>(screen shot of issue - optional)</i>", data, false);
		}

		private async Task AttachItemActionAsync(object data)
		{
			if (data is LinkData linkData)
			{
				var link = linkData.GetAttributeValue("href");
				// Only the exact href "remove" clears the attachment; any other href, including
				// "attach", opens the picker.
				if ("remove".Equals(link))
				{
					_attachment = null;
				}
				else
				{
					var file = await _deviceService.GetDeviceFileThroughPickerAsync();
					// A null result, as when the picker is dismissed, keeps the previously chosen
					// file rather than clearing it.
					if (file != null)
						_attachment = file;
				}

				// Rebuilt after either branch so the link text matches the new attachment state.
				AttachmentInstructions = GetAttachmentInstructions();
			}
			else
			{
				Log.Error("Object sent back is not a LinkData");
			}
		}

		private void SearchCommandAction()
		{
			// Both guards stop a second picker from opening while a submit is running or another
			// alert is already showing.
			if (IsBusy)
				return;

			if (Page.HasAlert())
				return;

			var dataTemplate = new Forms.DataTemplate(() =>
			{
				var label = new Forms.Label
				{
					HorizontalOptions = Forms.LayoutOptions.Fill,
					VerticalOptions = Forms.LayoutOptions.Center,
					FontSize = 20,
					TextColor = Forms.Color.Black,
					Padding = new Forms.Thickness(5, 10)
				};
				// Each row binds its label to the record's PublicName, the same field the search
				// filter matches on.
				Forms.BindableObjectExtensions.SetBinding(label, Forms.Label.TextProperty, nameof(PastPollRecord.PublicName));

				return new Forms.ViewCell
				{
					View = label
				};
			});


			var searchView = new DialogCatiPicker
			{
				Style = Forms.Application.Current.GetResourceStyle("DialogPicker"),
				CloseCommand = new Forms.Command(() => Page.HideAlert()),
				CancelCommand = new Forms.Command(() => Page.HideAlert()),
				ItemTemplate = dataTemplate
			};

			searchView.SetSearchSet(Projects);
			// Matching is a case-insensitive substring test: a project named "Health Survey"
			// matches the search "heal".
			searchView.IncludeInSearchFunc = (obj, search) => (obj as PastPollRecord)?.PublicName?.ToLower()?.Contains(search?.ToLower()) == true;
			searchView.ItemTappedAction = (obj) =>
			{
				if (obj is PastPollRecord pastPollRecord)
				{
					Log.Info($"{pastPollRecord.PublicName} is selected");
					// Selection and closing the dialog are pushed onto the UI thread because
					// SelectedProject is bound to the view.
					ThreadHelper.RunOnUiThread(() =>
					{
						SelectedProject = pastPollRecord;
						Page.HideAlert();
					});
				}
				else
				{
					Log.Error($"obj is not a type {nameof(PastPollRecord)}");
				}
			};

			var contentView = Alerts.CreateDialogBackground();
			contentView.Content = searchView;

			// The dialog is loaded into the alert slot, which is why Page.HasAlert and
			// Page.HideAlert manage it.
			PageController.LoadSubview((int)PageViewType.Alert, contentView);
		}

		private async Task SubmitActionAsync()
		{
			if (IsBusy)
				return;

			// Set before any await so a second tap during the upload returns at the guard above.
			IsBusy = true;
			
			ThreadHelper.RunOnUiThread(() => { ErrorText = string.Empty; });

			var cancelSource = new CancellationTokenSource();
			var errorShown = false;

			// Both the cancel and close callbacks cancel the same token, so either one stops the
			// send that receives cancelSource.Token.
			IProgressUpdate progressUpdate = new ProgressDisplaySync(Page.ShowLoadingDialogInfo("",
			                                                                                    GetTranslation("dialog.uploading", "Uploading", null, true),
			                                                                                    _networkService.HasInternet,
			                                                                                    QuickTranslate.DialogCancel,
			                                                                                    () =>
			                                                                                    {
				                                                                                    Log.Info("Cancel");
				                                                                                    cancelSource.Cancel();
			                                                                                    },
			                                                                                    () =>
			                                                                                    {
				                                                                                    Log.Info("Close");
				                                                                                    cancelSource.Cancel();
			                                                                                    }));

			try
			{
				// Only a null Email falls back to the enumerator's stored address; an empty string
				// is sent as it is.
				var email = Email ?? _enumeratorService?.EnumeratorInfo?.Email;

				IList<FileInfo> requestAttachments = new List<FileInfo>();
				if (_attachment != null)
				{
					requestAttachments.Add(_attachment);
				}
				
				long? surveyId = null;
				if (SelectedProject != null)
				{
					
					// A PollId of "42" gives surveyId 42; a value that does not parse leaves
					// surveyId null, the same as no selection.
					if (long.TryParse(SelectedProject.PollId, out var pollId))
					{
						surveyId = pollId;
					}
				}
				
				var sendEmailResponse = await _debuggingService.SendSupportEmailWithAttachmentsAsync(email,
				                                                                                  Details,
				                                                                                  surveyId,
				                                                                                  "",
				                                                                                  requestAttachments,
				                                                                                  progressUpdate,
				                                                                                  cancelSource.Token);
				
				if (sendEmailResponse.IsSuccess())
				{
					Page.HideAlert();
					// Reuses the back-button navigation so a successful send leaves the page the
					// same way a back press would.
					OnBackButton();
				}
				else
				{
					// ShowNetworkError's result records whether an error alert replaced the
					// loading dialog, and the finally block reads it.
					errorShown = Page.ShowNetworkError(sendEmailResponse);
				}
			}
			finally
			{
				// This runs on success, on failure and when the send throws, so the loading dialog
				// never stays open; the network error that replaced it stays until it is closed. On
				// success it runs after the navigation triggered by OnBackButton.
				if (!errorShown)
				{
					Page.HideAlert();
				}
				IsBusy = false;
			}
		}

		/// <summary>
		/// Uploads _attachment as media, tagged with its file name and the enumerator id (empty
		/// when unknown), and returns the server's upload address, or null after logging a warning
		/// when the request fails; _attachment must be non-null before calling.
		/// </summary>
		private async Task<string> SendAttachment(IProgressUpdate progressUpdate)
		{
			// The stored path is split into folder and file name because the upload data takes
			// them separately.
			var (path, name) = _attachment.Path.SplitPathAndFile();
			var response = await new RequestSendMedia(new FileUploadData(path, name, _attachment.ContentType))
			                     .DoRequestAsync(new Dictionary<string, string>
			                                     {
				                                     {"imgfilename", _attachment.Name},
				                                     {"UserId", _enumeratorService.EnumeratorInfo?.Id.ToString() ?? ""}
			                                     },
			                                     _restService,
			                                     _networkSettings.ApiEndpoint,
			                                     _networkSettings.AuthProvider,
			                                     false,
			                                     progressUpdate);

			if (!response.IsSuccess())
			{
				Log.Warning($"Unable to upload file {_attachment.Name}");
				return null;
			}

			return response.UploadAddress;
		}
		#endregion
	}
}
