/*
 * Backs the page shown once an interview is over, offering a way home and, when allowed, a way to
 * start the next survey. Each time the page appears it hides the interview controller's action
 * view and footer, then decides whether the next-survey option is available. For a CATI task whose
 * dialer sample type is inbound-only, it first looks up the next sample for the poll off the UI
 * thread and shows a busy state until the answer comes back. Any other combination enables the
 * option straight away. The home command sends a page load message for the task list, while the
 * next-survey command loads a fresh interview home view into the page body.
 */
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using System;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.Core;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Interview
{
    public class InterviewFinishedViewModel : CatiBodyViewModelBase
    {
        private readonly IMessagingService _msgService;
        private readonly IViewFactory _viewFactory;
        private readonly SampleService _sampleService;
        
        /// <summary>
        /// Resolved again on every access from the page's binding context, so it is null when there
        /// is no page or the context is another type; the null-conditional calls in OnAppearing
        /// rely on that.
        /// </summary>
        private InterviewPageController InterviewController => Page?.BindingContext as InterviewPageController;

        private long _pollId;
        public long PollId
        {
            get => _pollId;
            set => SetProperty(ref _pollId, value);
        }

        private int _pollVersion;
        public int PollVersion
        {
            get => _pollVersion;
            set => SetProperty(ref _pollVersion, value);
        }

        private string _message;
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }
        
        private DialerSampleType _dialerSampleType;
        public DialerSampleType DialerSampleType
        {
            get => _dialerSampleType;
            set => SetProperty(ref _dialerSampleType, value);
        }

        /// <summary>
        /// Starts false and stays false until OnAppearing runs, so a view bound to it keeps the
        /// next-survey option off before then.
        /// </summary>
        private bool _canStartNextSurvey;
        public bool CanStartNextSurvey
        {
            get => _canStartNextSurvey;
            set => SetProperty(ref _canStartNextSurvey, value);
        }
        
        private string _taskType;
        public string TaskType
        {
            get => _taskType;
            set => SetProperty(ref _taskType, value);
        }

        public ICommand HomeCommand { get; }
        public ICommand NextSurveyCommand { get; }

        public InterviewFinishedViewModel(Info info,
            IMessagingService msgService,
            IViewFactory viewFactory, 
            EnumeratorService enumeratorService,
            SurveySyncController surveySyncController,
            NetworkService networkService,
            SampleService sampleService)
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _sampleService = sampleService ?? throw new ArgumentNullException(nameof(sampleService));

            HomeCommand = new Command(() =>
            {
                HomeAction();
            });
            
            NextSurveyCommand = new Command(() =>
            {
                NextSurveyAction();
            });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            
            InterviewController?.HideActionView();
            InterviewController?.HideFooter();
            
            // Only CATI tasks flagged inbound and not outbound need the sample check: flags of
            // CatiInbound alone take this branch, while CatiInbound together with CatiOutbound, or
            // any TaskType other than "CATI", fall to the else branch.
            if (TaskType == "CATI" && DialerSampleType.HasFlag(DialerSampleType.CatiInbound) && !DialerSampleType.HasFlag(DialerSampleType.CatiOutbound))
            {
                // Disabling the option and raising the busy state before the background lookup
                // keeps the user from starting a survey while the answer is still pending.
                CanStartNextSurvey = false;
                IsBusy = true;
                
                ThreadHelper.RunOffUiThread(async () =>
                {
                    // Check if there is another sample within the poll before allowing the user to start a new survey
                    GarmeRia.Package.Survey.Network.QuaviVioSampleItem nextSampleItem = null;
                    try
                    {
                        nextSampleItem = await _sampleService.PeekAtGeoPollSampleAsync(PollId);
                    }
                    catch (Exception ex)
                    {
                        // A failed lookup is treated as no sample left.
                        Log.Error($"Sample lookup failed on finishing page of survey. PollId {PollId}", ex);
                    }

                    // A null here covers both an empty result and a thrown exception, so the
                    // option ends up hidden in either case.
                    if (nextSampleItem == null)
                    {
                        // no sample left for this poll: log it and don't give the user the option to fetch a sample
                        Log.Error($"Ran out of sample on finishing page of survey, not giving the start new survey option. PollId {PollId}", _sampleService.LastNetworkEx);
                    }

                    // The result is applied back on the UI thread because both properties raise
                    // change notifications to bound controls.
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        IsBusy = false;
                        CanStartNextSurvey = nextSampleItem != null;
                    });
                });
            }
            else
            {
                CanStartNextSurvey = true;
            }
        }

        private void HomeAction()
        {
            _msgService.Send(new PageLoadMessage(PageLoad.Tasks, null), (MessagingThread)0);
        }

        private void NextSurveyAction()
        {
            // A new view for InterviewHomeViewModel is created on each tap, and the base class's
            // PageController puts it in place of the current body.
            View view = _viewFactory.GetView<InterviewHomeViewModel>(null);

            PageController.LoadBody(view);
        }
    }
}
