using CATI.Core.Messages;
using CATI.Core.Services.LoadSteps;
using GarmeRia.Core;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace CATI.Core.Services
{
    /// <summary>
    /// Runs the app's load steps strictly in order, one at a time, sending a progress message
    /// before each step and a Finished, Failed or no message at the end.
    /// </summary>
    public class LoadProcess
    {
        private readonly IMessagingService _messagingService;


        private ILoadStep[] _loadSteps;

        private CancellationTokenSource _cancellationSource;
        public bool IsLoaded { get; private set; }

        public bool InProgress { get; private set; }


        public LoadProcess(CatiApp app, IInversionOfControl ioc, IMessagingService messagingService, ILoadApp loadApp, ILoad[] loadItems)
        {
            _messagingService = messagingService ?? throw new ArgumentNullException(nameof(messagingService));

            // Order matters: each step may rely on what earlier steps set up, e.g. the IoC
            // container is built before loggers and database, and user data is downloaded before
            // user configuration.
            _loadSteps = new ILoadStep[]
            {
                //Step Details
                //First Load all local variables, these are set from native code for device specific variables
                //Next load IoC Container so we can use it
                //Next set about setting up the loggers       
                //Next set up the database, we only require see our application database
                //Then Set the text translations
      
                //Setup the Network now all other systems have been set.
                //Download new text translations if any are present
                //Download New Survey Configurations
                //Download New User Data, do this before app settings

                //Download App Settings

                //Finally clear any old or left over data in the system
                //and notify load complete
                new SetNonIocVariables(app),
                new BuildIoC(app, ioc, loadApp, loadItems), 
                new SetAppLoggers(app, ioc),
                new CreateAndUpdateDatabases(app),
                new SetDefaultTranslator(app, ioc),
                new SetAppDynamicVariables(app, ioc),
                new DownloadTranslationFiles(app, ioc),
                new DownloadAppConfigurations(app, ioc),
                new DownloadUserData(app, ioc),
                new DownloadUserConfiguration(app,ioc),
                new CleanUpData(app,ioc), 
                new NotifyComplete(app, ioc,loadApp,loadItems),          
            };
        }


        /// <summary>
        /// Does nothing while a load is running or after it has finished; after StopLoad clears
        /// InProgress, a new call restarts from step zero with a fresh token source.
        /// </summary>
        public void StartLoad()
        {
            //Only initialise if not loaded and not activated
            // or resume after a cancellation
            if (IsLoaded == false && InProgress == false)
            {
                _cancellationSource = new CancellationTokenSource();
                
                InProgress = true;
                IsLoaded = false;

                LoadAppStep();
            }
        }

        /// <summary>
        /// Cancels the token so the next step is not started; a step already running is not
        /// interrupted, and its completion then bails out at the cancellation check.
        /// </summary>
        public void StopLoad()
        {
            if(InProgress)
            {
                if(_cancellationSource != null)
                {
                    _cancellationSource?.Cancel();
                }

                InProgress = false;
            }
        }

        /// <summary>
        /// Each step schedules the next from inside its own task, so steps never overlap and a
        /// failed step ends the chain without running later steps.
        /// </summary>
        private void LoadAppStep(int performStep = 0)
        {
            var loadStepCount = _loadSteps.Length;

            // With 12 steps, progress goes 0, 1/12 ... 11/12 while loading, and 1 is sent only
            // once every step has succeeded.
            if (performStep >= loadStepCount)
            {
                _messagingService.Send(new LoadingProgressMessage(LoadingProgressState.Finished, 1, null));
                IsLoaded = true;
                InProgress = false;

                return; //Finished Loading
            }

            // Checked before each step, so a cancellation between steps stops the chain silently
            // without a Failed message.
            if (_cancellationSource?.IsCancellationRequested ?? false)
            {
                return; //Cancellation requested before we started loading bail out
            }


            try
            {
                //Calculate Progress
                var step = _loadSteps[performStep];
                // Progress is the share of steps already done before this one, e.g. step 3 of 12
                // reports 0.25.
                var progress = (double) performStep / (double) loadStepCount;
                var message = step.GetMessage();
                
                //Send Progress Message
                _messagingService.Send(new LoadingProgressMessage(LoadingProgressState.InProgress, progress,message));


               // Passing the token only stops the task from starting if it is already cancelled; a
               // step once started runs to completion.
               var cancellationSource = _cancellationSource;
               Task.Run(async () =>
                {
                    try
                    {
                        //Perform the step before we cause the UI to full redraw.
                        var stepSuccess = await step.LoadAsync();

                        //Progress Visibility Delay
                        await Task.Delay(150); 

                        if (stepSuccess)
                        {
                            if (cancellationSource.IsCancellationRequested)
                            {
                                return;
                            }
                            LoadAppStep(performStep + 1);
                        }
                        else
                        {
                            var failureMessage = step.GetFailureTranslation();
                            // An empty string is sent when the step gives no failure text, so the
                            // message never carries null.
                            _messagingService.Send(new LoadingProgressMessage(LoadingProgressState.Failed, 0,failureMessage ?? ""));
                        }
                    }
                    catch (Exception exe)
                    {
                        Log.Error($"Crashed during load step {performStep}", exe);

                        // Progress 0 with empty text signals a crash rather than an ordinary step
                        // failure.
                        _messagingService.Send(new LoadingProgressMessage(LoadingProgressState.Failed, 0,""));
                    }

                }, cancellationSource.Token);


            }
            catch (Exception e)
            {
                //Didn't actually manage to crash so can't send an even to inform the user.

                Log.Critical($"Crash during load step {performStep}",e);
            }
        }

        
    }
}
