/*
 * Forwards transfer progress reports to an IProgressDisplay: each update is logged, then the
 * percent is passed to the display on the UI thread.
 */
using System;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Network.Common.Services;
using GarmeRia.UI.Common.Components;

namespace CATI.Core.UI.Components
{
    public class ProgressDisplaySync : IProgressUpdate
    {
        private readonly IProgressDisplay _display;

        public ProgressDisplaySync(IProgressDisplay display)
        {
            // Fails at construction rather than on the first progress update.
            _display = display ?? throw new ArgumentNullException(nameof(display));
        }

        public void UpdateProgressStatus(ProgressChangedStatus status, long totalSize, long transfered,
            double progressPercent)
        {
            // The log shows progressPercent times 100, so 0.25 is logged as 25, while the display
            // receives 0.25 unchanged.
            Log.Info($"{status} {transfered} of {totalSize} = {progressPercent * 100}");
            ThreadHelper.RunOnUiThread(() => { _display.UpdateProgress(progressPercent); });
        }
    }
}
