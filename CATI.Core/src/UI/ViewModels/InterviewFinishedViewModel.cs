/*
 * Backs the screen shown after an interview ends and decides whether to offer another survey. On
 * appearing, it hides the interview controller's action view and footer. For Auto dialer sample
 * that is not also marked Exhaust, it peeks at the next sample item for PollId on a background
 * task and enables the next-survey option only if one is found. For any other sample type, the
 * option is enabled at once. Home asks for the tasks page through the messaging service, and next
 * survey loads the interview home view into the body through PageController. PollId and
 * DialerSampleType are read in OnAppearing, so they must be set before it runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.UI.Pages;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class InterviewFinishedViewModel: CatiBodyViewModelBase
    {
        private readonly IMessagingService _msgService;
        private readonly IViewFactory _viewFactory;
        private readonly SampleService _sampleService;

        private long _pollId;
        private int _pollVersion;
        private string _message;
        private DialerSampleType _dialerSampleType;
        private bool _canStartNextSurvey;

        /// <summary>
        /// Null when Page is null or its BindingContext is not an InterviewPageController; the ?.
        /// calls below then do nothing.
        /// </summary>
        private InterviewPageController InterviewController => (Page?.BindingContext as InterviewPageController);

        public long PollId
        {
            get => _pollId;
            set => SetProperty(ref _pollId, value);
        }

        public int PollVersion
        {
            get => _pollVersion;
            set => SetProperty(ref _pollVersion, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public DialerSampleType DialerSampleType
        {
            get => _dialerSampleType;
            set => SetProperty(ref _dialerSampleType, value);
        }

        public bool CanStartNextSurvey
        {
            get => _canStartNextSurvey;
            set => SetProperty(ref _canStartNextSurvey, value);
        }



        public ICommand HomeCommand { get; }
        public ICommand NextSurveyCommand { get; }
        

        public InterviewFinishedViewModel (IMessagingService msgService, IViewFactory viewFactory, EnumeratorService enumeratorService, SurveySyncController surveySyncController, NetworkService networkService, SampleService sampleService) : base (msgService, enumeratorService, networkService, surveySyncController)
        {
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _sampleService = sampleService ?? throw new ArgumentNullException(nameof(sampleService));

            HomeCommand = new Command(() => HomeAction());
            NextSurveyCommand = new Command(() => NextSurveyAction());
            
        }


        public override void OnAppearing()
        {
            base.OnAppearing();

            InterviewController?.HideActionView();
            InterviewController?.HideFooter();

            // Example: Auto alone triggers the lookup; Auto together with Exhaust, or no Auto
            // flag, enables the option immediately.
            if (DialerSampleType.HasFlag(DialerSampleType.Auto) && !DialerSampleType.HasFlag(DialerSampleType.Exhaust))
            {
                // Turned off and marked busy first, so the option is unavailable while the lookup
                // is in progress.
                CanStartNextSurvey = false;
                IsBusy = true;
                // The task is not awaited, so OnAppearing returns at once and the result arrives
                // later through RunOnUiThread.
                Task.Run( async () => {
                  try
                  {
                    var nextSampleItem = await _sampleService.PeekAtQuaviVioSampleAsync(PollId);

                    // A null item means there is no next sample; it is logged and the option stays
                    // off.
                    if(nextSampleItem == null)
                        Log.Error($"Ran out of sample on finishing page of survey, not giving the start new survey option. PollId {PollId}");

                    // This code runs on a pool thread, so the bound properties are changed on the
                    // UI thread.
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        IsBusy = false;
                        CanStartNextSurvey = nextSampleItem != null;
                    });
                  }
                  catch (Exception ex)
                  {
                    // Any failure in the lookup also clears the busy state, so the page is not
                    // left busy, and keeps the option off.
                    Log.Error($"Sample lookup failed on finishing page of survey, not giving the start new survey option. PollId {PollId}: {ex}");
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        IsBusy = false;
                        CanStartNextSurvey = false;
                    });
                  }
                });
            }
            else
                CanStartNextSurvey = true;
        }

        /// <summary>
        /// Goes through the messaging service in the same way as the footer's tasks tab.
        /// </summary>
        private void HomeAction()
        {
            _msgService.Send(new PageLoadMessage(PageLoad.Tasks));
        }

        private void NextSurveyAction()
        {
            // Swaps the body within the current page controller instead of sending a page-load
            // message.
            var v = _viewFactory.GetView<InterviewHomeViewModel>();
            PageController.LoadBody(v);
        }
    }
}
