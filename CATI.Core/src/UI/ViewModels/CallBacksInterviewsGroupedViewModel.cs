/*
 * Groups a poll's callback interviews by local calendar day and shows one entry per day; tapping a
 * day opens the filtered list with that day's records. The date list is built off the UI thread
 * when the view appears and then assigned on the UI thread. IsBusy guards both loading and
 * tapping, so a second load or tap is ignored while one runs, and each path clears it again.
 * Records are fetched from the callback service each time rather than kept between screens.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Extensions;
using CATI.Core.Storage;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Extensions;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;
using CATI.Core.Models;
using CATI.Core.Services;
using GarmeRia.Device.Services;

namespace CATI.Core.UI.ViewModels
{
    public class CallBacksInterviewsGroupedViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly CallBackService _callBackService;
        /// <summary>
        /// Distinct days, each at local midnight, in the order the service returned the records.
        /// </summary>
        private IList<DateViewModel> _dates;
        private Poll _poll;

        public ICommand DateTappedCommand { get; }

        public CallBacksInterviewsGroupedViewModel(IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            IViewFactory viewFactory,
            CallBackService callBackService)
            : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            DateTappedCommand = new Command(async (obj) => {await DateTappedActionAsync(obj);});
        }
        
        public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }

        public IList<DateViewModel> Dates
        {
            get => _dates;
            set => SetProperty(ref _dates, value);
        }

        public Poll Poll
        {
            get => _poll;
            set => SetProperty(ref _poll, value);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Skips reloading when a load or tap is already in progress.
            if (!IsBusy)
            {
                Task.Run(async () =>
                {
                    // Set inside the task; UpdateDatesValue clears it on each of its paths.
                    IsBusy = true;

                    await UpdateDatesValue();
                });
            }
        }

        /// <summary>
        /// Returns to the polls list, carrying only the quality-check polls.
        /// </summary>
        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<CallBacksPollsViewModel>(vm =>
            {
                vm.QualityCheckPolls = QualityCheckPolls;
            });

            PageController.LoadBody(view);

            return true;
        }

        private async Task DateTappedActionAsync(object obj)
        {
            // Ignores taps while a load or an earlier tap is still running.
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    if (obj is DateViewModel dateDVM)
                    {
                        var start = dateDVM.Day;
                        // The window is one day from local midnight: for Day 3 March 00:00,
                        // records from 3 March 00:00 up to but not including 4 March 00:00 are
                        // kept.
                        var end = start.Add(new TimeSpan(24,0,0));

                        // Records are fetched again instead of reusing those behind the date list,
                        // so the filtered list reflects the service at tap time.
                        var callbackInterviews = await _callBackService.GetCallbackInterviewsAsync(Poll.PollId);
                        var filteredRecords = new List<CallBackRecord>();

                        foreach (var record in callbackInterviews)
                        {
                            var recProp = record.CallbackDateTimeUtc.ToLocalTime();
                            // Callback times are converted from UTC to local before comparing, so
                            // they match the local-midnight window.
                            if (recProp >= start && recProp < end)
                            {
                                filteredRecords.Add(record);
                            }
                        }

                        var view = _viewFactory.GetView<CallBacksInterviewsFilteredViewModel>(vm =>
                        {
                            vm.QualityCheckPolls = QualityCheckPolls;
                            vm.Poll = Poll;
                            vm.CallbackRecords = filteredRecords;
                        });
                        // Cleared before navigating, since this view is replaced by the filtered
                        // list.
                        IsBusy = false;
                        PageController.LoadBody(view);
                    }
                    else
                    {
                        Log.Error("In DateTappedActionAsync object passed in is not DateViewModel");
                        Alerts.ShowUnexpectedError(Page);
                        IsBusy = false;
                    }
                }
                catch (Exception e)
                {
                    Alerts.ShowUnexpectedError(Page);
                    Log.Error("Unexpected error in DateTappedActionAsync", e);
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Turns the poll's callback interviews into a list of distinct local days and assigns it
        /// on the UI thread.
        /// </summary>
        private async Task UpdateDatesValue()
        {
            try
            {
                var callbackInterviews = await _callBackService.GetCallbackInterviewsAsync(Poll.PollId);
                
                DateTime? lastAddedDistinctDate = null;

                var dates = new List<DateViewModel>();
                foreach (var record in callbackInterviews)
                {
                    var cb = record.CallbackDateTimeUtc.ToLocalTime();
                    // The time of day is dropped so all records of one local day give the same
                    // date.
                    var cbDate = new DateTime(cb.Year, cb.Month, cb.Day);
                    // A day is added only when later than the last one added, so the result is
                    // distinct only if records arrive in ascending callback order. Example: local
                    // times 3 Mar 09:00, 3 Mar 15:00, 4 Mar 08:00 give 3 Mar and 4 Mar; a 3 Mar
                    // record arriving after the 4 Mar one adds nothing.
                    if ((lastAddedDistinctDate == null || cbDate > lastAddedDistinctDate.Value))
                    {
                        dates.Add(new DateViewModel()
                        {
                            Day = cbDate, Display = cbDate.GetDisplayDayMonthYear()
                        });
                        lastAddedDistinctDate = cbDate;
                    }
                }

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
}
