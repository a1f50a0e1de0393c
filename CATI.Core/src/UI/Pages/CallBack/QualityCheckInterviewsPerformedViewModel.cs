/*
 * Drives a page that lists the quality-check interview records of one poll, lets the user find one
 * by its short state id, and opens the quality-check interview view for it. On appearing it
 * fetches the records off the UI thread, sorts them by call date and publishes them on the UI
 * thread. A search popup filters that list, and tapping a row sets the selection. Continue checks
 * that a record is chosen and still inside its check window before swapping the body view. The
 * caller must set Poll, and CallBackPolls and Polls are handed on unchanged to whichever view
 * comes next, back or forward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Mobile.Web;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;
 
namespace CATI.Core.UI.Pages.CallBack
{
    public class QualityCheckInterviewsPerformedViewModel : CatiBodyViewModelBase
    {
        /// <summary>
        /// _viewFactory builds the next body view in OnBackButton and ContinueAction; _restService
        /// and _networkSettings feed the single REST call in LoadPollSurveysAsync.
        /// </summary>
        private readonly IViewFactory _viewFactory;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;
 
        private QualityCheckPollInfo _poll;
        private IList<QualityCheckData> _surveys;
        /// <summary>
        /// Set only by a tap in the search popup and read by ContinueAction, which refuses to go on
        /// while it is null.
        /// </summary>
        private QualityCheckData _surveySelected;
        private bool _showUserPollStateId;
        /// <summary>
        /// Last text chosen in the search popup; it seeds the popup's search box and its first
        /// filter the next time the popup opens.
        /// </summary>
        private string _displaySearchString;
        private string _placeholderString;
 
        public ICommand ContinueCommand { get; }
        public ICommand SearchTappedCommand { get; }
 
        public QualityCheckInterviewsPerformedViewModel(Info info,
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            IViewFactory viewFactory,
            IRestService restService,
            INetworkSettings networkSettings) :
            base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            // Each dependency is checked here, so a missing one fails at construction rather than
            // on the first load or tap.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
 
            ContinueCommand = new Command(() => { this.ContinueAction(); });
            SearchTappedCommand = new Command(() => { this.SearchTappedAction(); });
        }
 
        /// <summary>
        /// Not read here except to pass on unchanged to the polls view on back and to the interview
        /// view on continue.
        /// </summary>
        public IList<PollViewModel> CallBackPolls { get; set; }
        public IList<QualityCheckPollInfo> Polls { get; set; }
 
        public QualityCheckPollInfo Poll
        {
            get => _poll;
            set => SetProperty(ref _poll, value);
        }
 
        public IList<QualityCheckData> AllSurveys
        {
            get => _surveys;
            set => SetProperty(ref _surveys, value);
        }
 
        public QualityCheckData SurveySelected
        {
            get => _surveySelected;
            set => SetProperty(ref _surveySelected, value);
        }
 
        public bool ShowUserPollStateId
        {
            get => _showUserPollStateId;
            set => SetProperty(ref _showUserPollStateId, value);
        }
 
        public string DisplaySearchString
        {
            get => _displaySearchString;
            set => SetProperty(ref _displaySearchString, value);
        }
 
        public string PlaceholderString
        {
            get => _placeholderString;
            set => SetProperty(ref _placeholderString, value);
        }
 
        public override void OnAppearing()
        {
            base.OnAppearing();
 
            this.PlaceholderString = "Please Select a Survey";
 
            // Only fetches when nothing has been loaded yet. An empty result never assigns
            // AllSurveys, so it stays null and a later appearance fetches again.
            if (this.AllSurveys == null)
            {
                // IsBusy goes true here, and every exit of LoadPollSurveysAsync (failed response,
                // empty list, success or exception) clears it on the UI thread.
                this.IsBusy = true;
                // The request runs off the UI thread; every UI change it makes is marshalled back
                // through RunOnUiThread.
                ThreadHelper.RunOffUiThread(async () =>
                {
                    await this.LoadPollSurveysAsync();
                });
            }
        }
 
        public override bool OnBackButton()
        {
            // Only CallBackPolls and Polls are passed back; the chosen poll, the loaded records
            // and the search text are not carried over. This method also serves as the close
            // action of every load error dialog, so any load failure returns the user to the polls
            // view.
            var updatedView = _viewFactory.GetView<QualityCheckPollsViewModel>(viewModel =>
            {
                viewModel.CallBackPolls = this.CallBackPolls;
                viewModel.Polls = this.Polls;
            });
            this.PageController.LoadBody(updatedView);
 
            return true;
        }
 
        private async Task LoadPollSurveysAsync()
        {
            try
            {
                // Poll must be set before the page appears; a null Poll throws here and ends in
                // the catch block's unexpected-error dialog.
                var resp = await (new RequestQualityCheckSurveysForPoll(this.Poll.PollId, 1, 100))
                    .DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
                if (!resp.IsSuccess())
                {
                    // The lambda handed to the network error dialog navigates back, so a failed
                    // response leaves this page once the dialog is done.
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Alerts.ShowNetworkError(this.Page, resp, null, null, () => { this.OnBackButton(); });
                        this.IsBusy = false;
                    });
                    return;
                }
 
                // A null QualityChecks yields null here, which the UI step below treats the same
                // as an empty list; OrderBy puts the earliest call first.
                IList<QualityCheckData> qualityData = resp.QualityChecks?.OrderBy(qd => qd.CallDateUtc).ToList(); //we need to show the orsted way they we want wehn showing to thte enumerators
 
                ThreadHelper.RunOnUiThread(() =>
                {
                    // Only a non-empty list is published; otherwise a warning dialog is shown
                    // whose confirm and close actions both navigate back.
                    if (qualityData != null && qualityData.Count > 0)
                    {
                        this.AllSurveys = qualityData;
                    }
                    else
                    {
                        Alerts.ShowConfirmWarnDialog(this.Page,
                            "",
                            Translate.GetTranslation("callback.poll_has_no_call_backs",
                                "This poll does not have any surveys available for review.  Please try again later."),
                            QuickTranslate.DialogOk, onConfirmAction: () => { this.OnBackButton(); },
                            onCloseAction: () => { this.OnBackButton(); });
                    }
 
                    this.IsBusy = false;
                });
            }
            catch (Exception ex)
            {
                Log.Error("Error in LoadPollSurveysAsync", ex);
                ThreadHelper.RunOnUiThread(() =>
                {
                    Alerts.ShowUnexpectedError(this.Page, null,
                        onClosedAction: () => { this.OnBackButton(); });
                    this.IsBusy = false;
                });
            }
        }
 
        private void ContinueAction()
        {
            // Without a record picked in the search popup, the user gets an error dialog and stays
            // on the page.
            if (this.SurveySelected == null)
            {
                Alerts.ShowConfirmErrorDialog(this.Page, QuickTranslate.DialogError,
                    Translate.GetTranslation("callback.no_survey_selected", "No survey selected"),
                    QuickTranslate.DialogOk); return;
            }
 
            // QualitycheckPeriod is a number of hours counted from CallDateUtc. For example, a
            // call at 10:00 UTC with a period of 48 can be continued until 10:00 UTC two days
            // later; after that, this warning is shown instead and no navigation happens.
            if (this.SurveySelected.CallDateUtc.AddHours(this.SurveySelected.QualitycheckPeriod) < DateTime.UtcNow)
            {
                // Hours become days for the message, with more decimals as the value shrinks: 72
                // hours gives 3 and "3", 30 gives 1.25 and "1", 12 gives 0.5 and "0.5", 2 gives
                // about 0.083 and "0.08", and 0.2 gives about 0.008, which shows as "0".
                var days = this.SurveySelected.QualitycheckPeriod / 24d;
                var daysStr = $"{days:0}"; //for othersthen the ones  below
                if (days < 0.01)
                {
                    daysStr = "0";
                }
                else if (days < 0.10) //0.1 to 0.099 really but with translation and formatting it is double/floatt issues.. just a quick hack
                {
                    daysStr = $"{days:0.00}";
                }
                else if (days < 1)
                {
                    daysStr = $"{days:0.0}";
                }
 
                // The DAYS entry is handed to the translation call, whose default text carries a
                // #DAYS# marker for it.
                var controlData = new Dictionary<string, string>()
                {
                    {"DAYS", daysStr}
                };
 
                Alerts.ShowConfirmWarnDialog(this.Page,
                    Translate.GetTranslation("callback.quality_check_not_possible", "Quality Check No Longer Possible"),
                    Translate.GetTranslation("callback.call_back_time_expired_html",
                        @"Your case can no longer make the call back for a quality check for this case as too much time has elapsed.<br/><br/>Please not that a time restriction is there as the data was already processed for this survey.<br/><br/>Please ensure that you are doing quality check call backs within <b>#DAYS# days</b> of the interview having been completed.",
                        controlData, true),
                    QuickTranslate.DialogOk); return;
            }
 
            // The interview view receives both poll lists, the poll, the full record list and the
            // chosen record.
            var updatedView = _viewFactory.GetView<QualityCheckInterviewViewModel>(viewModel =>
            {
                viewModel.CallBackPolls = this.CallBackPolls;
                viewModel.Polls = this.Polls;
                viewModel.Poll = this.Poll;
                viewModel.Surveys = this.AllSurveys;
                viewModel.Survey = this.SurveySelected;
            });
            this.PageController.LoadBody(updatedView);
        }
 
        /// <summary>
        /// Builds a fresh search popup on every tap: a list of records filtered by short state id,
        /// shown over a dialog background and closed by cancel, by the close icon or by picking a
        /// row.
        /// </summary>
        public void SearchTappedAction()
        {
            var viewModel = new SearchPopUpViewModel()
            {
                TitleText = "Search",
                TitleTextColor = AppResourceConstants.PrimaryWhite,
                HeaderColor = AppResourceConstants.PrimaryQuaviVioBlue,
                SearchText = this.DisplaySearchString,
                PlaceholderText = this.PlaceholderString
            };//set it using the appResources for colors so that it does not need to be sepciifed whenver we need to use it
            viewModel.CancelCommand = new Command(() =>
            {
                this.Page.HideAlert();//we want to make sure this works every time
            });
            viewModel.CloseIconCommand = new Command(() => { this.Page.HideAlert(); });
 
 
 
 
            //create a template to be used on the questionnaires page, it requires heavy customization so do it where we load the reguired samples
            var dataTemplate = new DataTemplate(() =>
            {
                //Create Controls
                var viewCellLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 20,
                    TextColor = Color.Black,
                    Padding = new Thickness(5, 10)
                };
                // Each row shows only the record's ShortUserPollStateId.
                viewCellLabel.SetBinding(Label.TextProperty, "ShortUserPollStateId");
 
                var viewCell = new ViewCell()
                {
                    View = viewCellLabel
                };
 
                viewCellLabel.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                        {
                            // The binding context is read at tap time, so the record used is
                            // whichever one the cell shows then. A context that is not
                            // QualityCheckData does nothing and leaves the popup open.
                            if (viewCell.BindingContext is QualityCheckData surveyData)
                            {
                                // Picking a row updates the popup text, the remembered search
                                // string and the selection, then closes the popup.
                                viewModel.SearchText = surveyData.ShortUserPollStateId;
                                this.DisplaySearchString = surveyData.ShortUserPollStateId;
                                this.SurveySelected = surveyData;
 
                                this.Page.HideAlert();
                            }
                        }
                    )
                });
 
 
                return viewCell;
            });
 
            viewModel.ListContent =
                new ListViewSearchable
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
 
                    ItemTemplate = dataTemplate,
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.None,
                    IncludeInSearchFunc = (o, s) =>
                    {
                        // Items that are not QualityCheckData are never listed. A blank or
                        // whitespace search lists every record; otherwise the test is a
                        // lower-cased substring match, so "ab" matches "X-AB12". A record with a
                        // null ShortUserPollStateId drops out as soon as any text is typed.
                        var found = false;
 
                        if (o is QualityCheckData data)
                        {
                            if (string.IsNullOrWhiteSpace(s))
                            {
                                found = true;
                            }
                            else
                            {
                                found = data?.ShortUserPollStateId?.ToLower()?.Contains(s?.ToLower()) == true;
                            }
                        }
 
                        return found;
                    }
                };
 
            // ListContent is read back as ListViewSearchable; if that cast fails, the popup is
            // never shown and only a critical log entry records it.
            var searchList = viewModel.ListContent as ListViewSearchable;
            if (searchList == null)
            {
                Log.Critical("Error setting up ListViewSearchable searchList inside of QualityCheckInterviewsPerformedViewModel.SearchTappedAction");
                return;
            }
 
            // The records are set before filtering. Filtering by the remembered search string
            // makes a reopened popup start with the earlier narrowed list.
            searchList.SetSearchSet(this.AllSurveys);
            searchList.FilterBy(this.DisplaySearchString);
 
            // Every text change in the popup re-filters the same list through TextChangedAction.
            var searchPopUp = new SearchPopUp()
            {
                BindingContext = viewModel,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                TextChangedAction = (s) => { searchList.FilterBy(s); }
            };
 
            //load it surrounded by background to help visuals
            var background = Alerts.CreateDialogBackground(null);
            background.Content = searchPopUp;
 
            // The popup sits inside the dialog background and is loaded as the page's Alert
            // subview.
            this.PageController.LoadSubview((int)PageViewType.Alert, background);
        }
    }
    /// <summary>
    /// A view cell whose view is an empty grid with two columns, the first sized to its content and
    /// the second taking the rest, in a single content-sized row.
    /// </summary>
    public class SearchPopUpViewCell : ViewCell
    {
        public SearchPopUpViewCell(QualityCheckData data)
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
 
  
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
  
 
            this.View = grid;
        }
    }
}
