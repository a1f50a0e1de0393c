/*
 * A view model for a quality-check review screen in a callback flow. It receives the poll and
 * survey lists and the current selections from the screen that opens it, and requires all five in
 * OnAppearing. Its three commands post a typed comment for the selected survey through
 * SendNotesAsync. On failure they show a network error and stay on the page; on success they load
 * the next body view with the same context. Back navigation returns to the intro view, and IsBusy
 * keeps two comment requests from running at once.
 */
namespace CATI.Core.UI.Pages.CallBack;
using CATI.Core.UI.Components;
using GarmeRia.Package.Translator;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;
using CATI.Core.Services;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.UI.Pages.Shared;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeRia.Network.Common.Services;

public class QualityCheckInterviewReviewViewModel : CatiBodyViewModelBase
{
    private readonly IViewFactory _viewFactory;
    private readonly IRestService _restService;
    private readonly INetworkSettings _networkSettings;

    public ICommand CompleteCommand { get; }

    public ICommand DifferentRespondentCommand { get; }

    public ICommand DoNotMatchCommand { get; }

    public QualityCheckInterviewReviewViewModel(Info info,
        IMessagingService msgService,
        EnumeratorService enumeratorService,
        NetworkService networkService,
        SurveySyncController surveySyncController,
        IViewFactory viewFactory,
        IRestService restService,
        INetworkSettings networkSettings)
        : base(info, msgService, enumeratorService, networkService, surveySyncController)
    {
        _viewFactory = viewFactory ?? throw new System.ArgumentNullException(nameof(viewFactory));
        _restService = restService ?? throw new System.ArgumentNullException(nameof(restService));
        _networkSettings = networkSettings ?? throw new System.ArgumentNullException(nameof(networkSettings));

        // Each command only starts its async action, so a second tap can arrive while a request is
        // still running; the IsBusy check in SendNotesAsync covers that case.
        this.CompleteCommand = new Command(async () => await CompleteActionAsync());
        this.DifferentRespondentCommand = new Command(async () => await DifferentRespondentActionAsync());
        this.DoNotMatchCommand = new Command(async () => await DoNotMatchActionAsync());
    }

    public IList<PollViewModel> CallBackPolls { get; set; }

    public IList<QualityCheckPollInfo> Polls { get; set; }

    /// <summary>
    /// Poll and Notes go through SetProperty, while the lists and Survey are plain auto-properties
    /// that are only set once by the creating view's initializer.
    /// </summary>
    private QualityCheckPollInfo _poll;
    public QualityCheckPollInfo Poll
    {
        get => _poll;
        set => SetProperty(ref _poll, value);
    }

    public IList<QualityCheckData> Surveys { get; set; }

    public QualityCheckData Survey { get; set; }

    private string _notes;
    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    #region LifeCycle
    public override void OnAppearing()
    {
        base.OnAppearing();

        // These values have to be set in the GetView initializer before the page appears; a
        // missing one throws here rather than failing later inside a command or navigation.
        if (CallBackPolls == null)
        {
            throw new System.ArgumentNullException("CallBackPolls must be supplied to this view");
        }
        if (Polls == null)
        {
            throw new System.ArgumentNullException("Polls must be supplied to this view");
        }
        if (Poll == null)
        {
            throw new System.ArgumentNullException("Poll must be supplied to this view");
        }
        if (Surveys == null)
        {
            throw new System.ArgumentNullException("Surveys must be supplied to this view");
        }
        if (Survey == null)
        {
            throw new System.ArgumentNullException("Survey must be supplied to this view");
        }
    }
    #endregion

    #region OS Events

    public override bool OnBackButton()
    {
        // The same five values are handed back so that the intro view can open this review again
        // without losing its selection.
        var view = _viewFactory.GetView<QualityCheckInterviewIntroViewModel>(vm =>
        {
            vm.CallBackPolls = CallBackPolls;
            vm.Polls = Polls;
            vm.Poll = Poll;
            vm.Surveys = Surveys;
            vm.Survey = Survey;
        });

        PageController.LoadBody(view);
        return true;
    }

    #endregion //OS Events

    #region Internal

    private async Task CompleteActionAsync()
    {
        // Null and empty notes both count as length 0, so the dialog is shown and nothing is sent.
        // Whitespace-only notes such as " " have length 1 and are accepted.
        if ((Notes?.Length ?? 0) <= 0)
        {
            Alerts.ShowConfirmWarnDialog(Page,
                Translate.GetTranslation("callback.add_notes",
                    "Please Add Notes"),
                Translate.GetTranslation("callback.add_notes_msg",
                    "You must input notes to be able to continue."),
                QuickTranslate.DialogOk);
        }
        else
        {
            var response = await SendNotesAsync(RequestQualityCheckAddComment.CommentType.Complete, this.Notes);
            // On failure the page and the typed Notes stay unchanged, so the user can press
            // Complete again.
            if (!response.IsSuccess())
            {
                Alerts.ShowNetworkError(Page, response);
            }
            else
            {
                // The end view receives the full context, including the selected Survey.
                var view = _viewFactory.GetView<QualityCheckInterviewReviewEndViewModel>(vm =>
                {
                    vm.CallBackPolls = CallBackPolls;
                    vm.Polls = Polls;
                    vm.Poll = Poll;
                    vm.Surveys = Surveys;
                    vm.Survey = Survey;
                });

                PageController.LoadBody(view);
            }
        }
    }

    private async Task DifferentRespondentActionAsync()
    {
        // The comment text is the fixed string "DifferentRespondent", not the user's Notes. On
        // success, Surveys goes to AllSurveys and no Survey is passed, so the next view starts
        // without a chosen interview.
        var response = await SendNotesAsync(RequestQualityCheckAddComment.CommentType.DifferentRespondent, "DifferentRespondent");
        if (!response.IsSuccess())
        {
            Alerts.ShowNetworkError(Page, response);
        }
        else
        {
            var view = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>(vm =>
            {
                vm.CallBackPolls = CallBackPolls;
                vm.Polls = Polls;
                vm.Poll = Poll;
                vm.AllSurveys = Surveys;
            });

            PageController.LoadBody(view);
        }
    }

    private async Task DoNotMatchActionAsync()
    {
        // This follows the same path as DifferentRespondentActionAsync, with the DoNotMatch type
        // and the fixed text "DoNotMatch".
        var response = await SendNotesAsync(RequestQualityCheckAddComment.CommentType.DoNotMatch, "DoNotMatch");
        if (!response.IsSuccess())
        {
            Alerts.ShowNetworkError(Page, response);
        }
        else
        {
            var view = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>(vm =>
            {
                vm.CallBackPolls = CallBackPolls;
                vm.Polls = Polls;
                vm.Poll = Poll;
                vm.AllSurveys = Surveys;
            });

            PageController.LoadBody(view);
        }
    }

    private async Task<Response> SendNotesAsync(RequestQualityCheckAddComment.CommentType type, string notes)
    {
        Response response = null;

        // While a request is running, nothing is sent. The method returns a built Response with
        // HttpCode 0 and NetworkEx set, and the caller passes it through the same IsSuccess check
        // as a real reply.
        if (IsBusy)
        {
            response = new Response
            {
                HttpCode = 0,
                NetworkEx = new System.ArgumentException($"{IsBusy} is true, unable to send the request")
            };
        }
        else
        {
            // IsBusy is set before the await and cleared in finally, so it is reset even if
            // building or sending the request throws. The exception still propagates to the
            // calling action.
            this.IsBusy = true;
            try
            {
                var request = new RequestQualityCheckAddComment();

                // UserPollStateId ties the comment to the selected Survey, which OnAppearing
                // requires to be non-null.
                var postData = new RequestQualityCheckAddComment.PostData(type)
                {
                    UserPollStateId = this.Survey.UserPollStateId,
                    Notes = notes
                };

                // The endpoint and auth provider are read from the network settings on every call,
                // not cached in this view model.
                response = await request.DoRequestAsync(postData, _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);

            }
            finally
            {
                this.IsBusy = false;
            }
        }

        return response;
    }

    #endregion //Internal
}
