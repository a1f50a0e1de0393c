/*
 * Runs the dependency-injection setup as one loading step, then builds the container. The app
 * loader registers its libraries first, followed by each extra loader in array order. The app
 * loader then loads packages and UI, and Build runs only after all of these registrations. Any
 * exception is logged and returned as false instead of being thrown, so the caller sees a failed
 * step.
 */
using System;
using System.Threading.Tasks;
using CATI.Core.UI.Components;

namespace CATI.Core.Services.LoadSteps
{
#pragma warning disable CS8618
#pragma warning disable CS8625
    public class BuildIoC : LoadStep
    {
        private readonly GarmeRia.InversionOfControl.Common.IInversionOfControl _ioc;
        private readonly GarmeRia.InversionOfControl.Common.ILoadApp _loadApp;
        private readonly GarmeRia.InversionOfControl.Common.ILoad[] _loadItems;

        public BuildIoC(
            CatiApp app,
            GarmeRia.InversionOfControl.Common.IInversionOfControl ioc, 
            GarmeRia.InversionOfControl.Common.ILoadApp loadApp,
            GarmeRia.InversionOfControl.Common.ILoad[] loadItems) : base(app)
        {
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
            _loadApp = loadApp ?? throw new ArgumentNullException(nameof(loadApp));
            // Unlike the other arguments, a null array is accepted here, and LoadAsync then skips
            // the extra registrations.
            _loadItems = loadItems;
        }


        public override async Task<bool> LoadAsync()
        {
            try
            {
                // Task.Delay(0) returns an already completed task, so everything after it runs
                // synchronously on the caller's thread.
                await Task.Delay(0);

                _loadApp.RegisterLibraries(_ioc);
                if (_loadItems is not null)
                {
                    foreach (var item in _loadItems)
                    {
                        item.RegisterLibraries(_ioc);
                    }
                }

                _loadApp.LoadPackages(_ioc);
                _loadApp.LoadUi(_ioc);
                
                _ioc.Build();
            }
            catch (Exception ex)
            {
                GarmeRia.Core.Log.Error("Error during loading step BuildIoC", ex);
                return false;
            }

            return true;
        }

        public override string GetMessage()
        {
            var message = UI.Components.QuickTranslate.LoadingStarted;
            // In debug configuration the step name is appended, so the message shows which step is
            // running.
            if (CatiApp.Config.Debug)
            {
                message += $" (BuildIoC)";
            }

            return message;
        }

    }
#pragma warning restore CS8618
#pragma warning restore CS8625
}
