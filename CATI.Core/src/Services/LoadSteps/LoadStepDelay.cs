/*
 * Load step that only waits the configured number of milliseconds and then reports success.
 */
using System;
using System.Threading.Tasks;
using GarmeRia.Core;
using CATI.Core.UI.Components;
using CATI.Core.Storage;

namespace CATI.Core.Services.LoadSteps
{
    public class LoadStepDelay : LoadStep
    {
        /// <summary>
        /// Passed unchanged to Task.Delay, so -1 waits indefinitely and 0 completes immediately.
        /// </summary>
        private readonly int _milliSec;

        public LoadStepDelay(CatiApp app, int milliSec) : base(app)
        {
            _milliSec = milliSec;
        }

        public override async Task<bool> LoadAsync()
        {
            try
            {
                // Task.Delay throws ArgumentOutOfRangeException for values below -1; that
                // exception is logged here and the step still returns true.
                await Task.Delay(_milliSec);
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step LoadStepDelay", e);
            }

            return true;
        }

        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingStarted;
            if (CatiApp.Config.Debug)
            {
                msg = msg + " (LoadStepDelay)";
            }

            return msg;
        }
    }
}
