/*
 * Lists the surveys of one poll that can be checked and lets the user pick one to call back. If no
 * list was handed in, OnAppearing fetches it on a background task, orders it by call date and
 * applies it on the UI thread. A failed or empty result sends the user back to the poll list. A
 * search popup filters surveys by ShortUserPollStateId and sets SurveySelected when a row is
 * tapped. The Continue command then either warns that the check period has expired or opens the
 * interview view with the full context.
 */
namespace CATI.Core.UI.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows.Input;
	using CATI.Core.UI.Components;
	using CATI.Core.UI.Dialog;
	using CATI.Core.UI.DialogModels;
	using Models;
	using Network;
	using GarmeRia.Device.Extensions;
	using GarmeRia.Device.Services;
	using GarmeRia.Messaging.Common.Services;
	using GarmeRia.Network.Common.Models;
	using GarmeRia.Network.Common.Services;
	using GarmeRia.Package.Survey.Services;
	using GarmeRia.UI.Common.Components;
	using GarmeRia.UI.PagesWithSubviews.Pages;
	using GarmeRia.UI.PagesWithSubviews.Services;
	using GarmeRia.UI.PagesWithSubviews.ViewModels;
	using Services;
	using Pages = GarmeRia.UI.PagesWithSubviews.Pages;
	using GarmeRia.Core;
	using Xamarin.CommunityToolkit.Helpers;
	using Xamarin.Forms;

	public class QualityCheckInterviewsPerformedViewModel : CatiBodyViewModelBase
	{
		#region Commands

		public ICommand ContinueCommand { get; }
		
		public ICommand SearchTappedCommand { get; }

		#endregion




		#region Private Data
		
		private readonly IViewFactory     _viewFactory;
		private readonly IRestService     _restService;
		private readonly INetworkSettings _networkSettings;

		#endregion




		#region Constructor

		public QualityCheckInterviewsPerformedViewModel(IMessagingService msgService,
														EnumeratorService enumeratorService,
														NetworkService networkService,
														SurveySyncController surveySyncController,
														IViewFactory viewFactory,
														IRestService restService,
														INetworkSettings networkSettings)
			: base(msgService, enumeratorService, networkService, surveySyncController)
		{
			_viewFactory   = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_restService   = restService ?? throw new ArgumentNullException(nameof(restService));
			_networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));

			// Both actions are synchronous, unlike the commands of the review view.
			ContinueCommand = new Command(() => ContinueAction());
			SearchTappedCommand = new Command(() => SearchTappedAction());
		}

		#endregion




		#region Public Properties

		public IList<PollViewModel> CallBackPolls { get; set; }
		
		public IList<QualityCheckPollInfo> Polls { get; set; }
		
		private QualityCheckPollInfo _poll;
		public QualityCheckPollInfo Poll
		{
			get => _poll;
			set => SetProperty( ref _poll, value, nameof(Poll));
		}
		
		/// <summary>
		/// A non-null value supplied by the creating view, such as the review view after a posted
		/// comment, suppresses the server load in OnAppearing.
		/// </summary>
		private IList<QualityCheckData> _surveys;
		public IList<QualityCheckData> AllSurveys
		{
			get => _surveys;
			set => SetProperty(ref _surveys, value, nameof(AllSurveys));
		}

		private QualityCheckData _surveySelected;
		public QualityCheckData SurveySelected
		{
			get => _surveySelected;
			set => SetProperty( ref _surveySelected, value, nameof(SurveySelected));
		}

		private bool _showUserPollStateId;
		public bool ShowUserPollStateId
		{
			get => _showUserPollStateId;
			set => SetProperty( ref _showUserPollStateId, value, nameof(ShowUserPollStateId));
		}

		private string _displaySearchString;
		public string DisplaySearchString
		{
			get => _displaySearchString;
			set => SetProperty( ref _displaySearchString, value, nameof(DisplaySearchString));
		}

		private string _placeholderString;
		public string PlaceholderString
		{
			get => _placeholderString;
			set => SetProperty( ref _placeholderString, value, nameof(PlaceholderString));
		}

		#endregion

		
		#region Inherited / Overridden Methods

		public override void OnAppearing()
		{
			base.OnAppearing();
			PlaceholderString = "Please Select a Survey";
			
			if (AllSurveys == null)
			{
				// IsBusy is set before the task starts so the busy state shows at once. Every exit
				// path of LoadPollSurveysAsync resets it on the UI thread.
				IsBusy = true;
				Task.Run(async () => await LoadPollSurveysAsync());
			}
		}
		
		/// <summary>
		/// Going back to the poll list passes only CallBackPolls and Polls, so Poll and any
		/// selection are dropped.
		/// </summary>
		public override bool OnBackButton()
		{
			var view = _viewFactory.GetView<QualityCheckPollsViewModel>(vm =>
			{
				vm.CallBackPolls = CallBackPolls;
				vm.Polls = Polls;
			});
			PageController.LoadBody(view);

			return true;
		}
		
		#endregion
		
		
		
		
		#region Private Methods

		private async Task LoadPollSurveysAsync() 
		{
			try
			{
				// load the survey data
				var request = new RequestQualityCheckSurveysForPoll(Poll.PollId, 1, 100);
				// This runs off the UI thread, so every property change and dialog below is
				// marshalled through ThreadHelper.RunOnUiThread.
				var resp = await request.DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.Token);
				if (!resp.IsSuccess())
				{
					ThreadHelper.RunOnUiThread(() =>
					{
						// quality check network error for survey request
						Alerts.ShowNetworkError(Page,
							resp,
							null,
							null,
							() => OnBackButton());
						IsBusy = false;
					});
					// Returning here skips the success branch, so AllSurveys stays null and
					// reopening this view will retry the load.
					return;
				}

				// save the data to the view and refresh it
				var qualityData = resp.QualityChecks?.OrderBy(qd => qd.CallDateUtc)?.ToList();
				ThreadHelper.RunOnUiThread(() =>
				{
					// An empty or null result leaves AllSurveys unset and shows a warning whose
					// two callbacks both go back to the poll list.
					if (qualityData != null && qualityData.Count > 0)
					{
						AllSurveys = qualityData;
					}
					else
					{
						Alerts.ShowConfirmWarnDialog(Page, "",
							Translate.GetTranslation("callback.poll_has_no_call_backs", "This poll does not have any surveys available for review.  Please try again later."),
							QuickTranslate.DialogOk,
							() => OnBackButton(),
							() => OnBackButton());
					}
					IsBusy = false;
				});
			}
			catch (Exception e)
			{
				// Any exception, including one from a null Poll, is logged and reported as an
				// unexpected error that returns to the poll list.
				Log.Error("Error in LoadPollSurveysAsync", e);
				ThreadHelper.RunOnUiThread(() =>
				{
					Alerts.ShowUnexpectedError(Page, null, () => OnBackButton());
					IsBusy = false;
				});
			}
		}

		private void ContinueAction()
		{
			// Continue needs a survey chosen through the search popup, because that tap handler is
			// the only place SurveySelected is set.
			if (SurveySelected == null)
			{
				Alerts.ShowConfirmErrorDialog(Page,
					QuickTranslate.DialogError,
					Translate.GetTranslation("callback.no_survey_selected", "No survey selected"),
					QuickTranslate.DialogOk);
				return;
			}
			
			// The survey expires QualitycheckPeriod hours after its UTC call time. For example, a
			// call at 10:00 UTC with a period of 72 stays open until 10:00 UTC three days later.
			// The comparison uses UtcNow, so both sides are in UTC.
			var dataExpireTimeLimit = SurveySelected.CallDateUtc.AddHours(SurveySelected.QualitycheckPeriod);
			var now = DateTime.UtcNow;
			if (dataExpireTimeLimit < now)
			{
				// add the days in this check
				double expireDays          = SurveySelected.QualitycheckPeriod / 24.0;
				string expireDaysFormatted = $"{expireDays:0}";
				if (expireDays < 0.01)
				{
					expireDaysFormatted = "0";
				}
				else if (expireDays < 0.1)
				{
					expireDaysFormatted = $"{expireDays:0.00}";
				}
				else if (expireDays < 1.0)
				{
					expireDaysFormatted = $"{expireDays:0.0}";
				}
				// The formatted days are passed as the DAYS replacement, which fills the #DAYS#
				// mark in the default message text.
				var replacement = new Dictionary<string, string>() {{"DAYS", expireDaysFormatted}};
				Alerts.ShowConfirmWarnDialog(Page,
					Translate.GetTranslation("callback.quality_check_not_possible", "Quality Check No Longer Possible"),
					Translate.GetTranslation("callback.call_back_time_expired_html", "Your case can no longer make the call back for a quality check for this case as too much time has elapsed.<br/><br/>Please not that a time restriction is there as the data was already processed for this survey.<br/><br/>Please ensure that you are doing quality check call backs within <b>#DAYS# days</b> of the interview having been completed.", replacement),
					QuickTranslate.DialogOk);
			}
			else
			{
				// proceed to selected survey
				var view = _viewFactory.GetView<QualityCheckInterviewViewModel>(vm =>
				{
					vm.CallBackPolls = CallBackPolls;
					vm.Polls = Polls;
					vm.Poll = Poll;
					vm.Surveys = AllSurveys;
					vm.Survey = SurveySelected;
				});
				PageController.LoadBody(view);
			}
		}
		
		public void SearchTappedAction()
		{
			// The popup starts with the last chosen search text, so reopening it shows the same
			// filter as before.
			var viewModel = new SearchPopUpViewModel();
			viewModel.TitleText = "Search";
			viewModel.TitleTextColor = AppResourceConstants.PrimaryWhite;
			viewModel.HeaderColor = AppResourceConstants.PrimaryGeoPollBlue;
			viewModel.SearchText = DisplaySearchString;
			viewModel.PlaceholderText = PlaceholderString;
            
			viewModel.CancelCommand = new Command(() => Page.HideAlert());
			viewModel.CloseIconCommand = new Command(() => Page.HideAlert());

			// The template builds one row per survey, showing its ShortUserPollStateId through a
			// binding on the row's context.
			DataTemplate dataTemplate = new DataTemplate(() => 
			{
				var smallGrid = new Grid
				{
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Start,
					Padding = new Thickness(0, 10)
				};

				var shortUserPollStateIdLabel = new Label
				{
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions   = LayoutOptions.Start,
					FontSize          = 12.0,
					TextColor         = Color.Black,
					Margin            = new Thickness(3, 0)
				};
				shortUserPollStateIdLabel.SetBinding(Label.TextProperty, nameof(QualityCheckData.ShortUserPollStateId));

				smallGrid.Children.Add(shortUserPollStateIdLabel,0,0);

				var cell = new ViewCell { View  = smallGrid};

				// The tap handler captures cell and reads its BindingContext when tapped, which
				// gives the survey of the row that was touched.
				smallGrid.GestureRecognizers.Add(new TapGestureRecognizer()
				{
					Command = new Command(() =>
					                      {
						                      if (cell.BindingContext is QualityCheckData bc)
						                      {
							                      // The popup text, the stored search string and the
							                      // selection are all updated before the popup closes.
							                      viewModel.SearchText = bc.ShortUserPollStateId;
							                      DisplaySearchString = bc.ShortUserPollStateId;
							                      SurveySelected = bc;
							                      Page.HideAlert();
						                      }
					                      })
				});
				return cell;
			});

			var listView = new ListViewSearchable()
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions   = LayoutOptions.Start,
				ItemTemplate      = dataTemplate,
				HasUnevenRows     = true,
				SeparatorVisibility = SeparatorVisibility.None,
				IncludeInSearchFunc = (o, s) =>
				{
					var match = false;
					if (o is QualityCheckData qData)
					{
						if (string.IsNullOrWhiteSpace(s))
						{
							match = true;
						}
						else
						{
							var oStrLower = qData?.ShortUserPollStateId?.ToLower();
							var sLower    = s?.ToLower();
							match         = oStrLower?.Contains(sLower) ?? false;
						}
					}
					
					return match;
				}
			};
            
			viewModel.ListContent = listView;
			
			// The type pattern binds searchList, which the TextChangedAction below also uses for
			// filtering.
			if (viewModel.ListContent is ListViewSearchable searchList)
			{
				searchList.SetSearchSet(AllSurveys);
				// The list is loaded from AllSurveys and filtered by the stored search string, so
				// the first view already matches the text shown in the box.
				searchList.FilterBy(DisplaySearchString);
			}
			else
			{
				Log.Critical(
					"Error setting up ListViewSearchable searchList inside of QualityCheckInterviewsPerformedViewModel.SearchTappedAction");
				return;
			}

			var content = new SearchPopUp
			{
				BindingContext   = viewModel,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions   = LayoutOptions.Start,
				TextChangedAction = (s) =>
				{
					searchList.FilterBy(s);
				}
			};
			var alert = Alerts.CreateDialogBackground();
			alert.Content = content;
            
			// The popup sits on a dialog background in the Settings subview slot. The cancel
			// command, the close icon and a row tap all close it through Page.HideAlert.
			PageController.LoadSubview(Pages.SubViewDest.Settings, alert);
		}

		#endregion
	}
}
