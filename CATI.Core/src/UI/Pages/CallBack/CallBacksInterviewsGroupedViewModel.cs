/*
 * Shows the distinct local calendar days on which a poll's call-back records are due, and opens a
 * list of those records when a day is tapped. OnAppearing loads the records off the UI thread,
 * reduces them to one DateViewModel per day in ascending order, and publishes Dates on the UI
 * thread. Tapping a day fetches the records again and keeps only those whose retry time falls
 * within that day. Both paths share IsBusy, so a load and a tap never run at the same time, and
 * both read Poll.PollId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Extensions;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.UI.Common.ViewModels;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
	public class CallBacksInterviewsGroupedViewModel : CatiBodyViewModelBase
	{
		private readonly IViewFactory _viewFactory;
		private readonly ReConnectService _reConnectRecord;
		private IList<DateViewModel> _dates;

		public ICommand DateTappedCommand { get; }
		private GarmeRia.Package.Survey.Models.Poll _poll;
		public CallBacksInterviewsGroupedViewModel(Info info, GarmeRia.Messaging.Common.Services.IMessagingService msgService, EnumeratorService enumeratorService, GarmeRia.Device.Services.NetworkService networkService, GarmeRia.Package.Survey.Services.SurveySyncController surveySyncController, IViewFactory viewFactory, ReConnectService callBackService) : base(info, msgService, enumeratorService, networkService, surveySyncController)
		{
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_reConnectRecord = callBackService ?? throw new ArgumentNullException(nameof(callBackService));

			DateTappedCommand = new Command(async obj => { await DateTappedActionAsync(obj); });
		}

		public IList<CATI.Core.Models.QualityCheckPollInfo> QualityCheckPolls { get; set; }

		public IList<DateViewModel> Dates
		{
			get => _dates;
			set => SetProperty(ref _dates, value);
		}

		public GarmeRia.Package.Survey.Models.Poll Poll
		{
			get { return _poll; }
			set { SetProperty(ref _poll, value); }
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// Skips loading while a load or tap is in progress. IsBusy is set inside the
			// background task and is cleared only by UpdateDatesValue.
			if (IsBusy) return;
			ThreadHelper.RunOffUiThread(async () =>
			{
				IsBusy = true;
				await UpdateDatesValue();
			});
		}

		public override bool OnBackButton()
		{
			// Going back reopens the polls page and passes QualityCheckPolls along. Returning true
			// marks the back press as handled.
			var page = _viewFactory.GetView<CallBacksPollsViewModel>(vm =>
			{
				vm.QualityCheckPolls = QualityCheckPolls;
			});
			PageController.LoadBody(page);
			return true;
		}

		private async Task DateTappedActionAsync(object obj)
		{
			if (IsBusy)
				return;

			IsBusy = true;

			try
			{
				if (obj is DateViewModel date)
				{
					var start = date.Day;
					// The window is [start, start + 24h). For a day of 5 March 00:00, a retry at 5
					// March 23:59 is kept and one at 6 March 00:00 is not.
					var end = start.Add(new TimeSpan(24, 0, 0));
					var records = await _reConnectRecord.GetCallbackInterviewsAsync(Poll.PollId);

					var filteredRecords = new List<ReConnectRecord>();
					foreach (var record in records)
					{
						if (record.RetryDateTimeLocal != null)
						{
							var recordDate = record.RetryDateTimeLocal.Value;
							if ((recordDate >= start) && (recordDate < end))
							{
								filteredRecords.Add(record);
							}
						}
					}

					var page = _viewFactory.GetView<CallBacksInterviewsFilteredViewModel>(vm =>
					{
						vm.QualityCheckPolls = QualityCheckPolls;
						vm.Poll = Poll;
						vm.ReConnectRecords = filteredRecords;
					});

					// IsBusy is cleared before navigating, so this page accepts taps again if it
					// reappears.
					IsBusy = false;
					PageController.LoadBody(page);
				}
				else
				{
					Log.Error($"In {nameof(DateTappedActionAsync)} object passed in is not {nameof(DateViewModel)}");
					Alerts.ShowUnexpectedError(Page);
					IsBusy = false;
				}
			}
			catch (Exception e)
			{
				Alerts.ShowUnexpectedError(Page);
				Log.Error($"Unexpected error in {nameof(DateTappedActionAsync)}", e);
				IsBusy = false;
			}
		}

		private async Task UpdateDatesValue()
		{
			try
			{
				var reConnectRecords = await _reConnectRecord.GetCallbackInterviewsAsync(Poll.PollId);

				DateTime? maxDate = null;

				var dates = new List<DateViewModel>();

				if ((reConnectRecords?.Count ?? 0) > 0)
				{
					// Records without a retry time are dropped. Sorting ascending places records
					// from the same day next to each other, so comparing each one with the last
					// day added (maxDate) is enough to skip duplicates.
					reConnectRecords = reConnectRecords
						.Where(r => r.RetryDateTimeLocal != null)
						.OrderBy(r => r.RetryDateTimeLocal.Value)
						.ToList();

					foreach (var record in reConnectRecords)
					{
						if (record.RetryDateTimeLocal != null)
						{
							var reTryDate = record.RetryDateTimeLocal.Value.ToLocalTime();
							// Drops the time of day. Retries at 09:15 and 17:40 on the same day
							// give the same midnight value, so only the first one adds an entry.
							var minDateTime = new DateTime(reTryDate.Year, reTryDate.Month, reTryDate.Day);

							if ((maxDate == null) || (minDateTime > maxDate.Value))
							{
								dates.Add(new DateViewModel {Day = minDateTime, Display = minDateTime.GetDisplayDayMonthYear()});
								maxDate = minDateTime;
							}
						}
					}
				}

				// Dates is assigned on the UI thread. Clearing IsBusy in finally keeps the page
				// usable even if the assignment throws.
				ThreadHelper.RunOnUiThread(() =>
				{
					try
					{
						Dates = dates;
					}
					catch (Exception e)
					{
						Log.Error("Error displaying the dates list", e);
						Alerts.ShowUnexpectedError(Page);
					}
					finally
					{
						IsBusy = false;
					}
				});
			}
			catch (Exception e)
			{
				Log.Error("Error building Date Displays", e);
				Alerts.ShowUnexpectedError(Page);
				IsBusy = false;
			}
		}
	}

	/// <summary>
	/// One selectable day. Day holds the midnight start that the tap filter uses, and Display holds
	/// its formatted text.
	/// </summary>
	public class DateViewModel : NotifyBase
	{
		private string _display;
		private DateTime _date;
		public string Display
		{
			get => _display;
			set => SetProperty(ref _display, value);
		}

		public DateTime Day
		{
			get => _date;
			set => SetProperty(ref _date, value);
		}
	}
}
