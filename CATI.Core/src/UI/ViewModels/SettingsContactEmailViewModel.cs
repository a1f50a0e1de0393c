/*
 * Lets the user send a support request by email: they enter an address and details, may pick a
 * project in a searchable dialog, and may attach an image chosen with the device file picker. The
 * navigating view model sets Email, HasSetEmail and HasProjects through the view factory before
 * the view is loaded. OnAppearing then picks the full or limited form from the page controller
 * type and, only for the full form with projects, loads the project list in the background.
 * Submitting uploads the attachment first to get its address, then sends the request with device
 * logs, enumerator info and the selected poll id. On success it navigates back; on failure it sets
 * ErrorText.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Pages;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Network;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.Device.Models;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class SettingsContactEmailViewModel : CatiBodyViewModelBase
    {
        #region Private Attributes

        private readonly IViewFactory _viewFactory;
        private readonly IDeviceService _deviceService;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;
        private readonly NetworkService _networkService;
        private readonly InterviewerPollManager _interviewerPollManager;
        private readonly EnumeratorService _enumeratorService;
        private string _email;
        private string _details;
        private bool _isFull;
        private string _errorText;
        bool _hasSetEmail;
        bool _hasProjects;
        PastPollRecord _selectedProject;
        IList<PastPollRecord> _projects;
        private string _attachmentInstructions;
        /// <summary>
        /// Image chosen through the picker, or null when there is none; it selects which
        /// instruction text is shown and whether SendAttachment runs on submit.
        /// </summary>
        private FileInfo _attachment;

        #endregion

        #region Constructors

        /// <summary>
        /// Every service is required: a null dependency throws an argument exception here, before
        /// any command can run.
        /// </summary>
        public SettingsContactEmailViewModel(IViewFactory viewFactory, IMessagingService msgService, IDeviceService deviceService, IRestService restService, INetworkSettings networkSettings, NetworkService networkService, SurveySyncController surveySyncController, InterviewerPollManager interviewerPollManager, EnumeratorService enumeratorService) : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _networkService = networkService ?? throw new ArgumentException(nameof(networkService));
            _interviewerPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));

            // This command receives the tapped link from the instructions HTML, whose href tells
            // AttachItemActionAsync whether to pick or remove an image.
            AttachItemLinkCommand = new Command(async data => await AttachItemActionAsync(data));
            SearchCommand = new Command(() => SearchCommandAction());
            SubmitCommand = new Command(async () => await SubmitActionAsync());
        }

        #endregion

        #region Public Attributes

        /// <summary>
        /// Changing Email (or Details below) raises IsValid as well, so bindings to it are
        /// re-evaluated.
        /// </summary>
        public string Email
        {
            get { return _email; }
            set
            {
                if(SetProperty(ref _email, value))
                {
                    NotifyWatchers(nameof(IsValid));
                }
            }
        }

        public string Details
        {
            get { return _details; }
            set
            {
                if(SetProperty(ref _details, value))
                {
                    NotifyWatchers(nameof(IsValid));
                }
            }
        }

        /// <summary>
        /// Set in OnAppearing from the hosting page controller; OnBackButton reads it to choose the
        /// page to return to.
        /// </summary>
        public bool IsFull
        {
            get { return _isFull; }
            set { SetProperty(ref _isFull, value); }
        }

        /// <summary>
        /// Needs non-empty Details and an Email that passes IsEmail; a null Email makes the
        /// null-conditional comparison false. It does not read SelectedProject.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(Details) && Email?.IsEmail() == true;

        /// <summary>
        /// Derived from ErrorText: true whenever a message is set, such as after a failed send.
        /// </summary>
        public bool HasNetworkError => !string.IsNullOrEmpty(ErrorText);

        public string ErrorText
        {
            get { return _errorText; }
            set { SetProperty(ref _errorText, value); }
        }

        public bool HasSetEmail
        {
            get { return _hasSetEmail; }
            set { SetProperty(ref _hasSetEmail, value); }
        }

        /// <summary>
        /// Set by the navigating view model before display; OnAppearing fetches Projects only when
        /// this and IsFull are both true.
        /// </summary>
        public bool HasProjects
        {
            get { return _hasProjects; }
            set { SetProperty(ref _hasProjects, value); }
        }

        /// <summary>
        /// Set by the picker dialog's tap action; SendEmail parses its PollId into the request.
        /// </summary>
        public PastPollRecord SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                if (SetProperty(ref _selectedProject, value))
                {
                    NotifyWatchers(nameof(IsValid));
                }
            }
        }

        public IList<PastPollRecord> Projects
        {
            get { return _projects; }
            set { SetProperty(ref _projects, value); }
        }

        /// <summary>
        /// Translated HTML with its link placeholders filled in; rebuilt in OnAppearing and after
        /// each attach or remove.
        /// </summary>
        public string AttachmentInstructions
        {
            get { return _attachmentInstructions; }
            set { SetProperty(ref _attachmentInstructions, value); }
        }

        public ICommand AttachItemLinkCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand SubmitCommand { get; }

        #endregion

        #region Override Methods

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Any controller other than LoginPageController means the full form, reached from
            // inside the app.
            bool isFull = !(PageController is LoginPageController);
            IsFull = isFull;

            AttachmentInstructions = GetAttachmentInstructions();

            // The fetch runs off the UI thread and only the assignment to Projects is marshalled
            // back to it; when the condition fails, Projects is left as it was.
            if (IsFull && HasProjects)
            {
                Task.Run(async () =>
                {
                    var prev = await _interviewerPollManager.GetActivieAndPastPollsAsync();

                    var projects = prev;

                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Projects = projects;
                    });
                });
            }
        }

        /// <summary>
        /// Also called after a successful submit. The full form returns to the contact home and the
        /// limited form to settings home; the method always returns true.
        /// </summary>
        public override bool OnBackButton()
        {
            if (IsFull)
            {
                var v = _viewFactory.GetView<SettingsContactHomeViewModel>();

                PageController.LoadBody(v);
            }
            else
            {
                var v = _viewFactory.GetView<SettingsHomeViewModel>();

                PageController.LoadBody(v);
            }

            return true;
        }

        /// <summary>
        /// The default texts carry #KEY# markers matching the dictionary keys. The add link's href
        /// therefore becomes "attach" and the remove link's href "remove", which
        /// AttachItemActionAsync reads back.
        /// </summary>
        private string GetAttachmentInstructions()
        {
            Dictionary<string, string> replacements = new Dictionary<string, string>
            {
                { "ADD_LINK", "attach" },
                { "REMOVE_LINK", "remove" }
            };

            if (_attachment != null)
            {
                replacements.Add("FILE_NAME", _attachment.Name);
                return Translate.GetTranslation("settings.support_remove_image_html", "<b>Image:</b> #FILE_NAME# (<a href=\"#REMOVE_LINK#\">Remove</a>)", replacements);
            }
            else
            {
                return Translate.GetTranslation("settings.support_add_image_html", "<b>Attach image:</b> <a href=\"#ADD_LINK#\">Select Image</a> <i>(screen shot of issue - optional)</i>", replacements);
            }
        }

        /// <summary>
        /// Any href other than "remove" opens the file picker, and a cancelled pick (null) keeps
        /// the previous attachment. For example, tapping Remove clears _attachment, so the rebuilt
        /// text falls back to the select-image prompt.
        /// </summary>
        private async Task AttachItemActionAsync(object data)
        {
            if (data is LinkData linkData)
            {
                string action = linkData.GetAttributeValue("href");
                if ("remove".Equals(action))
                {
                    _attachment = null;
                }
                else
                {
                    var fileInfo = await _deviceService.GetDeviceFileThroughPickerAsync();

                    if (fileInfo != null)
                    {
                        _attachment = fileInfo;
                    }
                }

                AttachmentInstructions = GetAttachmentInstructions();
            }
            else
            {
                // Non-link data changes nothing except this log entry.
                Log.Error("Object sent back is not a LinkData");
            }
        }

        /// <summary>
        /// Does nothing while busy or while an alert is already up; otherwise it builds a picker
        /// dialog over Projects and loads it into the dialog subview slot.
        /// </summary>
        private void SearchCommandAction()
        {
            if (IsBusy || Page.HasAlert()) return;

            // Each row is a label bound to PublicName inside a cell at least 30 units high.
            var itemTemplate = new DataTemplate(() =>
            {
                var cell = new ViewCell
                {
                    View = new AtLeastHeightView()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Start,
                        AtLeast = 30,
                        Body = new Label()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 14,
                            TextColor = Color.Black,
                            Margin = new Thickness(3, 0),
                        }.Apply(l => l.SetBinding(Label.TextProperty, "PublicName"))
                    }
                };
                return cell;
            });

            var dialog = new DialogCatiPicker()
            {
                Style = Xamarin.Forms.Application.Current.GetResourceStyle("DialogPicker"),
                CloseCommand = new Command(() => Page.HideAlert()),
                CancelCommand = new Command(() => Page.HideAlert()),
                ItemTemplate = itemTemplate,
            }.Apply(p =>
            {
                p.SetSearchSet(Projects);

                // Matches a case-insensitive substring of PublicName, and records with no name
                // never match. For example, the search "SUR" matches "My survey".
                p.IncludeInSearchFunc = (obj, search) =>
                {
                    var lowerCaseSearch = search?.ToLower();

                    if (obj is PastPollRecord pastPollRecord)
                    {
                        return pastPollRecord?.PublicName?.ToLower()?.Contains(lowerCaseSearch) == true;
                    }

                    return false;
                };

                // Selection and closing happen on the UI thread; the chosen record is read later
                // by SendEmail.
                p.ItemTappedAction = (obj) =>
                {
                    if (obj is PastPollRecord pastPollRecord)
                    {
                        Log.Info(pastPollRecord.PublicName + " is selected");
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            SelectedProject = pastPollRecord;
                            Page.HideAlert();
                        });
                    }
                    else
                    {
                        Log.Error("obj is not a type PastPollRecord");
                    }
                };
            });

            var dlgBkg = Alerts.CreateDialogBackground().Apply(cv => cv.Content = dialog);

            PageController.LoadSubview((int) CatiPageController.Subview.Dialog, dlgBkg);
        }

        /// <summary>
        /// IsBusy blocks overlapping submits and is cleared in finally, along with the loading
        /// dialog, even if a request throws.
        /// </summary>
        private async Task SubmitActionAsync()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            ThreadHelper.RunOnUiThread(() =>
            {
                // Clears any earlier error before a new attempt.
                ErrorText = string.Empty;
            });

            var progressDialog = Alerts.ShowLoadingDialogInfo(
                Page,
                string.Empty,
                Translate.GetTranslation("dialog.uploading", "Uploading"),
                _networkService.HasInternet,
                QuickTranslate.DialogCancel,
                () => Log.Info("Cancel"),
                () => Log.Info("Close"));

            var progressUpdate = new ProgressDisplaySync(progressDialog);

            try
            {
                // The attachment goes first so that its upload address can be put into the email
                // request. A failed upload yields null, and the email is still sent without it.
                string attachmentUri = null;
                if (_attachment != null)
                {
                    attachmentUri = await SendAttachment(progressUpdate);
                }

                var response = await SendEmail(attachmentUri, progressUpdate);
                // Any unsuccessful response is reported with the no-network message, whatever its
                // cause.
                if(response.IsSuccess())
                {
                    OnBackButton();
                }
                else
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        ErrorText = QuickTranslate.DialogNetworkErrorNoNetwork;
                    });
                }
            }
            finally
            {
                Page.HideAlert();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Splits the attachment path into folder and file name for the upload request. It sends
        /// the display name and the enumerator id as extra data, using an empty string when there
        /// is no enumerator info. Returns the server's upload address, or null when the upload
        /// fails.
        /// </summary>
        private async Task<string> SendAttachment(IProgressUpdate progressUpdate)
        {
            var split = _attachment.Path.SplitPathAndFile();
            var _pathWithSubFolders = split.Item1;
            var _file = split.Item2;

            var request = new RequestSendMedia(new FileUploadData(_pathWithSubFolders, _file, _attachment.ContentType));
            var data = new Dictionary<string, string>{{"imgfilename", _attachment.Name},
                {"UserId", _enumeratorService.EnumeratorInfo?.Id.ToString() ?? "" } };

            var response = await request.DoRequestAsync(data, _restService, _networkSettings.ApiEndpoint, _networkSettings.Token, progressUpdate: progressUpdate);
            if (response.IsSuccess() == false)
            {
                Log.Warning("Unable to upload file " + _attachment.Path);
                return null;
            }

            return response.UploadAddress;
        }

        private async Task<ResponseGeneric> SendEmail(string attachmentUri, IProgressUpdate progressUpdate)
        {
            string email = Email;
            string additionalComments = Details;
            // Reads device logs with the log name and limit shown and sends them with the request.
            string logs = await _deviceService.GetLogsAsync("GpCati", 1024);
            EnumeratorInfo info = _enumeratorService?.EnumeratorInfo;
            long? pollingId = null;
            // A missing selection or a non-numeric PollId leaves the poll id null; for example
            // "1234" gives 1234 and "abc" gives null.
            if(SelectedProject != null && long.TryParse(SelectedProject.PollId, out long pid))
            {
                pollingId = pid;
            }

            var request = new RequestEnumeratorSupport();
            var data = new RequestEnumeratorSupport.Data
            {
                Email = email,
                AdditionalComments = additionalComments,
                Logs = logs,
                Info = info,
                PollId = pollingId,
                FilePath = attachmentUri
            };

            // The payload is wrapped in an anonymous object whose one property is named data.
            return await request.DoRequestAsync(new { data }, _restService, _networkSettings.ApiEndpoint, _networkSettings.Token, progressUpdate: progressUpdate);

        }

        #endregion
    }
}
