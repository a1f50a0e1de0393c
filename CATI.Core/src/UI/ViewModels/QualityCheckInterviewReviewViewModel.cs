/*
 * Reviews a single quality-check interview. Each of the three commands posts a typed comment
 * through SendNotesAsync and, once the server accepts it, loads the next body view with the shared
 * poll and survey context. A failed send leaves the user on this view with a network error. The
 * context properties must all be set by the view that creates this one, because OnAppearing
 * rejects any that are null. The back button returns to the interview intro view, carrying the
 * same context. IsBusy, inherited from the base, stops a second comment from being posted while
 * one is still in flight.
 */
namespace CATI.Core.UI.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Input;
	using CATI.Core.UI.Components;
	using CATI.Core.UI.Dialog;
	using Models;
	using Network;
	using GarmeRia.Device.Services;
	using GarmeRia.Messaging.Common.Services;
	using GarmeRia.Network.Common.Models;
	using GarmeRia.Network.Common.Services;
	using GarmeRia.Package.Survey.Services;
	using GarmeRia.UI.PagesWithSubviews.Services;
	using GarmeRia.UI.PagesWithSubviews.ViewModels;
	using GarmeRia.Package.Translator;
	using Services;
	using Xamarin.Forms;

	public class QualityCheckInterviewReviewViewModel : CatiBodyViewModelBase
	{
		#region Render Commands

		/// <summary>
		/// Each command runs its async action from a Command lambda, so the constructor needs no
		/// awaiting.
		/// </summary>
		public ICommand CompleteCommand { get; }
		public ICommand DifferentRespondentCommand { get; }
		public ICommand DoNotMatchCommand { get; }

		#endregion




		#region Private Data
		
		private readonly IViewFactory _viewFactory;
		private readonly IRestService _restService;
		private readonly INetworkSettings _networkSettings;

		#endregion




		#region Constructor

		public QualityCheckInterviewReviewViewModel(IMessagingService msgService,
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

			CompleteCommand = new Command(async () => await CompleteActionAsync());
			DifferentRespondentCommand = new Command(async () => await DifferentRespondentActionAsync());
			DoNotMatchCommand = new Command(async () => await DoNotMatchActionAsync());
		}

		#endregion




		#region Public Properties

		/// <summary>
		/// Navigation context: the creating view fills these through GetView's initializer, and
		/// every outgoing view receives them again so the user can move back and forth without
		/// reloading.
		/// </summary>
		public IList<PollViewModel> CallBackPolls { get; set; }
		
		public IList<QualityCheckPollInfo> Polls { get; set; }
		
		private QualityCheckPollInfo _poll;
		public QualityCheckPollInfo Poll
		{
			get => _poll;
			set => SetProperty( ref _poll, value, nameof(Poll));
		}
		
		public IList<QualityCheckData> Surveys { get; set; }
		
		public QualityCheckData Survey { get; set; }

		private string _notes;
		public string Notes
		{
			get => _notes;
			set => SetProperty( ref _notes, value, nameof(Notes));
		}

		#endregion


		
		#region Inherited / Overridden Methods

		/// <summary>
		/// The null checks run after base.OnAppearing, so a missing context fails as soon as the
		/// view shows rather than later inside a command.
		/// </summary>
		public override void OnAppearing()
		{
			base.OnAppearing();

			if (CallBackPolls == null)
			{
				throw new ArgumentNullException("CallBackPolls must be supplied to this view");
			}

			if (Polls == null)
			{
				throw new ArgumentNullException("Polls must be supplied to this view");
			}

			if (Poll == null)
			{
				throw new ArgumentNullException("Poll must be supplied to this view");
			}

			if (Surveys == null)
			{
				throw new ArgumentNullException("Surveys must be supplied to this view");
			}

			if (Survey == null)
			{
				throw new ArgumentNullException("Survey must be supplied to this view");
			}
		}
		
		/// <summary>
		/// Returning true reports the back press as handled after loading the intro view with the
		/// unchanged context.
		/// </summary>
		public override bool OnBackButton()
		{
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
		
		#endregion
		
		
		
		
		#region Private Methods

		private async System.Threading.Tasks.Task CompleteActionAsync()
		{
			// A null or empty Notes counts as zero length, so the warning is shown and no request
			// is sent.
			if ((Notes?.Length ?? 0) <= 0)
			{
				Alerts.ShowConfirmWarnDialog(Page, Translate.GetTranslation("callback.add_notes", "Please Add Notes"), Translate.GetTranslation("callback.add_notes_msg", "You must input notes to be able to continue."), QuickTranslate.DialogOk);
			}
			else
			{
				// The user's own notes are posted with the Complete type, while the other two
				// commands post fixed text.
				var notesResponse = await SendNotesAsync(RequestQualityCheckAddComment.CommentType.Complete, Notes);
				if (!notesResponse.IsSuccess())
				{
					Alerts.ShowNetworkError(Page, notesResponse);
				}
				else
				{
					// transition to next screen
					var nextView = _viewFactory.GetView<QualityCheckInterviewReviewEndViewModel>(vm =>
					{
						vm.CallBackPolls = CallBackPolls;
						vm.Polls = Polls;
						vm.Poll = Poll;
						vm.Surveys = Surveys;
						vm.Survey = Survey;
					});
					PageController.LoadBody(nextView);
				}
			}
		}

		private async System.Threading.Tasks.Task DifferentRespondentActionAsync()
		{
			// The literal "DifferentRespondent" is sent as the notes, so this path does not use
			// the Notes entry.
			var notesResponse = await SendNotesAsync(RequestQualityCheckAddComment.CommentType.DifferentRespondent, "DifferentRespondent");
			if (!notesResponse.IsSuccess())
			{
				Alerts.ShowNetworkError(Page, notesResponse);
			}
			else
			{
				// transition to next screen
				var nextView = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>(vm =>
				{
					vm.CallBackPolls = CallBackPolls;
					vm.Polls = Polls;
					vm.Poll = Poll;
					// Survey is not passed on, so the list view starts with no selection.
					// Supplying AllSurveys means that view's OnAppearing sees a non-null list and
					// skips its server load.
					vm.AllSurveys = Surveys;
				});
				PageController.LoadBody(nextView);
			}
		}

		private async System.Threading.Tasks.Task DoNotMatchActionAsync()
		{
			var notesResponse = await SendNotesAsync(RequestQualityCheckAddComment.CommentType.DoNotMatch, "DoNotMatch");
			if (!notesResponse.IsSuccess())
			{
				Alerts.ShowNetworkError(Page, notesResponse);
			}
			else
			{
				// transition to next screen
				var nextView = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>(vm =>
				{
					vm.CallBackPolls = CallBackPolls;
					vm.Polls = Polls;
					vm.Poll = Poll;
					vm.AllSurveys = Surveys;
				});
				PageController.LoadBody(nextView);

			}
		}

		/// <summary>
		/// Shared by all three commands. It returns either the server response or a locally built
		/// Response when a request is already running. Callers handle both through the same
		/// IsSuccess check.
		/// </summary>
		private async System.Threading.Tasks.Task<Response> SendNotesAsync(RequestQualityCheckAddComment.CommentType type, string notes)
		{
			Response response;
			// When busy, no request is made. The returned Response carries HttpCode 0 and an
			// ArgumentException in NetworkEx so that the caller can report it.
			if (IsBusy)
			{
				response        = new Response();
				response.HttpCode = 0;
				response.NetworkEx = new ArgumentException($"{nameof(IsBusy)} is true, unable to send the request");
			}
			else
			{
				IsBusy = true;
				try
				{
					// send request
					var req = new RequestQualityCheckAddComment();
					// Survey.UserPollStateId ties the comment to the reviewed interview, which
					// relies on OnAppearing having ensured Survey is not null.
					var data = new RequestQualityCheckAddComment.PostData(type)
					{
						UserPollStateId = Survey.UserPollStateId,
						Notes = notes
					};
				
					response = await req.DoRequestAsync(data, _restService, _networkSettings.ApiEndpoint, _networkSettings.Token);
				}
				finally
				{
					// The finally block clears IsBusy even when the request throws, so later
					// commands are not blocked. The exception itself still reaches the caller.
					IsBusy = false;
				}
			}
			
			return response;
		}

		#endregion
	}
}
