/*
 * Shows one poll's callback interview records as a list and opens the matching interview page when
 * one is tapped. The first time the page appears with no list loaded, the records for Poll.PollId
 * are fetched off the UI thread and sorted newest first. Each record is wrapped in a
 * ReconnectSurveyViewModel, with any ReContact parsed from its ServerJson, and the list is
 * published on the UI thread. A tap opens ReconnectInterviewViewModel or
 * CallBackInterviewViewModel, depending on whether that ReContact exists, and passes on the shared
 * QualityCheckPolls, ReConnectRecords and Poll. IsBusy is raised around each background step and
 * blocks taps meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
	public class ReconnectInterviewsListViewModel : CatiBodyViewModelBase
	{
		#region Fields

		readonly SurveySyncController _surveySyncController;
		readonly SurveyCacher _surveyCacher;
		readonly IViewFactory _viewFactory;
		readonly ReConnectService _callBackService;
		IEnumerable<ReconnectSurveyViewModel> _surveys;
		Poll _poll;

		#endregion Fields

		#region Properties

		public ICommand SurveyTappedCommand { get; }

		#endregion Properties

		public ReconnectInterviewsListViewModel(
			Info info,
			IMessagingService msgService,
			EnumeratorService enumeratorService, NetworkService networkService,
			SurveySyncController surveySyncController,
			SurveyCacher surveyCacher,
			IViewFactory viewFactory,
			ReConnectService callBackService) :
			base(info, msgService, enumeratorService, networkService, surveySyncController)
		{
			_surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));
			_surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
			// The command parameter is the tapped list item, which SurveyTappedAction type-checks.
			SurveyTappedCommand = new Command(obj =>
			{
				SurveyTappedAction(obj);
			});
		}

		public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }

		public IList<ReConnectRecord> ReConnectRecords { get; set; }

		public IEnumerable<ReconnectSurveyViewModel> ReconnectModels
		{
			get => _surveys;
			set => SetProperty(ref _surveys, value);
		}

		public Poll Poll
		{
			get { return _poll; }
			set { SetProperty(ref _poll, value); }
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// The fetch runs only while ReconnectModels is null, so a page that already has its
			// list does not fetch again. Poll must be set before this point, because the load
			// reads Poll.PollId.
			if (ReconnectModels == null)
			{
				ThreadHelper.RunOnUiThread(() => { IsBusy = true; });

				ThreadHelper.RunOffUiThread(async () =>
				{
					try
					{
						await UpdateReconnectSurveysAsync();
					}
					finally
					{
						// Clearing IsBusy in finally keeps the page from staying busy if the fetch
						// throws.
						ThreadHelper.RunOnUiThread(() => { IsBusy = false; });
					}
				});
			}
		}

		public override bool OnBackButton()
		{
			// QualityCheckPolls is handed back so the previous page can be rebuilt with the same
			// polls.
			var view = _viewFactory.GetView<CallBacksPollsViewModel>(vm =>
			{
				vm.QualityCheckPolls = QualityCheckPolls;
			});
			PageController.LoadBody(view);

			return true;
		}

		void SurveyTappedAction(object obj)
		{
			// Taps are ignored while the list is loading or another tap is still building its
			// view.
			if (IsBusy)
			{
				return;
			}

			// A parameter of any other type does nothing.
			if (obj is ReconnectSurveyViewModel itemViewModel)
			{
				ThreadHelper.RunOnUiThread(() => { IsBusy = true; });
				ThreadHelper.RunOffUiThread(() =>
				{
					try
					{
						View view = null;

						if (itemViewModel.ReContact != null)
						{
							// We use ReconnectInterviewViewModel if this entry has a ReContact record.
							view = _viewFactory.GetView<ReconnectInterviewViewModel>(viewModel =>
							{
								viewModel.QualityCheckPolls = QualityCheckPolls;
								viewModel.ReConnectRecords = ReConnectRecords;
								// The target page gets the whole list and the record set, not just
								// the chosen item.
								viewModel.ReconnectModels = ReconnectModels;
                                viewModel.Poll = Poll;
								viewModel.Record = itemViewModel.ReConnectRecord;
                                viewModel.ReContactRecord = itemViewModel.ReContact;
							});
						}
						else
						{
							// We use CallBackInterviewViewModel if this entry has no ReContact record.
							// This occurs if this item in the callback list has no ReContact information.
							view = _viewFactory.GetView<CallBackInterviewViewModel>(viewModel =>
							{
								viewModel.QualityCheckPolls = QualityCheckPolls;
								viewModel.Poll = Poll;
								viewModel.ReConnectRecords = ReConnectRecords;
								viewModel.Record = itemViewModel.ReConnectRecord;
							});
						}

						ThreadHelper.RunOnUiThread(() =>
						{
							IsBusy = false;
							// If the factory returns no view, the record's PollId and PollVersion
							// are logged and a generic alert is shown.
							if (view != null)
							{
								PageController.LoadBody(view);
							}
							else
							{
								Log.Error($"Error loading view {nameof(ReconnectSurveyViewModel)} for {itemViewModel.ReConnectRecord.PollId}-{itemViewModel.ReConnectRecord.PollVersion}");
								Alerts.ShowUnexpectedError(Page);
							}
						});
					}
					catch (Exception ex)
					{
						// Errors while building either view are logged, and IsBusy is cleared so
						// that taps work again.
						Log.Error($"Issue when a Reconnect CAPI survey is clicked", ex);
						ThreadHelper.RunOnUiThread(() =>
						{
							IsBusy = false;
							Alerts.ShowUnexpectedError(Page);
						});
					}
				});
			}
		}

		/// <summary>
		/// Sorting uses CreatedDateTimeUtc descending, so a record created at 11:00 comes before
		/// one created at 09:00. reconnectModels is left as a lazy query, so the Select runs and
		/// the JSON is parsed again each time the sequence is enumerated.
		/// </summary>
		async System.Threading.Tasks.Task UpdateReconnectSurveysAsync()
		{
			// Get the list of ReConnectRecords
			var reConnectRecords = await _callBackService.GetCallbackInterviewsAsync(Poll.PollId);

			// Order the records last to first.
			var recordsOrdered = reConnectRecords.OrderByDescending(cbr => cbr.CreatedDateTimeUtc).ToList();

			// Convert the Reconnect records to ReconnectSurveyViewModel models, which include a ReContact if available.
			var reconnectModels = recordsOrdered
				.Select(cbr =>
				{
					// reContact stays null when ServerJson is empty or fails to parse, and that
					// null sends a tap to CallBackInterviewViewModel.
					GarmeRia.Quavivio.GpProcessor.Common.Client.ReContact reContact = null;
					if (!string.IsNullOrEmpty(cbr.ServerJson))
					{
						try
						{
							reContact = GarmeRia.NewtonSoft.JsonSerializer.Deserialize<GarmeRia.Quavivio.GpProcessor.Common.Client.ReContact>(cbr.ServerJson);
						}
						catch (Exception ex)
						{
							// Parse errors are logged and swallowed, so one bad record does not
							// stop the rest of the list.
							Log.Error("crash while creating ReContact record", ex);
							reContact = null;
						}
					}

					return new ReconnectSurveyViewModel
					{
						ReConnectRecord = cbr,
						ReContact = reContact
					};
				});

			// Both properties are assigned on the UI thread so bindings update there.
			// recordsOrdered is a materialized list, so it keeps the same newest-first order as
			// the models.
			ThreadHelper.RunOnUiThread(() =>
			{
				// assign the records to the properties so the window updates
				ReconnectModels = reconnectModels;
				ReConnectRecords = recordsOrdered;
			});
		}
	}
}
